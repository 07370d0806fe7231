/*
 * File listing contracts: FileContract holds FileItems under ls in an ObservableCollection, which
 * notifies bound lists on add and remove. FileFolderResult is a plain pair of flags with no
 * serialization attributes.
 */
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class FileItem
    {
        [DataMember(Name = "na")]
        public string szName { get; set; }

        [DataMember(Name = "pa")]
        public string szPath { get; set; }

        [DataMember(Name = "ext")]
        public string szExt { get; set; }

        [DataMember(Name = "sz")]
        public long szSize { get; set; }

        /// <summary>
        /// icon, icon2, apkName and apkVersion have no DataMember, so serialization skips them;
        /// they stay null after deserialization until code sets them.
        /// </summary>
        public BitmapImage icon{get; set;}

        public byte[] icon2 { get; set; }

        public string apkName {get; set; }

        public string apkVersion { get; set; }
    }

    [DataContract]
    public class FileContract
    {
        [DataMember(Name = "ls")]
        public ObservableCollection<FileItem> mFileList { get; set; }

        public FileContract()
        {
            mFileList = new ObservableCollection<FileItem>();
        }
    }

    public class FileFolderResult
    {
        public bool isFolder = false;
        public bool result = false;
    }

}
