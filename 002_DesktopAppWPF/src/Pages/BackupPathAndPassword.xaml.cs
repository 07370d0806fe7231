/*
 * Shows a dialog where the user picks the backup folder and enters a password, and hands the
 * outcome back through the static fields mbr and Password, which the caller reads after the window
 * closes. The constructor takes the folder from the app config or builds a default, shows it, and
 * shows the free space on its drive, found by a WMI Win32_LogicalDisk query. Choosing a new folder
 * first checks that it can be written, then trims the selection so the final path ends in exactly
 * one device-serial folder followed by the backup folder. The backup button accepts only when both
 * password boxes match.
 */
using DesktopAppWPF.Common;
using System;
using System.IO;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// BackupPathAndPassword.xaml 的交互逻辑
    /// </summary>
    public partial class BackupPathAndPassword : Window
    {
        /// <summary>
        /// Static so the caller can still read the outcome after the window is gone; only the two
        /// button handlers set it, to OK after a matching password or to None from the close
        /// button.
        /// </summary>
        public static MessageBoxResult mbr = MessageBoxResult.None;
        /// <summary>
        /// Holds the trimmed password and is written only when both boxes match.
        /// </summary>
        public static string Password = "";
        public BackupPathAndPassword()
        {
            InitializeComponent();
            mInputPassword.Focus();

            // A stored path from the app config wins; otherwise the default is the tools folder,
            // then the device serial, then the backup folder name.
            string path = Utils.GetValueFromAppConfigXml(Constant.BACKUP_PATH);
            if (string.IsNullOrEmpty(path))
            {
                Utils.BackupPath = Path.Combine(Utils.GetPCToolsDir(), Utils.DeviceNameSerial, Constant.BACKUP);
            }
            else
            {
                Utils.BackupPath = path;
            }

            mPathHint.Text = Utils.BackupPath;
            // Takes the drive part up to and including the colon, e.g. "D:\Backups" gives IndexOf
            // 1 and Substring(0, 2) = "D:", which serves as the DeviceID key for the WMI lookup.
            string disk = Utils.BackupPath.Substring(0, Utils.BackupPath.IndexOf(':') + 1);
            ManagementObject disk_m = new ManagementObject("win32_logicaldisk.deviceid=\"" + disk + "\"");
            disk_m.Get();
            // FreeSpace is read as text and formatted by ConvertByte.
            mDiskSpace.Text = Languages.Resources.AvailableSpace + Utils.ConvertByte(disk_m["FreeSpace"].ToString());
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            mbr = MessageBoxResult.None;
            Close();
        }

        private void Backup_Click(object sender, RoutedEventArgs e)
        {
            // Both entries are trimmed before comparing, so surrounding spaces don't count; on a
            // mismatch the dialog stays open and mbr is left unchanged.
            if (mInputPassword.Password.Trim().CompareTo(mConfirmPassword.Password.Trim()) != 0)
            {
                MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.PasswordIsWrong, true);
                return;
            }
            else
            {
                Password = mInputPassword.Password.Trim();
            }
            mbr = MessageBoxResult.OK;
            Close();
        }

        private void AssignPath_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string targetBackupPath = folderBrowser.SelectedPath;
                ManagementObject disk_m;
                try
                {
                    // Checks that the chosen folder is writable by creating and removing a test
                    // subfolder; a failure here or in the drive lookup asks the user to choose
                    // again and leaves BackupPath as it was.
                    Utils.CreateDir(System.IO.Path.Combine(targetBackupPath, "test"), false);
                    Directory.Delete(System.IO.Path.Combine(targetBackupPath, "test"));
                    string disk = targetBackupPath.Substring(0, targetBackupPath.IndexOf(':') + 1);
                    disk_m = new ManagementObject("win32_logicaldisk.deviceid=\"" + disk + "\"");
                    disk_m.Get();
                }
                catch
                {
                    MyMessageBox.ShowOkMsgBox(Languages.Resources.WarmPrompt, Languages.Resources.ChooseOtherPathAgain, true);
                    return;
                }

                // Splits the selection into its parent, with trailing backslash, and its last
                // segment, so that a pick already ending in the serial folder or in serial\backup
                // is trimmed back and the suffix added below is not doubled.
                string backupPath = targetBackupPath.Substring(0, targetBackupPath.LastIndexOf("\\") + 1);
                string endName = targetBackupPath.Substring(targetBackupPath.LastIndexOf("\\") + 1);
                if (endName == Utils.DeviceNameSerial)
                {
                    // Example: picking E:\Data\<serial> gives backupPath E:\Data\ and endName
                    // <serial>, so the target becomes E:\Data\.
                    targetBackupPath = backupPath;
                }
                else if (endName == Constant.BACKUP)
                {
                    // Drops the trailing backslash to look one level up: E:\Data\<serial>\<backup>
                    // becomes E:\Data\<serial>, and if that segment is the serial it is cut to
                    // E:\Data\; otherwise the selection is kept and the suffix goes inside it.
                    backupPath = backupPath.Substring(0, backupPath.LastIndexOf("\\"));
                    endName = backupPath.Substring(backupPath.LastIndexOf("\\") + 1);
                    if (endName == Utils.DeviceNameSerial)
                    {
                        backupPath = backupPath.Substring(0, backupPath.LastIndexOf(Utils.DeviceNameSerial));
                        targetBackupPath = backupPath;
                    }
                }

                Utils.BackupPath = System.IO.Path.Combine(targetBackupPath, Utils.DeviceNameSerial, Constant.BACKUP);
                mPathHint.Text = Utils.BackupPath;
                // Reuses the disk object loaded in the try block for the newly selected drive.
                mDiskSpace.Text = Languages.Resources.AvailableSpace + Utils.ConvertByte(disk_m["FreeSpace"].ToString());
            }
        }
    }
}
