/*
 * Dialog that lets the user pick a non-SIM contact account and an import source, and reports both
 * back through public fields. The constructor drops SIM card accounts from the list it is given,
 * which is the caller's own list object. It then binds the remaining accounts to the ImportAccount
 * combo box with the first one selected. Confirm sets DialogResult to true and cancel sets it to
 * false.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Pages
{
    public partial class ImportConway : Window
    {
        public bool isFromOutlook;
        public ContactAccount SelAccount;
        public ImportConway(List<ContactAccount> accounts)
        {
            InitializeComponent();
            // Decrementing i after a removal makes the loop check the element that slid into slot
            // i; without it, a SIM entry right after another one would be skipped.
            for (var i = 0; i < accounts.Count; i++)
            {
                if (string.Equals(accounts[i].ACCOUNT_TYPE, Constant.SIMCARD, System.StringComparison.OrdinalIgnoreCase))
                {
                    accounts.Remove(accounts[i]);
                    i--;
                }
            }
            ImportAccount.ItemsSource = accounts;
            ImportAccount.DisplayMemberPath = "ACCOUNT_NAME";
            ImportAccount.SelectedValuePath = "ACCOUNT_TYPE";
            ImportAccount.SelectedIndex = 0;
        }
        private void confirm_Click(object sender, RoutedEventArgs e)
        {
            if(rad2.IsChecked ==true)
            {
                isFromOutlook = true;
            }
            SelAccount = ImportAccount.SelectedItem as ContactAccount;
            DialogResult = true;
            this.Close();
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.GetPosition(this).Y < 40)
                {
                    this.DragMove();
                }
            }
        }
        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
