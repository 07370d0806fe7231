/*
 * Holds data for a music list: MusicModel keeps one ObservableCollection of MusicBindItem entries
 * plus a Check flag, and each MusicBindItem carries a name, path, singer, album, time text and
 * size. Every settable property stores its value through SetProperty inherited from BindableBase,
 * passing its backing field by reference.
 */
using DesktopAppWPF.Common;
using System.Collections.ObjectModel;

namespace DesktopAppWPF.Model
{
    class MusicModel : BindableBase
    {


        /// <summary>
        /// There is no setter, so the collection created by the field initializer stays the same
        /// instance; callers change the contents by adding or removing items, which
        /// ObservableCollection reports through CollectionChanged.
        /// </summary>
        public ObservableCollection<MusicBindItem> MusicList
        {
            get
            {
                return _musicList;
            }

        }

        private ObservableCollection<MusicBindItem> _musicList = new ObservableCollection<MusicBindItem>();

        private bool _check;
        public bool Check
        {
            get
            {
                return _check;
            }

            set
            {
                SetProperty(ref _check, value);
            }
        }

       
    }

  
    public class MusicBindItem : BindableBase
    {
        private string _szMusicName;
        public string szMusicName
        {
            get
            {
                return _szMusicName;
            }

            set
            {
                SetProperty(ref _szMusicName, value);
            }
        }
        private string _szPath;

        public string szPath
        {
            get
            {
                return _szPath;
            }

            set
            {
                SetProperty(ref _szPath, value);
            }
        }



        private string _szSinger;
        public string szSinger
        {
            get
            {
                return _szSinger;
            }

            set
            {
                SetProperty(ref _szSinger, value);
            }
        }



        private string _szAlbumTitle;
        public string szAlbumTitle
        {
            get
            {
                return _szAlbumTitle;
            }

            set
            {
                SetProperty(ref _szAlbumTitle, value);
            }
        }



        private string _szTime;
        public string szTime
        {
            get
            {
                return _szTime;
            }

            set
            {
                SetProperty(ref _szTime, value);
            }
        }




        /// <summary>
        /// This is the only numeric field; it is held as long and no unit is set by this code.
        /// </summary>
        private long _itemSize;
        public long ItemSize
        {
            get
            {
                return _itemSize;
            }

            set
            {
                SetProperty(ref _itemSize, value);
            }
        }
    }
}
