/*
 * Makes a left click on a row's check box toggle that row's selection instead of letting the grid
 * handle the click.
 */
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.Controls
{
    class CheckableDataGrid: DataGrid
    {
        /// <summary>
        /// CheckableDataGrid新增鼠标点击事件
        /// </summary>
        /// <param name="e"></param>
        protected override  void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            DependencyObject checkBox = null;
            //CheckBox 属性'TemplatedParent'  
            FrameworkElement frameworkElement = e.OriginalSource as FrameworkElement;
            // A click inside a check box's template reports a template part as OriginalSource, and
            // that part's TemplatedParent is the CheckBox.
            if (frameworkElement != null
                && frameworkElement.TemplatedParent != null
                && frameworkElement.TemplatedParent is CheckBox)
            {
                checkBox = frameworkElement.TemplatedParent;
            }
            else
            {
                // Otherwise, a Border whose ContentPresenter holds a CheckBox as its Content also
                // counts.
                Border border = e.OriginalSource as Border;
                if (border != null)
                {
                    ContentPresenter cp = border.Child as ContentPresenter;
                    if (cp != null)
                    {
                        CheckBox cb = cp.Content as CheckBox;
                        if (cb != null)
                        {
                            checkBox = cb;
                        }
                    }
                }
            }

            if (checkBox != null)
            {
                DataGridRow row = UIHelper.TryFindParent<DataGridRow>(checkBox);
                if (row != null)
                {
                    // Toggling IsSelected and marking the event handled keeps the base grid from
                    // changing the selection itself.
                    row.IsSelected = !row.IsSelected;
                    e.Handled = true;
                    return;
                }
            }
            // Clicks outside check boxes, or on a check box that is not inside a row, keep the
            // grid's normal behaviour.
            base.OnPreviewMouseLeftButtonDown(e);
        }
    }
}
