/*
 * Modal dialog for choosing which contacts to export and in what form. The constructor appends the
 * counts a and b to the two radio labels. After a true DialogResult, the caller reads exportway
 * and isOutlook.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DesktopAppWPF;
using DesktopAppWPF.Languages;
namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for ExportContacts.xaml
    /// </summary>
    public partial class ExportContacts : Window
    {
        /// <summary>
        /// True only when the first option is chosen with a nonzero count.
        /// </summary>
        public bool exportway = false;
        public bool isOutlook = false;
        private int SelNum;
        /// <summary>
        /// When a is 0, the first option is disabled and the second is preselected; for example,
        /// (0, 25) shows a disabled "(0)" option and a checked "(25)" option.
        /// </summary>
        public ExportContacts(int a,int b)
        {
            InitializeComponent();
            SelNum = a;
            rad1.Content += "(" + a.ToString() + ")";
            rad2.Content += "(" + b.ToString() + ")";
            if(Convert.ToInt32(a)==0)
            {
                rad1.IsEnabled = false;
                rad2.IsChecked = true;
            }
        }

        private void confirm_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if(rad1.IsChecked==true && SelNum!=0)
            {
                exportway = true;
            }
            // Returning here leaves the dialog open so the user can change the choice.
            if (rad1.IsChecked==true && SelNum==0)
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.NoSelCon, true);
                return;
            }
            // isOutlook depends only on exform's selected index being 1, whatever radio option is
            // chosen.
            if(exform.SelectedIndex==1)
            {
                isOutlook = true;
            }
            this.DialogResult = true;
            this.Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)//right top corner close picture clicked,close the form
        {
            this.Close();
        }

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

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}
