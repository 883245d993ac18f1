// Stand-in for the Telerik WPF controls: RadDocking and its split containers, pane groups and panes, laid out
// in a DockPanel (document host in the middle), with a layout saved and loaded as XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Telerik.Windows.Controls.Docking;

namespace Telerik.Windows.Controls.Docking
{
    /// <summary>
    /// This stub has only two dock states; Telerik's DockState also has DockedRight, DockedTop and
    /// floating states.
    /// </summary>
    public enum DockState { DockedLeft, DockedBottom }

    public class StateChangeEventArgs : EventArgs
    {
        public IEnumerable<RadPane> Panes { get; set; }
    }
}

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Here panes are laid out in a plain DockPanel, with no floating windows or drag docking;
    /// Telerik's RadDocking is a templated control that has both.
    /// </summary>
    public class RadDocking : DockPanel
    {
        private object _documentHost;

        /// <summary>Raised when a pane is pinned or unpinned.</summary>
        public event EventHandler<StateChangeEventArgs> Pin;

        public event EventHandler<StateChangeEventArgs> Unpin;

        /// <summary>The element in the middle, filling the space the docked split containers leave.</summary>
        public object DocumentHost
        {
            get { return _documentHost; }
            set
            {
                if (_documentHost is UIElement)
                    Children.Remove((UIElement)_documentHost);
                _documentHost = value;
                if (value is UIElement)
                    Children.Add((UIElement)value);
            }
        }

        public IEnumerable<RadSplitContainer> SplitContainers
        {
            get { return Children.OfType<RadSplitContainer>().Where(c => c != _documentHost).ToList(); }
        }

        /// <summary>Writes the tree of split containers, pane groups and panes (name, header, hidden).</summary>
        public void SaveLayout(Stream destination)
        {
            // Only the nesting and each pane's name, header and hidden flag are written here;
            // Telerik's saved layout also keeps sizes and dock states.
            XElement root = new XElement("RadDocking");
            foreach (RadSplitContainer container in Containers())
                root.Add(Save(container));
            root.Save(destination);
        }

        /// <summary>
        /// Puts the panes back in the saved order and groups and restores IsHidden. Panes are matched by name;
        /// a saved pane that does not exist is made anew with its header.
        /// </summary>
        public void LoadLayout(Stream source)
        {
            XElement root = XElement.Load(source);
            // This stub matches panes by Name; Telerik matches them by the
            // RadDocking.SerializationTag attached property.
            Dictionary<string, RadPane> panes = new Dictionary<string, RadPane>();
            List<RadSplitContainer> containers = Containers().ToList();
            foreach (RadSplitContainer container in containers)
                CollectPanes(container, panes);
            int index = 0;
            foreach (XElement split in root.Elements("Split"))
            {
                if (index < containers.Count)
                    Load(containers[index], split, panes);
                index++;
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // The last child fills: keep the document host last whatever the XAML order.
            if (_documentHost is UIElement)
            {
                Children.Remove((UIElement)_documentHost);
                Children.Add((UIElement)_documentHost);
            }
        }

        internal void OnPinChanged(RadPane pane)
        {
            EventHandler<StateChangeEventArgs> handler = pane.IsPinned ? Pin : Unpin;
            if (handler != null)
                handler(this, new StateChangeEventArgs { Panes = new[] { pane } });
        }

        private IEnumerable<RadSplitContainer> Containers()
        {
            return new[] { _documentHost as RadSplitContainer }.Where(c => c != null).Concat(SplitContainers);
        }

        private static XElement Save(ItemsControl parent)
        {
            XElement element = new XElement(parent is RadSplitContainer ? "Split" : "Group");
            foreach (object item in parent.Items)
            {
                RadPane pane = item as RadPane;
                if (pane != null)
                    element.Add(new XElement("Pane", new XAttribute("Name", pane.Name), new XAttribute("Header", pane.Header ?? ""), new XAttribute("IsHidden", pane.IsHidden)));
                else if (item is RadSplitContainer || item is RadPaneGroup)
                    element.Add(Save((ItemsControl)item));
            }
            return element;
        }

        private static void CollectPanes(ItemsControl parent, Dictionary<string, RadPane> panes)
        {
            foreach (object item in parent.Items)
            {
                RadPane pane = item as RadPane;
                if (pane != null && !string.IsNullOrEmpty(pane.Name))
                    panes[pane.Name] = pane;
                else if (item is ItemsControl)
                    CollectPanes((ItemsControl)item, panes);
            }
        }

        private static void Load(ItemsControl parent, XElement element, Dictionary<string, RadPane> panes)
        {
            int index = 0;
            foreach (XElement child in element.Elements())
            {
                FrameworkElement item;
                if (child.Name.LocalName == "Pane")
                {
                    RadPane pane;
                    if (!panes.TryGetValue((string)child.Attribute("Name"), out pane))
                        pane = new RadPane { Header = (string)child.Attribute("Header") };
                    pane.IsHidden = (bool)child.Attribute("IsHidden");
                    item = pane;
                }
                else
                {
                    bool split = child.Name.LocalName == "Split";
                    object existing = index < parent.Items.Count ? parent.Items[index] : null;
                    item = split ? (existing as RadSplitContainer ?? new RadSplitContainer()) : (ItemsControl)(existing as RadPaneGroup ?? new RadPaneGroup());
                    Load((ItemsControl)item, child, panes);
                }
                if (item.Parent != parent || parent.Items.IndexOf(item) != index)
                {
                    ItemsControl owner = item.Parent as ItemsControl;
                    if (owner != null)
                        owner.Items.Remove(item);
                    parent.Items.Insert(Math.Min(index, parent.Items.Count), item);
                }
                index++;
            }
        }
    }

    /// <summary>Holds pane groups (or split containers) one under the other; docked where InitialPosition says.</summary>
    public class RadSplitContainer : ItemsControl
    {
        public static readonly DependencyProperty InitialPositionProperty = DependencyProperty.Register(
            "InitialPosition", typeof(DockState), typeof(RadSplitContainer), new PropertyMetadata(DockState.DockedLeft));

        private static readonly ItemsPanelTemplate ColumnPanel = new ItemsPanelTemplate(CreateColumn());

        public RadSplitContainer()
        {
            ItemsPanel = ColumnPanel;
        }

        public DockState InitialPosition
        {
            get { return (DockState)GetValue(InitialPositionProperty); }
            set { SetValue(InitialPositionProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            if (ReadLocalValue(InitialPositionProperty) == DependencyProperty.UnsetValue)
                return;
            bool left = InitialPosition == DockState.DockedLeft;
            DockPanel.SetDock(this, left ? Dock.Left : Dock.Bottom);
            if (left && double.IsNaN(Width))
                Width = 250;
            if (!left && double.IsNaN(Height))
                Height = 200;
        }

        private static FrameworkElementFactory CreateColumn()
        {
            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(UniformGrid));
            grid.SetValue(UniformGrid.ColumnsProperty, 1);
            return grid;
        }
    }

    /// <summary>Panes as tabs.</summary>
    public class RadPaneGroup : TabControl
    {
        public void PinAllPanes()
        {
            foreach (RadPane pane in Items.OfType<RadPane>())
                pane.IsPinned = true;
        }

        public void UnpinAllPanes()
        {
            foreach (RadPane pane in Items.OfType<RadPane>())
                pane.IsPinned = false;
        }
    }

    public class RadPane : TabItem
    {
        /// <summary>
        /// Title is stored but never shown in this stub; Telerik shows it in the pane's header bar.
        /// </summary>
        public string Title { get; set; }

        /// <summary>The pane's tab is the one shown.</summary>
        public bool IsActive
        {
            get { return IsSelected; }
            set { IsSelected = value; }
        }

        public static readonly DependencyProperty IsHiddenProperty = DependencyProperty.Register(
            "IsHidden", typeof(bool), typeof(RadPane), new PropertyMetadata(false, OnIsHiddenChanged));

        /// <summary>Kept and reported to the docking; the stand-in shows unpinned panes as pinned ones.</summary>
        public static readonly DependencyProperty IsPinnedProperty = DependencyProperty.Register(
            "IsPinned", typeof(bool), typeof(RadPane), new PropertyMetadata(true, OnIsPinnedChanged));

        /// <summary>
        /// This stub ignores CanUserClose and draws no close button; Telerik shows a close button
        /// on panes that allow closing.
        /// </summary>
        public bool CanUserClose { get; set; }

        public bool IsPinned
        {
            get { return (bool)GetValue(IsPinnedProperty); }
            set { SetValue(IsPinnedProperty, value); }
        }

        public RadPaneGroup PaneGroup
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as RadPaneGroup; }
        }

        public bool IsHidden
        {
            get { return (bool)GetValue(IsHiddenProperty); }
            set { SetValue(IsHiddenProperty, value); }
        }

        private static void OnIsPinnedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            RadDocking docking = ((RadPane)d).ParentOfType<RadDocking>();
            if (docking != null)
                docking.OnPinChanged((RadPane)d);
        }

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadPane)d).Visibility = (bool)e.NewValue ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    public class RadDocumentPane : RadPane
    {
    }
}
