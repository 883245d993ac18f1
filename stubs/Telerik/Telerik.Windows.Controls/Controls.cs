// Stand-in for the Telerik WPF controls: tree view, context menu, numeric up-down, the tree-walking extension
// methods, the routed event arguments and the global switches.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    /// <summary>
    /// Imitates Telerik WPF controls on plain WPF ones. Tree items run a command when clicked. A
    /// context menu attached through a property records the element it was opened on and raises
    /// Opening first. Menu items raise Click and close their menu. A number box parses its text
    /// into a clamped Value when the focus leaves it. Tree-walking helpers climb visual parents,
    /// then logical ones, or yield visual descendants.
    /// </summary>
    public delegate void RadRoutedEventHandler(object sender, RadRoutedEventArgs e);

    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs() { }

        public RadRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent) { }

        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }

        protected override void InvokeEventHandler(Delegate genericHandler, object genericTarget)
        {
            RadRoutedEventHandler handler = genericHandler as RadRoutedEventHandler;
            if (handler != null)
                handler(genericTarget, this);
            else
                base.InvokeEventHandler(genericHandler, genericTarget);
        }
    }
}

namespace Telerik.Windows.Automation.Peers
{
    public enum AutomationMode { Disabled }

    public static class AutomationManager
    {
        /// <summary>
        /// This only keeps the value, while Telerik's manager uses Disabled to switch off its
        /// controls' automation peers; nothing here reads it.
        /// </summary>
        public static AutomationMode AutomationMode { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>Telerik's theming switch; the stand-in has no themes, so it only keeps the value.</summary>
    public static class StyleManager
    {
        public static bool IsEnabled { get; set; }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>The nearest ancestor (visual, else logical parent) of type T, or null.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            return SelfOrParentOfType<T>(GetParent(element));
        }

        internal static T SelfOrParentOfType<T>(DependencyObject element) where T : DependencyObject
        {
            while (element != null && !(element is T))
                element = GetParent(element);
            return (T)element;
        }

        internal static DependencyObject GetParent(DependencyObject element)
        {
            return (element is Visual ? VisualTreeHelper.GetParent(element) : null) ?? LogicalTreeHelper.GetParent(element);
        }
    }

