/*
 * Music list contracts: MusicItem carries serialized track details, and MusicInfoList wraps them
 * under ls. The logo bytes and bitmap are not serialized. Of all the members, only setting
 * musicLogoImage raises PropertyChanged, so a view bound to it refreshes when an image is
 * assigned.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Windows.Media.Imaging;

namespace DesktopAppWPF.Common.Contracts
{
    [DataContract]
    public class MusicItem : INotifyPropertyChanged
    {
        private BitmapImage musicImage;
        public event PropertyChangedEventHandler PropertyChanged;

        [DataMember(Name = "na")]
        public string szMusicName { get; set; }

        [DataMember(Name = "pa")]
        public string szPath { get; set; }

        [DataMember(Name = "spa")]
        public string szShowPath { get; set; }

        /// <summary>
        /// Singer and album title arrive both as int arrays (si, at) and as strings (msi, mat);
        /// this class keeps them separate and converts neither into the other.
        /// </summary>
        [DataMember(Name = "si")]
        public int[] szSinger { get; set; }

        [DataMember(Name = "msi")]
        public string musicSinger { get; set; }

        [DataMember(Name = "at")]
        public int[] szAlbumTitle { get; set; }

        [DataMember(Name = "mat")]
        public string musicAlbumTitle { get; set; }

        [DataMember(Name = "ti")]
        public string szTime { get; set; }

        [DataMember(Name = "sz")]
        public long itemSize { get; set; }

        [DataMember(Name = "tg")]
        public int tag { get; set; }

        /// <summary>
        /// Plain auto-property with no DataMember and no notification; writing it does not update
        /// musicLogoImage.
        /// </summary>
        public byte[] musicLogoByte
        {
            get;
            set;
        }

        public BitmapImage musicLogoImage
        {
            get
            {
                return musicImage;
            }
            set
            {
                musicImage = value;
                NotifyPropertyChanged("musicLogoImage");
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed, so setting musicLogoImage then only stores
        /// the value.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (null != this.PropertyChanged)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }

    [DataContract]
    public class MusicInfoList
    {
        [DataMember(Name = "ls")]
        public List<MusicItem> mMusicList { get; set; }

        public MusicInfoList()
        {
            mMusicList = new List<MusicItem>();
        }
    }
}
