using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MelteDex.Infrastructure
{
    public static class WPFHelper
    {
        /// <summary>
        /// Every descendant of the given type in the logical tree, which also reaches the parts of
        /// a control template from the template's root.
        /// </summary>
        public static IEnumerable<T> FindChildrenOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                DependencyObject element = child as DependencyObject;
                if (element == null)
                    continue;
                if (element is T)
                    yield return (T)element;
                foreach (T descendant in FindChildrenOfType<T>(element))
                    yield return descendant;
            }
        }

        public static IEnumerable<T> FindVisualChildrenOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject element = VisualTreeHelper.GetChild(parent, i);
                if (element is T)
                    yield return (T)element;
                foreach (T descendant in FindVisualChildrenOfType<T>(element))
                    yield return descendant;
            }
        }

        /// <summary>
        /// The first descendant of the given type, or null.
        /// </summary>
        public static T FindChildOfType<T>(DependencyObject parent) where T : DependencyObject
        {
            return FindChildrenOfType<T>(parent).FirstOrDefault();
        }

        /// <summary>
        /// Shows the wait cursor until the view reports its refreshed contents, then puts back the
        /// given cursor.
        /// </summary>
        public static void BeginWaitCursor(ICollectionView view, Cursor cursor)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            NotifyCollectionChangedEventHandler restore = null;
            restore = (s, e) =>
            {
                view.CollectionChanged -= restore;
                Mouse.OverrideCursor = cursor;
            };
            view.CollectionChanged += restore;
        }
    }
}
