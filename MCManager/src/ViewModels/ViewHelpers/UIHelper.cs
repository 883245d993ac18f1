/*
 * Searches the visual tree for a named element of a given type.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace MCManager.ViewModels.ViewHelpers
{
    public static class UIHelper
    {
        /// <summary>
        /// The first element of type T named sChildName below parent in the visual tree, or null.
        /// </summary>
        public static T FindChild<T>(DependencyObject parent, String sChildName) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            // The search is depth-first: each child is tested before its own descendants, so a
            // match in an earlier branch wins over one in a later branch. The parent itself is
            // never tested, and a child must be a FrameworkElement to match by Name.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                FrameworkElement element = child as FrameworkElement;
                if (child is T && element != null && element.Name == sChildName)
                {
                    return (T)child;
                }
                T found = FindChild<T>(child, sChildName);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
