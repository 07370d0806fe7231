/*
 * Modal dialog for choosing between two export options labelled with the counts a and b; a true
 * DialogResult together with exportway tells the caller which option was picked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for ExportMsg.xaml
    /// </summary>
    public partial class ExportMsg : Window
    {
        public bool exportway = false;
        public ExportMsg(int a,int b)
        {
            InitializeComponent();
            rad1.Content += "(" + a.ToString() + ")";
            rad2.Content += "(" + b.ToString() + ")";
            // A zero or negative first count disables the first option; otherwise that option is
            // preselected. The second option is never checked here.
            if (a<=0)
            {
                rad1.IsEnabled = false;
            }
            else
            {
                rad1.IsChecked = true;
            }
        }

        private void confirm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // exportway stays false unless the first option is checked, so choosing the second
            // option, or neither, reports false.
            if(rad1.IsChecked==true)
            {
                exportway = true;
            }
            this.DialogResult = true;
            this.Close();
        }

        private void cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)//right top corner close picture clicked,close the form
        {
            this.Close();
        }

        /// <summary>
        /// DragMove needs the left button held down; dragging works only within the top 40 units.
        /// </summary>
        private void Window_MouseMove(object sender, MouseEventArgs e)//drag,move the stack
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if ((e.GetPosition(this)).Y < 40)
                {
                    this.DragMove();
                }

            }
        }
    }
}
