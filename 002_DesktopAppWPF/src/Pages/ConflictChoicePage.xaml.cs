/*
 * Modal dialog that asks which side wins a sync conflict for one contact or calendar entry. The
 * constructor fills in the title and checkbox text. One of three buttons then closes the window,
 * and the opener reads DialogResult and the two public fields afterwards. DialogResult true means
 * a side was chosen, and false means the user cancelled.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for ConflictChoicePage.xaml
    /// </summary>
    public partial class ConflictChoicePage : Window
    {
        public bool isSameAction = false;
        /// <summary>
        /// True means the PC copy wins and false means the device copy wins. It stays true if the
        /// dialog is cancelled.
        /// </summary>
        public bool SyncRule_PCorDevice = true;
        public ConflictChoicePage(string cname, int cnum, bool contactorcal)
        {
            InitializeComponent();
            // When contactorcal is true the title uses the contacts wording, otherwise the
            // calendar wording; cname fills the same placeholder in both cases.
            if (contactorcal)
            {
                showNameText.Text = string.Format(Languages.Resources.SyncConflictTitleHint, Languages.Resources.Contacts,cname);
            }
            else
            {
                showNameText.Text = string.Format(Languages.Resources.SyncConflictTitleHint, Languages.Resources.Calendar, cname);
            }
            isSameActionCbox.Content = string.Format(Languages.Resources.SyncConflictRemainHint, cnum.ToString());
        }

        private void Window_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 40)
                {
                    DragMove();
                }
            }
        }

        private void cancelbtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void pcBtn_Click(object sender, RoutedEventArgs e) {
            this.SyncRule_PCorDevice = true;
            // A null checkbox state counts as unchecked.
            this.isSameAction = isSameActionCbox.IsChecked.GetValueOrDefault() == true ? true : false;
            this.DialogResult = true;
            this.Close();
        }

        private void deviceBtn_Click(object sender, RoutedEventArgs e) {
            this.SyncRule_PCorDevice = false;
            this.isSameAction = isSameActionCbox.IsChecked.GetValueOrDefault() == true ? true : false;
            this.DialogResult = true;
            this.Close();
        }
    }
}
