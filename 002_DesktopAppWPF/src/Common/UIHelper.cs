using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DesktopAppWPF.Common
{
    /// <summary>
    /// Methods for find WPF visual child.
    /// </summary>
    public static class UIHelper
    {
        /// <summary>  
        /// 查找指定控件的指定类型的子控件  
        /// </summary>  
        public static T TryFindChild<T>(DependencyObject obj) where T : DependencyObject
        {
            // obj itself is never returned; the search covers its descendants only.
            if (obj == null)
                return null;
            DependencyObject child = null;
            T grandChild = null;

            for (int i = 0; i <= VisualTreeHelper.GetChildrenCount(obj) - 1; i++)
            {
                child = VisualTreeHelper.GetChild(obj, i);

                // Depth-first in child order: each child is tested before its descendants, and the
                // first match wins.
                if (child is T)
                {
                    return (T)child;
                }
                else
                {
                    grandChild = TryFindChild<T>(child);
                    if (grandChild != null)
                    {
                        return grandChild;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// 查找指定范围内的控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <returns></returns>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            //get parent item  
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree  
            if (parentObject == null)
                return null;

            //check if the parent matches the type we're looking for  
            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                //use recursion to proceed with next level  
                return TryFindParent<T>(parentObject);
            }
        }

        /// <summary>
        /// 查找当前坐标范围的控件
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="reference"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static T TryFindFromPoint<T>(UIElement reference, Point point)
            where T : DependencyObject
        {
            // point is relative to reference; only hit-test-visible elements can be found, and the
            // hit element itself counts if it is a T.
            DependencyObject element = reference.InputHitTest(point) as DependencyObject;
            if (element == null) return null;
            else if (element is T) return (T)element;
            else return TryFindParent<T>(element);
        }


        /// <summary>
        /// This method is an alternative to WPF's
        /// <see cref="VisualTreeHelper.GetParent"/> method, which also
        /// supports content elements. Do note, that for content elements,
        /// this method falls back to the logical tree of the element.
        /// </summary>
        /// <param name="child">The item to be processed.</param>
        /// <returns>The submitted item's parent, if available. Otherwise
        /// null.</returns>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null) return null;

            //handle content elements separately内容元素
            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            FrameworkElement frameworkElement = child as FrameworkElement;
            // The logical parent is preferred. Template parts have no logical parent, so they fall
            // through to the visual tree.
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return VisualTreeHelper.GetParent(child);
        }
    }
}
