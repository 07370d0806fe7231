/*
 * Holds one update entry as read from the index file, plus the flags CheckIfNeedUpate sets and the
 * local paths ParseXmlItem derives.
 */
using System;

namespace DesktopAppWPF.Update
{
    class UpdateInfo
    {
        public string name;
        public string version;
        public long size;
        public string zip_path;
        public string description;
        public string execute;
        public Version ver;
        public bool bUpdate;
        public bool bLoad;

        public string exePath;
        public string exeArg;
        public string setupZipSavePath;
        public string setupZipSavePathHead;

        public UpdateInfo()
        {

        }
    }


}
