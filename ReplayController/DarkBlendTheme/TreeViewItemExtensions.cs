/*
 * Indents tree view items by nesting level: GetDepth counts TreeViewItem ancestors in the visual
 * tree, and LeftMarginMultiplierConverter turns that count into a left margin.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DarkBlendTheme
{
    public static class TreeViewItemExtensions
    {
        /// <summary>
        /// Recurses once per TreeViewItem ancestor; the loop body returns at once, so it acts as an
        /// if. A top-level item gives 0, its child 1.
        /// </summary>
        public static int GetDepth(this TreeViewItem item)
        {
            TreeViewItem parent;
            while ((parent = GetParent(item)) != null)
            {
                return GetDepth(parent) + 1;
            }
            return 0;
        }

        private static TreeViewItem GetParent(TreeViewItem item)
        {
            var parent = VisualTreeHelper.GetParent(item);

            // Skips intermediate visuals; stopping at a TreeView makes the as-cast yield null,
            // which ends the count.
            while (!(parent is TreeViewItem || parent is TreeView))
            {
                if (parent == null) return null;
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as TreeViewItem;
        }
    }

    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public double Length { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var item = value as TreeViewItem;
            if (item == null)
                return new Thickness(0);

            // With Length 19, an item at depth 2 gets a left margin of 38; the binding is one-way
            // only.
            return new Thickness(Length * item.GetDepth(), 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
