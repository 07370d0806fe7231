/*
 * Lets the user build a list of APK files, either from a multi-file picker or by scanning a folder
 * tree, and pick which ones to install. Each file becomes an AndroidApp in the
 * ObservableCollection bound to the InstallApks list, and every add selects all rows. When the
 * start button is pressed, the selected rows are copied into mSelectedApks. The dialog result is
 * set to true only when at least one row is selected, and a caller can read mSelectedApks after
 * ShowDialog returns true. Folder scans first collect every file path into Documents and filter
 * for APKs afterwards.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using DesktopAppWPF.Common.Contracts;
using DesktopAppWPF.Languages;
using System.IO;
using System.Windows.Forms;
using DesktopAppWPF.Common;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// Interaction logic for Toinstallapks.xaml
    /// </summary>
    public partial class ToinstallApks : Window
    {
        /// <summary>
        /// Scratch list of every file path found by getDirectories; cleared at the start of each
        /// folder scan.
        /// </summary>
        List<string> Documents = new List<string>();
        public ToinstallApks()
        {
            InitializeComponent();
            InstallApks.ItemsSource = _AppDatas;
        }
        /// <summary>
        /// Rows are only ever added here, and a file added twice appears twice.
        /// </summary>
        private ObservableCollection<AndroidApp> _AppDatas = new ObservableCollection<AndroidApp>();
        /// <summary>
        /// Rebuilt from the current selection each time StartInstallBtn runs.
        /// </summary>
        public List<AndroidApp> mSelectedApks = new List<AndroidApp>();
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
             // FilterIndex is 1-based, so 2 opens the dialog on the all-files filter; non-APK
             // picks are dropped below.
             Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog()
            {
                Multiselect = true,
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = String.Format("{0}(*.apk)|*.apk|{1}(*.*)|*.*", Languages.Resources.ApkFile, Languages.Resources.AllFile),
                FilterIndex = 2,
                RestoreDirectory = true
            };

            if (dialog.ShowDialog() == true)
            {
                foreach (string file_name in dialog.FileNames)
                {
                    FileInfo theFileInfo = new FileInfo(file_name);
                    // The check ignores case, so both game.apk and GAME.APK pass.
                    if (!theFileInfo.Extension.Equals(".apk", StringComparison.OrdinalIgnoreCase))
                        continue;
                    AndroidApp oneApk = new AndroidApp();
                    // Drops the four-character extension: game.apk gives game.
                    oneApk.appName = theFileInfo.Name.Substring(0, theFileInfo.Name.Length - 4);
                    // Size in bytes.
                    oneApk.apkSize = theFileInfo.Length;
                    oneApk.apkDir = theFileInfo.FullName;
                    _AppDatas.Add(oneApk);
                }
                // Selects every row, including rows added earlier.
                InstallApks.SelectAll();
            }  
        }

        private void ckbSelectedAll_Click(object sender, RoutedEventArgs e)
        {
            InstallApks.SelectAll();
        }

        private void ckbSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            InstallApks.UnselectAll();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Button item = (System.Windows.Controls.Button)sender;
            // Toggles the label by comparing its text; any text other than the SDCard string
            // switches it to SDCard.
            if (item.Content.ToString() == Languages.Resources.SDCard)
            {
                item.Content = Languages.Resources.Phone;
            }
            else
            {
                item.Content = Languages.Resources.SDCard;
            }
        }

        private void Window_close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void StartInstallBtn(object sender, RoutedEventArgs e)
        {
            // Cleared first so that a second press does not keep items from an earlier selection.
            mSelectedApks.Clear();
            int count = this.InstallApks.SelectedItems.Count;

            for(int i=0;i< count;i++)
            {
                mSelectedApks.Add((AndroidApp)InstallApks.SelectedItems[i]);
            }
            
            // With nothing selected, DialogResult is left unset, so ShowDialog returns false after
            // the Close below.
            if (count>0)
                this.DialogResult = true;
            this.Close();
        }

        private void getDirectories(string path)
        {
            try
            {
                // Depth-first: a folder's own files are added before those of its subfolders. If
                // either call throws, for example on access denied, none of this folder's files
                // are added. The caller's loop over sibling folders still goes on, because each
                // level has its own try.
                string[] filenames = Directory.GetFiles(path);
                string[] subdirectoryEntries = Directory.GetDirectories(path);

                foreach (string filename in filenames)
                {
                    Documents.Add(filename);
                }

                foreach (string subdirectory in subdirectoryEntries)
                {
                    getDirectories(subdirectory);
                }
            }
            catch (Exception ex)
            {
                MyDebug.WriteLine("getDirectories err:"+ex.Message);
            }
        }

        private void AddFloderapks(object sender, RoutedEventArgs e)
        {
            try
            {
                FolderBrowserDialog openFolderDialog = new FolderBrowserDialog();
                openFolderDialog.Description = Languages.Resources.SelectDir;
                openFolderDialog.ShowNewFolderButton = false;
                // Cleared before the dialog opens, so cancelling leaves it empty and the loop
                // below adds nothing.
                Documents.Clear();
                string Checking_Path = "";
                if (openFolderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)  //选择目录  
                {
                    Checking_Path = openFolderDialog.SelectedPath;
                    
                    getDirectories(Checking_Path);
                }

                foreach (string filePath in Documents)
                {
                    FileInfo theFileInfo = new FileInfo(filePath);
                    // Unlike the file picker's check, this one is case-sensitive, so app.APK is
                    // skipped here.
                    if (theFileInfo.Extension == ".apk")
                    {
                        AndroidApp oneApk = new AndroidApp();
                        oneApk.appName = theFileInfo.Name.Substring(0, theFileInfo.Name.Length - 4);
                        oneApk.apkSize = theFileInfo.Length;
                        oneApk.apkDir = theFileInfo.FullName;
                        _AppDatas.Add(oneApk);
                    }
                }
                // Runs even when the folder dialog was cancelled.
                InstallApks.SelectAll();
            }
            catch(Exception ex)
            {
                MyDebug.WriteLine("AddFolderApks err:"+ex.Message);
            }
        }

    }
}
