/*
 * A modal dialog that collects a new group name for the contact account passed in. The OK handler
 * trims the input and rejects blank names and names already in the supplied group list. On success
 * it stores one new GroupInfo in newGroupItem and closes with DialogResult true. The reserved name
 * "Starred in Android" closes the dialog with false instead. Pressing and dragging the top strip
 * moves the window.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using DesktopAppWPF.Languages;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Common;
using GroupItem = DesktopAppWPF.Common.Contracts.GroupItem;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// AddGroup.xaml 的交互逻辑
    /// </summary>
    public partial class AddGroup : Window
    {
        /// <summary>
        /// Carries the constructor's account; mGroupList is assigned only when a new name is
        /// accepted.
        /// </summary>
        public GroupItem newGroupItem = new GroupItem();

        public List<GroupInfo> Groups = new List<GroupInfo>();
        public AddGroup(ContactAccount a, List<GroupInfo> b)
        {
            this.InitializeComponent();
            this.newGroupItem.mContactAccount = a;
            // Groups may be null, in which case the duplicate check is skipped and any non-blank
            // name is accepted.
            this.Groups = b;
        }



        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            // This exact trimmed name ends the dialog with false and no warning, before the blank
            // and duplicate checks.
            if (GroupName.Text.Trim() == "Starred in Android")
            {
                this.DialogResult = new Nullable<bool>(false);
                this.Close();
            }
            else
            {
                if (string.IsNullOrEmpty(this.GroupName.Text.Trim()))
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PleaseInputGroupName, true);
                    return;
                }

                bool IsNewGroup = true;
                if (this.Groups != null)
                {
                    foreach (GroupInfo group in this.Groups)
                    {
                        // Ordinal, case-sensitive comparison, so "Work" does not match an existing
                        // "work".
                        if (group.TITLE == this.GroupName.Text.Trim())
                        {
                            IsNewGroup = false;
                            break;
                        }
                    }
                }

                if (IsNewGroup)
                {
                    GroupInfo newGroup = new GroupInfo();
                    newGroup.TITLE = this.GroupName.Text.Trim();
                    newGroupItem.mGroupList = new List<GroupInfo>();
                    newGroupItem.mGroupList.Add(newGroup);
                    this.DialogResult = new Nullable<bool>(true);
                    this.Close();
                }
                else
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.IsGroupExist, true);
                }
            }

        }

        
        /// <summary>
        /// Closing without setting DialogResult makes ShowDialog report false, as with the cancel
        /// button.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // Only movement within the top 40 device-independent pixels drags, so that strip
                // acts as a title bar.
                if (e.GetPosition(this).Y < 40)
                {
                    DragMove();
                }
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
