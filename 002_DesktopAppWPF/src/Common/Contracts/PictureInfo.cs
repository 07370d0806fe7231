/*
 * Picture data contracts and the tree nodes used to group pictures and videos. PictureItem carries
 * serialized name, path, time, size and thumbnail bytes; its picThumbnail bitmap is assigned
 * separately and raises PropertyChanged so bound views refresh. PictureContract wraps the items
 * under ls in an ObservableCollection. PictureItemType nodes nest through Children, while
 * PicFolder holds plain per-folder values with no notification.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using System.Windows;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class PictureItem : INotifyPropertyChanged
    {
        [DataMember(Name = "na")]
        public string szPictureName { get; set; }

        [DataMember(Name = "pa")]
        public string szPath { get; set; }

        [DataMember(Name = "spa")]
        public string szShowPath { get; set; }

        [DataMember(Name = "ti")]
        public string szTime { get; set; }

        [DataMember(Name = "sz")]
        public long itemSize { get; set; }

        [DataMember(Name = "dc")]
        public int nDcim { get; set; }

        /// <summary>
        /// Raw thumbnail bytes as serialized; picThumbnail is the separate bitmap form, which this
        /// class does not fill from these bytes.
        /// </summary>
        [DataMember(Name = "bm")]
        public byte[] thumbnail { get; set; }

        [DataMember(Name = "tg")]
        public int tag { get; set; }

        /// <summary>
        /// No DataMember, so it is not serialized and is 0 on deserialized items.
        /// </summary>
        public int hasBitmap { get; set; }

        private BitmapImage picImage;

        public BitmapImage picThumbnail
        {
            get { return picImage; }
            set
            {
                picImage = value;
                NotifyPropertyChanged("picThumbnail");
            }
        }
      
 
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers, setting
        /// picThumbnail just stores the value.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DataContract]
    public class PictureContract
    {
        [DataMember(Name = "ls")]
        public ObservableCollection<PictureItem> mPictureList { get; set; }

        public PictureContract()
        {
            mPictureList = new ObservableCollection<PictureItem>();
        }
    }

    /// <summary>
    /// A node of the picture and video trees: Ptype "1" is the root, "2" a category, "3" a folder.
    /// Count rises as thumbnails arrive and is bound, so it notifies; DefaultCount holds the full
    /// number that a cancel restores.
    /// </summary>
    public class PictureItemType : BindableBase
    {
        private int count;

        public string HeadName { get; set; }
        public string Ptype { get; set; }
        public int DefaultCount { get; set; }
        public string PicPath { get; set; }
        public ObservableCollection<PictureItemType> Children { get; private set; }

        public int Count
        {
            get { return count; }
            set { SetProperty(ref count, value, "Count"); }
        }

        /// <summary>
        /// Count and DefaultCount start equal: new PictureItemType(name, "3", 40, path) gives both
        /// 40, and lowering Count later leaves DefaultCount at 40. Children starts empty and is
        /// assigned only here.
        /// </summary>
        public PictureItemType(string headName, string ptype, int count, string picPath)
        {
            HeadName = headName;
            Ptype = ptype;
            Count = DefaultCount = count;
            PicPath = picPath;
            Children = new ObservableCollection<PictureItemType>();
        }
    }

    /// <summary>
    /// One folder of pictures or videos while the tree is grouped.
    /// </summary>
    public class PicFolder
    {
        /// <summary>
        /// Plain properties with no change notification, unlike PictureItemType.Count.
        /// </summary>
        public string Name { get; set; }
        public int Count { get; set; }
        public string PicPath { get; set; }
    }
}
