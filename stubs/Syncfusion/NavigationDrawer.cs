// Stand-in for Syncfusion's SfNavigationDrawer, written for lorvaNia: the package is not served
// here. A TreeView lists the items, and the ContentView is shown beside it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Syncfusion.UI.Xaml.NavigationDrawer
{
    public enum DisplayMode
    {
        Expanded,
    }

    public class NavigationItem : TreeViewItem
    {
    }

    public class NavigationItemClickedEventArgs : EventArgs
    {
        public NavigationItem Item { get; set; }
    }

    [ContentProperty(nameof(Items))]
    public class SfNavigationDrawer : ContentControl
    {
        private readonly TreeView itemList = new TreeView { Width = 200 };
        private readonly ContentPresenter contentPresenter = new ContentPresenter();

        public SfNavigationDrawer()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(itemList, Dock.Left);
            panel.Children.Add(itemList);
            panel.Children.Add(contentPresenter);
            Content = panel;
            itemList.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(ItemList_MouseLeftButtonUp), true);
        }

        public event EventHandler<NavigationItemClickedEventArgs> ItemClicked;

        public ItemCollection Items => itemList.Items;

        public object ContentView
        {
            get => contentPresenter.Content;
            set => contentPresenter.Content = value;
        }

        /// <summary>
        /// Expanded, the only mode: the list of items always shows beside the content.
        /// </summary>
        public DisplayMode DisplayMode { get; set; } = DisplayMode.Expanded;

        private void ItemList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The innermost item under the mouse is the one clicked, nested items included.
            var element = e.OriginalSource as DependencyObject;
            while (element != null && element is not NavigationItem)
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }
            if (element is NavigationItem item)
            {
                ItemClicked?.Invoke(this, new NavigationItemClickedEventArgs { Item = item });
            }
        }
    }
}
