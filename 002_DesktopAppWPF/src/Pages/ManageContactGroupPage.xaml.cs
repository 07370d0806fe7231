/*
 * Window for viewing and changing the contact groups of each non-SIM account held in a ContactData
 * object. Collection is the source of the cvsApks view and is refilled from the contacts.groups
 * entry whose account name and type match the account chosen in AccountGroup. Adding, renaming and
 * deleting a group each update Collection and the matching entries in contacts (renaming also
 * updates contacts.localContacts), then send a ContactGroup command with Add, Edit or Delete
 * through TcpSendThread. The isNew flag links these steps: after an add, the next edit or delete
 * first rebuilds Collection from contacts.groups and restores the selected index.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using GroupItem = DesktopAppWPF.Common.Contracts.GroupItem;

namespace DesktopAppWPF.Pages
{
    public partial class ManageContactGroupPage : Window
    {
        CollectionViewSource mCvsApks = new CollectionViewSource();
        ObservableCollection<GroupInfo> Collection = new ObservableCollection<GroupInfo>();
        /// <summary>
        /// False only between an add and the next edit or delete; while it is false, those handlers
        /// call RefreshItemID before reading the selection.
        /// </summary>
        bool isNew = true;
        ContactData contacts = new ContactData();
        public ManageContactGroupPage(ContactData cd)
        {
            InitializeComponent();
            contacts = cd;
            mCvsApks = FindResource("cvsApks") as CollectionViewSource;
            mCvsApks.Source = Collection;
            // Same SIM-card filter as the import dialog, but it edits cd.accounts itself, so the
            // caller's ContactData loses its SIM accounts too; i-- keeps the next element from
            // being skipped.
            for (var i = 0; i < contacts.accounts.Count; i++)
            {
                if (string.Equals(contacts.accounts[i].ACCOUNT_TYPE, Constant.SIMCARD, System.StringComparison.OrdinalIgnoreCase))
                {
                    contacts.accounts.Remove(contacts.accounts[i]);
                    i--;
                }
            }
            AccountGroup.ItemsSource = contacts.accounts;
            AccountGroup.DisplayMemberPath = "ACCOUNT_NAME";
            AccountGroup.SelectedValuePath = "ACCOUNT_TYPE";
            AccountGroup.SelectedIndex = 0;
        }
        /// <summary>
        /// Uses neither sender nor e, which is why RefreshItemID can call it directly with a null
        /// argument.
        /// </summary>
        private void AccountGroup_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ContactAccount _acc = AccountGroup.SelectedItem as ContactAccount;
            if (string.Equals(_acc.ACCOUNT_TYPE, Constant.GOOGLEACCOUNT, System.StringComparison.OrdinalIgnoreCase))
            {
                gmailManage.Visibility = Visibility.Visible;
                normalManage.Visibility = Visibility.Collapsed;
            }
            else
            {
                gmailManage.Visibility = Visibility.Collapsed;
                normalManage.Visibility = Visibility.Visible;
            }
            Collection.Clear();
            // An account with no matching entry in contacts.groups leaves Collection empty,
            // because it was cleared just above.
            foreach (var item in contacts.groups)
            {
                if (item.mContactAccount.ACCOUNT_NAME == _acc.ACCOUNT_NAME &&
                    item.mContactAccount.ACCOUNT_TYPE == _acc.ACCOUNT_TYPE)
                {
                    // Collection was emptied above and is filled only from the entry that
                    // matches this account.
                    Collection.Clear();
                    foreach (var _item in item.mGroupList)
                    {
                        Collection.Add(_item);
                    }
                }
            }
        }
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Dragging works only while the left button is held with the pointer in the top 40 pixels
        /// of the window.
        /// </summary>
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
        private void DeleteGroup(object sender, RoutedEventArgs e)
        {
            if (!isNew)
            {
                RefreshItemID();
            }
            GroupInfo gi = GroupList.SelectedItem as GroupInfo;
            // The answer is read from MyMessageBox.mbr after the box is shown; any result other
            // than OK leaves everything unchanged.
            MyMessageBox.ShowOkCancelMsgBox(DesktopAppWPF.Languages.Resources.WarmPrompt, string.Format(DesktopAppWPF.Languages.Resources.DeleteGroupAreYouSure, gi.TITLE), true);
            if (MyMessageBox.mbr == MessageBoxResult.OK)
            {
                // The device is told to delete by GROUP_ID before the group is removed from
                // Collection and from the matching account's list in contacts.groups.
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Delete }, false, null, gi.GROUP_ID, true);
                Collection.Remove(gi);
                ContactAccount _acc = AccountGroup.SelectedItem as ContactAccount;
                foreach (var item in contacts.groups)
                {
                    if (item.mContactAccount.ACCOUNT_NAME == _acc.ACCOUNT_NAME &&
                        item.mContactAccount.ACCOUNT_TYPE == _acc.ACCOUNT_TYPE)
                    {
                        item.mGroupList.Remove(gi);
                    }
                }
            }
        }
        private void AddGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // AddGroup gets its own copy of the current groups, so changes it makes to that
                // list do not touch Collection.
                List<GroupInfo> info = new List<GroupInfo>(Collection.ToList());
                AddGroup ag = new AddGroup(AccountGroup.SelectedItem as ContactAccount, info)
                {
                    Owner = App.Current.MainWindow,
                    WindowStartupLocation =WindowStartupLocation.CenterOwner
                };
                ag.ShowDialog();
                if (ag.DialogResult == true)
                {
                    // Only the first group of the returned GroupItem goes into Collection, while
                    // the whole GroupItem, account included, is sent to the device; it is not
                    // added to contacts.groups here.
                    Collection.Add(ag.newGroupItem.mGroupList[0]);
                    TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Add }, false, null, ag.newGroupItem, true);
                    isNew = false;
                }
            }
            catch (System.Exception ex) { MyDebug.WriteLine("AddGroup_Click err:" + ex.Message); }
        }
        /// <summary>
        /// Rebuilds Collection through the selection handler, then selects by position again: if
        /// index 2 was selected, index 2 is reselected, which is whatever group is third after the
        /// rebuild. Resetting isNew makes later edits and deletes skip this step until the next
        /// add.
        /// </summary>
        private void RefreshItemID()
        {
            int _i = GroupList.SelectedIndex;
            AccountGroup_SelectionChanged(GroupList, null);
            GroupList.SelectedIndex = _i;
            isNew = true;
        }
        private void EditGroup_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isNew)
                {
                    RefreshItemID();
                }
                ContactAccount _acc = AccountGroup.SelectedItem as ContactAccount;
                GroupInfo gi = GroupList.SelectedItem as GroupInfo;
                EditGroup eg = new EditGroup(gi.TITLE)
                {
                    Owner = App.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                eg.ShowDialog();
                if (eg.DialogResult == true)
                {
                    // Removing gi, changing its title and adding it back means the list shows it
                    // again with the new name; as a result, the renamed group moves to the end of
                    // Collection.
                    Collection.Remove(gi);
                    gi.TITLE = eg.editedName;
                    Collection.Add(gi);
                    // The new title is copied to the group with the same GROUP_ID in every entry
                    // for this account, in both contacts.groups and contacts.localContacts; break
                    // stops at the first ID match within each entry.
                    foreach (var item in contacts.groups)
                    {
                        if (item.mContactAccount.ACCOUNT_NAME == _acc.ACCOUNT_NAME &&
                            item.mContactAccount.ACCOUNT_TYPE == _acc.ACCOUNT_TYPE)
                        {
                            foreach (var _g in item.mGroupList)
                            {
                                if (_g.GROUP_ID == gi.GROUP_ID)
                                {
                                    _g.TITLE = gi.TITLE;
                                    break;
                                }
                            }
                        }
                    }
                    foreach (var item in contacts.localContacts)
                    {
                        if (item.mContactAccount.ACCOUNT_NAME == _acc.ACCOUNT_NAME &&
                            item.mContactAccount.ACCOUNT_TYPE == _acc.ACCOUNT_TYPE)
                        {
                            foreach (var _g in item.mGroupList)
                            {
                                if (_g.GROUP_ID == gi.GROUP_ID)
                                {
                                    _g.TITLE = gi.TITLE;
                                    break;
                                }
                            }
                        }
                    }
                    GroupList.SelectedItem = gi;
                    // The Edit command carries a fresh GroupItem holding just this account and the
                    // renamed group, not the account's full group list.
                    GroupItem _gr = new GroupItem();
                    _gr.mContactAccount = _acc;
                    _gr.mGroupList = new List<GroupInfo>();
                    _gr.mGroupList.Add(gi);
                    TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Edit }, false, null, _gr, true);
                }
            }
            catch (System.Exception ex) { MyDebug.WriteLine("EditGroup err" + ex.Message); }
        }

        /// <summary>
        /// Closes without setting DialogResult, like CloseButton_Click.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
