/*
 * Video data contracts: VideoItem mirrors PictureItem, with serialized thumbnail bytes and a
 * bitmap property that notifies, and VideoContract wraps the items under ls. WithCoverFilePath
 * carries a list of paths, and Cover ties one image's bytes to a path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class WithCoverFilePath
    {
        [DataMember(Name = "p")]
        public List<string> paths { get; set; }

        public WithCoverFilePath()
        {
            paths = new List<string>();
        }
    }

    [DataContract]
    public class Cover
    {
        [DataMember(Name = "c")]
        public byte[] cover { get; set; }

        [DataMember(Name = "p")]
        public string path { get; set; }
    }

    [DataContract]
    public class VideoItem : INotifyPropertyChanged
    {
        [DataMember(Name = "na")]
        public string szVideoName { get; set; }

        [DataMember(Name = "pa")]
        public string szPath { get; set; }

        [DataMember(Name = "spa")]
        public string szShowPath { get; set; }

        [DataMember(Name = "ti")]
        public string szTime { get; set; }

        [DataMember(Name = "sz")]
        public long itemSize { get; set; }

        [DataMember(Name = "lt")]
        public long lastModified { get; set; }


        /// <summary>
        /// A public field, not a property; DataMember works on fields too, so it is serialized
        /// under vtn.
        /// </summary>
        [DataMember(Name = "vtn")]
        public byte[] vedioThumbnail;
        /// <summary>
        /// No DataMember, so not serialized; it is 0 after deserialization.
        /// </summary>
        public int hasBitamp { get; set; }
        private BitmapImage picImage;

        /// <summary>
        /// Setting it raises PropertyChanged with this property's name so bound views pick up the
        /// image; vedioThumbnail is not converted into it here.
        /// </summary>
        public BitmapImage videoThumbnailBitmap
        {
            get { return picImage; }
            set
            {
                picImage = value;
                NotifyPropertyChanged("videoThumbnailBitmap");
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != this.PropertyChanged)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    [DataContract]
    public class VideoContract
    {
        [DataMember(Name = "ls")]
        public ObservableCollection<VideoItem> mVideoList { get; set; }

        public VideoContract()
        {
            mVideoList = new ObservableCollection<VideoItem>();
        }
    }
}
