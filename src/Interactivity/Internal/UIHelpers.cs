using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace libmpv.Interactivity.Internal
{
    /// <summary>
    /// UI Manipulation and Data Helper Functions
    /// </summary>
    internal static class UIHelpers
    {
        /// <summary>
        /// Adds an item of data at the specified index
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="item"></param>
        /// <param name="insertIndex"></param>
        public static void AddItem(ItemsControl itemsControl, object item, int insertIndex)
        {
            // When ItemsSource is bound, Items is read-only and inserting into it throws, so the
            // source itself is changed.
            if (itemsControl.ItemsSource != null)
            {
                if (itemsControl.ItemsSource is IList iList)
                {
                    iList.Insert(insertIndex, item);
                }
                else
                {
                    // Sources that only implement the generic IList<T> are reached through
                    // reflection; sources with neither interface are silently left unchanged.
                    Type t = itemsControl.ItemsSource.GetType();
                    Type iListType = t.GetInterface("IList`1");
                    if (iListType != null)
                    {
                        t.GetMethod("Insert").Invoke(itemsControl.ItemsSource, new object[] { insertIndex, item });
                    }
                }
            }
            else
            {
                itemsControl.Items.Insert(insertIndex, item);
            }
        }

        /// <summary>
        /// Removes an item from an ItemsControl
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="itemToRemove"></param>
        public static void RemoveItem(ItemsControl itemsControl, object itemToRemove)
        {
            if (itemToRemove != null)
            {
                // The index comes from the Items view but is applied to the source, so both must
                // have the same order, with no sorting or filtering.
                int removeIndex = itemsControl.Items.IndexOf(itemToRemove);
                if (removeIndex != -1)
                {
                    RemoveItem(itemsControl, removeIndex);
                }
            }
        }

        /// <summary>
        /// Removes an item at the specified index from the itemscontrol
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="removeIndex"></param>
        public static void RemoveItem(ItemsControl itemsControl, int removeIndex)
        {
            // An index past the end is ignored instead of throwing.
            if (removeIndex != -1 && removeIndex < itemsControl.Items.Count)
            {
                if (itemsControl.ItemsSource != null)
                {
                    if (itemsControl.ItemsSource is IList iList)
                    {
                        iList.RemoveAt(removeIndex);
                    }
                    else
                    {
                        Type t = itemsControl.ItemsSource.GetType();
                        Type iListType = t.GetInterface("IList`1");
                        if (iListType != null)
                        {
                            t.GetMethod("RemoveAt").Invoke(itemsControl.ItemsSource, new object[] { removeIndex });
                        }
                    }
                }
                else
                {
                    itemsControl.Items.RemoveAt(removeIndex);
                }
            }
        }

        /// <summary>
        /// Gets item from itemscontrol based on a point
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static object GetItemFromPointInItemsControl(ItemsControl parent, Point p)
        {
            // Walks up from the hit element until it reaches an item container; ItemFromContainer
            // returns UnsetValue for anything that is not one.
            for (UIElement element = parent.InputHitTest(p) as UIElement; element != null; element = VisualTreeHelper.GetParent(element) as UIElement)
            {
                // Reaching the control itself means the point lies outside every item, so the
                // search stops before it leaves the control.
                if (element == parent)
                    return null;

                object o = parent.ItemContainerGenerator.ItemFromContainer(element);

                if (o != DependencyProperty.UnsetValue)
                {
                    return o;
                }
            }

            return null;
        }

        /// <summary>
        /// gets an itemcontainer from a point
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static UIElement GetItemContainerFromPoint(ItemsControl itemsControl, Point p)
        {
            // Same walk as GetItemFromPointInItemsControl, but returns the container instead of
            // its data item.
            for (UIElement element = itemsControl.InputHitTest(p) as UIElement; element != null; element = VisualTreeHelper.GetParent(element) as UIElement)
            {
                if (element == itemsControl)
                    return null;

                object o = itemsControl.ItemContainerGenerator.ItemFromContainer(element);

                if (o != DependencyProperty.UnsetValue)
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true if the mouse was within the top half of the itemscontrol
        /// </summary>
        /// <param name="itemsControl"></param>
        /// <param name="dropIndication"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public static bool IsPointInTopHalf(ItemsControl itemsControl, Orientation dropIndication, DragEventArgs e)
        {
            UIElement element = GetItemContainerFromPoint(itemsControl, e.GetPosition(itemsControl));

            if (element == null)
                return false;

            Point itemParentPos = e.GetPosition(element);

            // For horizontal layouts, "top half" means the left half: with a width of 200, X 80 is
            // true and X 100 is false.
            if (dropIndication == Orientation.Horizontal)
            {
                return (itemParentPos.X < ((FrameworkElement)element).ActualWidth / 2);
            }
            else
            {
                return (itemParentPos.Y < ((FrameworkElement)element).ActualHeight / 2);
            }
        }

        /// <summary>
        /// Returns the relative vertical mouse position within an element
        /// </summary>
        /// <param name="elm"></param>
        /// <param name="pt"></param>
        /// <returns></returns>
        public static RelativeVerticalMousePosition GetRelativeVerticalMousePosition(FrameworkElement elm, Point pt)
        {
            // Bands are 25 units wide with exclusive edges; with a height of 100, Y 10 is Top, Y
            // 90 is Bottom, and Y 0, 25 or 100 is Middle.
            if (pt.Y > 0 && pt.Y < 25)
            {
                return RelativeVerticalMousePosition.Top;
            }

            // On elements shorter than 50 the bands overlap, and Top wins because it is checked
            // first.
            if (pt.Y > elm.ActualHeight - 25 && pt.Y < elm.ActualHeight)
            {
                return RelativeVerticalMousePosition.Bottom;
            }

            return RelativeVerticalMousePosition.Middle;
        }

        /// <summary>
        /// Returns the first child of a visual dependency element
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dependencyObject"></param>
        /// <returns></returns>
        public static T GetFirstChildOfType<T>(DependencyObject dependencyObject) where T : DependencyObject
        {
            if (dependencyObject == null)
            {
                return null;
            }

            var childCount = VisualTreeHelper.GetChildrenCount(dependencyObject);

            for (var i = 0; i < childCount; i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObject, i);

                var result = child as T ?? GetFirstChildOfType<T>(child);

                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
    }
}