    public static class ChildrenOfTypeExtensions
    {
        /// <summary>All visual descendants of type T, depth first.</summary>
        public static IEnumerable<T> ChildrenOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(element, i);
                if (child is T)
                    yield return (T)child;
                foreach (T descendant in child.ChildrenOfType<T>())
                    yield return descendant;
            }
        }
    }

    public class RadTreeView : TreeView
    {
        protected override DependencyObject GetContainerForItemOverride() { return new RadTreeViewItem(); }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is RadTreeViewItem; }
    }

    public class RadTreeViewItem : TreeViewItem
    {
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(RadTreeViewItem), new PropertyMetadata(null));

        /// <summary>Executed with CommandParameter when the item is clicked.</summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(RadTreeViewItem), new PropertyMetadata(null));

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        // A click inside a child item is handled there, so only the clicked item runs its command.
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!e.Handled && Command != null && Command.CanExecute(CommandParameter))
            {
                Command.Execute(CommandParameter);
                e.Handled = true;
            }
        }

        protected override DependencyObject GetContainerForItemOverride() { return new RadTreeViewItem(); }

        protected override bool IsItemItsOwnContainerOverride(object item) { return item is RadTreeViewItem; }
    }

    /// <summary>A context menu attached through RadContextMenu.ContextMenu; it remembers the element it was opened on.</summary>
    public class RadContextMenu : ContextMenu
    {
        public static new readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu), new PropertyMetadata(null, OnContextMenuChanged));

        /// <summary>Raised before the menu opens; setting Handled keeps it closed.</summary>
        public static readonly RoutedEvent OpeningEvent = EventManager.RegisterRoutedEvent(
            "Opening", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadContextMenu));

        private DependencyObject _clickedElement;

        public static RadContextMenu GetContextMenu(DependencyObject element) { return (RadContextMenu)element.GetValue(ContextMenuProperty); }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value) { element.SetValue(ContextMenuProperty, value); }

        public event RadRoutedEventHandler Opening
        {
            add { AddHandler(OpeningEvent, value); }
            remove { RemoveHandler(OpeningEvent, value); }
        }

        /// <summary>The element of type T the menu was opened on (or its nearest ancestor of that type), or null.</summary>
        public T GetClickedElement<T>() where T : FrameworkElement
        {
            return ParentOfTypeExtensions.SelfOrParentOfType<T>(_clickedElement);
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is RadMenuItem || base.IsItemItsOwnContainerOverride(item);
        }

        private static void OnContextMenuChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement owner = (FrameworkElement)d;
            owner.ContextMenu = (RadContextMenu)e.NewValue;
            if (e.OldValue == null)
                owner.ContextMenuOpening += OnOwnerContextMenuOpening;
        }

        private static void OnOwnerContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            RadContextMenu menu = GetContextMenu((DependencyObject)sender);
            if (menu == null)
                return;
            // Opened by the keyboard (CursorLeft -1) on the focused element, else on the element under the mouse.
            menu._clickedElement = (e.CursorLeft < 0 ? Keyboard.FocusedElement : Mouse.DirectlyOver) as DependencyObject;
            RadRoutedEventArgs args = new RadRoutedEventArgs(OpeningEvent, menu);
            menu.RaiseEvent(args);
            e.Handled = args.Handled;
        }
    }

    public class RadMenuItem : HeaderedItemsControl
    {
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RadRoutedEventHandler), typeof(RadMenuItem));

        private static readonly ControlTemplate HeaderTemplate = CreateTemplate();

        public RadMenuItem()
        {
            Template = HeaderTemplate;
        }

        public event RadRoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>The menu (context menu) the item belongs to.</summary>
        public ItemsControl Menu
        {
            get
            {
                ItemsControl menu = ItemsControl.ItemsControlFromItemContainer(this);
                while (menu is RadMenuItem)
                    menu = ItemsControl.ItemsControlFromItemContainer(menu);
                return menu;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
            ContextMenu menu = Menu as ContextMenu;
            if (menu != null)
                menu.IsOpen = false;
            e.Handled = true;
        }

        /// <summary>
        /// The template shows only the header, so child items are never displayed, whereas
        /// Telerik's menu items open their children as a submenu.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentSourceProperty, "Header");
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.Transparent);
            border.SetValue(Border.PaddingProperty, new Thickness(8, 3, 8, 3));
            border.AppendChild(header);
            return new ControlTemplate(typeof(RadMenuItem)) { VisualTree = border };
        }
    }

    /// <summary>A number box: ContentText is the text typed, Value (null when empty) is taken from it when the focus leaves.</summary>
    public class RadNumericUpDown : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty ContentTextProperty = DependencyProperty.Register(
            "ContentText", typeof(string), typeof(RadNumericUpDown), new PropertyMetadata(""));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(RadNumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        private static readonly ControlTemplate TextBoxTemplate = CreateTemplate();

        public RadNumericUpDown()
        {
            Template = TextBoxTemplate;
        }

        /// <summary>Raised when Value changes.</summary>
        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string ContentText
        {
            get { return (string)GetValue(ContentTextProperty); }
            set { SetValue(ContentTextProperty, value); }
        }

        /// <summary>Value is kept between Minimum and Maximum.</summary>
        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);
            if ((bool)e.NewValue)
                return;
            double value;
            if (string.IsNullOrEmpty(ContentText))
                Value = null;
            else if (double.TryParse(ContentText, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                Value = value;
            else
                ShowValue();
        }

        private static object CoerceValue(DependencyObject d, object value)
        {
            RadNumericUpDown box = (RadNumericUpDown)d;
            double? number = (double?)value;
            return number.HasValue ? Math.Max(box.Minimum, Math.Min(box.Maximum, number.Value)) : number;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadNumericUpDown box = (RadNumericUpDown)d;
            box.ShowValue();
            if (box.ValueChanged != null)
                box.ValueChanged(box, new RadRangeBaseValueChangedEventArgs());
        }

        private void ShowValue()
        {
            ContentText = Value.HasValue ? Value.Value.ToString(CultureInfo.CurrentCulture) : "";
        }

        /// <summary>
        /// The template is a bare TextBox, so unlike Telerik's control there are no up and down
        /// buttons and no stepping by arrow keys or mouse wheel.
        /// </summary>
        private static ControlTemplate CreateTemplate()
        {
            FrameworkElementFactory box = new FrameworkElementFactory(typeof(TextBox));
            box.SetBinding(TextBox.TextProperty, new Binding("ContentText")
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            return new ControlTemplate(typeof(RadNumericUpDown)) { VisualTree = box };
        }
    }
}
