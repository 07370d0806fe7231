using System.Collections.Generic;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Common.Estate
{
    /// <summary>
    /// A node of the music tree: MType "1" is the root, "2" Music or Others, "3" a folder.
    /// SetLeftTab builds the whole tree anew each time, so the children need not notify.
    /// </summary>
    public class MusicItemType
    {
        public int Count { get; set; }
        public string MName { get; set; }
        public string MType { get; set; }
        public string MPath { get; set; }
        public List<MusicItemType> Children { get; set; }

        public MusicItemType(int count, string name, string type, string path)
        {
            Count = count;
            MName = name;
            MType = type;
            MPath = path;
            Children = new List<MusicItemType>();
        }
    }

    /// <summary>
    /// The songs of one folder, keyed by their szShowPath folder.
    /// </summary>
    public class MusicInFolder
    {
        public string folderPath { get; set; }
        public List<MusicItem> musicList { get; set; }
    }
}
