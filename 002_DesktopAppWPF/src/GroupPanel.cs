/*
 * Lays out children in one full-width vertical column. MeasureOverride records the tallest child
 * and the summed height in fields, and ArrangeOverride reads them, so arranging depends on WPF
 * running measure first.
 */
using System.Windows;
using System.Windows.Controls;

namespace DesktopAppWPF {
    /// <summary>
    /// Stacks children vertically; the tallest child takes the remaining height.
    /// </summary>
    class GroupPanel : Panel {
        UIElement largestChild;
        double totalHeight;

        protected override Size MeasureOverride(Size availableSize) {
            totalHeight = 0;
            double widestChildWidth = 0;
            largestChild = null;
            foreach (UIElement child in Children) {
                child.Measure(availableSize);
                // Because the test is >=, the last of several equally tall children becomes
                // largestChild.
                if (largestChild == null || child.DesiredSize.Height >= largestChild.DesiredSize.Height)
                    largestChild = child;
                totalHeight += child.DesiredSize.Height;

                if (child.DesiredSize.Width > widestChildWidth)
                    widestChildWidth = child.DesiredSize.Width;
            }

            // With no children this returns 0 by 0, largestChild stays null, and ArrangeOverride
            // places nothing.
            return new Size(widestChildWidth, totalHeight);
        }

        protected override Size ArrangeOverride(Size finalSize) {
            double y = 0;

            foreach (UIElement child in Children) {
                if (child == largestChild) {
                    // So we always fill all available height.
                    double h = child.DesiredSize.Height + finalSize.Height - totalHeight;
                    // Example: heights 30, 100 and 50 give totalHeight 180. With finalSize.Height
                    // 300, the 100 child gets 100+300-180 = 220, so the children start at y 0, 30
                    // and 250. A smaller finalSize shrinks this child by the difference instead.
                    child.Arrange(new Rect(0, y, finalSize.Width, h));
                    y += h;
                }
                else {
                    child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));
                    y += child.DesiredSize.Height;
                }
            }
            return finalSize;
        }

    }
}
