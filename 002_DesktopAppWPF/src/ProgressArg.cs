using DesktopAppWPF.Common;

namespace DesktopAppWPF
{
    /// <summary>
    /// Progress of a running command. Worker threads write it while progress windows bind to it,
    /// so every property raises PropertyChanged. Rates run from 0 to 1.
    /// </summary>
    public class ProgressArg : BindableBase
    {
        private string mCurrentItemName;
        private double mCurrentItemProgressRate;
        private double mTotalProgressRate;
        private int mCurrentProgressValue;
        private int mTotalProgressValue;
        private string mInfor;
        private bool mBtIsEnable = true;

        public string CurrentItemName
        {
            get { return mCurrentItemName; }
            set { SetProperty(ref mCurrentItemName, value, "CurrentItemName"); }
        }

        public double CurrentItemProgressRate
        {
            get { return mCurrentItemProgressRate; }
            set { SetProperty(ref mCurrentItemProgressRate, value, "CurrentItemProgressRate"); }
        }

        public double TotalProgressRate
        {
            get { return mTotalProgressRate; }
            set { SetProperty(ref mTotalProgressRate, value, "TotalProgressRate"); }
        }

        public int CurrentProgressValue
        {
            get { return mCurrentProgressValue; }
            set { SetProperty(ref mCurrentProgressValue, value, "CurrentProgressValue"); }
        }

        public int TotalProgressValue
        {
            get { return mTotalProgressValue; }
            set { SetProperty(ref mTotalProgressValue, value, "TotalProgressValue"); }
        }

        public string Infor
        {
            get { return mInfor; }
            set { SetProperty(ref mInfor, value, "Infor"); }
        }

        public bool BtIsEnable
        {
            get { return mBtIsEnable; }
            set { SetProperty(ref mBtIsEnable, value, "BtIsEnable"); }
        }

        /// <summary>
        /// Copies the values of a progress event into this bound instance. A null item name is
        /// skipped, so the text the progress window set stays.
        /// </summary>
        public void Copy(ProgressArg arg)
        {
            if (arg.CurrentItemName != null)
                CurrentItemName = arg.CurrentItemName;
            CurrentItemProgressRate = arg.CurrentItemProgressRate;
            TotalProgressRate = arg.TotalProgressRate;
            CurrentProgressValue = arg.CurrentProgressValue;
            TotalProgressValue = arg.TotalProgressValue;
            Infor = arg.Infor;
            BtIsEnable = arg.BtIsEnable;
        }
    }
}
