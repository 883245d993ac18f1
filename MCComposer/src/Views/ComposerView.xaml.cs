using System.Collections.Specialized;
using System.Windows.Controls;
using System.Windows.Data;
using MCComposer.ViewModels;
using Telerik.Windows.Controls;

namespace MCComposer.Views
{
    /// <summary>
    /// The composer window of one drive: its macros (one pane each), the selected step's
    /// parameters, the memory charts and the interruption table.
    /// </summary>
    public partial class ComposerView : RadWindow
    {
        private readonly ComposerViewModel _viewModel;

        public ComposerView(string sDriveName)
        {
            InitializeComponent();
            _viewModel = new ComposerViewModel(sDriveName);
            _viewModel.Window = this;
            _viewModel.MacroPanes = MacroPanes;
            _viewModel.PropertyGrid = PropertyGrid;
            DataContext = _viewModel;
            for (int i = 0; i < 60; i++)
            {
                CreateMacroButton(MacroButtons, i, new MenuStyleConverter(), new Binding("ComposerFile"));
            }
            // A macro's pane is shown when it is opened.
            ((INotifyCollectionChanged)MacroPanes.Items).CollectionChanged += (sender, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    MacroPanes.SelectedItem = e.NewItems[0];
                }
            };
            Closed += (sender, e) => _viewModel.onWindowClosed();
        }

        /// <summary>
        /// A button for macro slot n (its text is the number, its Tag from the tag binding, if any)
        /// that runs MacroSelectionCommand; its style comes from the converter, given the button
        /// and SelectedStyle.
        /// </summary>
        internal static void CreateMacroButton(Panel panel, int n, IMultiValueConverter styleConverter, Binding tag)
        {
            RadButton button = new RadButton { Content = n.ToString(), CommandParameter = n.ToString() };
            panel.Children.Add(button);
            button.SetBinding(RadButton.CommandProperty, "MacroSelectionCommand");
            if (tag != null)
            {
                button.SetBinding(TagProperty, tag);
            }
            MultiBinding style = new MultiBinding { Converter = styleConverter };
            style.Bindings.Add(new Binding { RelativeSource = RelativeSource.Self });
            style.Bindings.Add(new Binding("SelectedStyle"));
            button.SetBinding(StyleProperty, style);
        }
    }
}
