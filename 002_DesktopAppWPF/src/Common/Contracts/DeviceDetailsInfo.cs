/*
 * Holds one connected device's details for UI binding, with a DeviceInfo wrapper exposing the
 * bindable device list. Name, image, device image and serial go through SetProperty, so bound
 * views are notified. The other details are plain public fields that raise no notification when
 * written.
 */
using System;
using System.Collections.ObjectModel;

namespace DesktopAppWPF.Common.Contracts
{
    public class DeviceDetailsInfo : BindableBase
    {
        private string _name = null;
        private string _img = null;
        private string _DeviceImg = null;

        public string mName
        {
            get
            {
                return this._name;
            }
            set
            { 
                SetProperty<string>(ref this._name, value);
            }
        }

        public string Img
        {
            get
            {
                return this._img;
            }
            set
            {
                SetProperty<string>(ref this._img, value);
            }
        }

        public string DeviceImg
        {
            get
            {
                return this._DeviceImg;
            }
            set
            {
                SetProperty<string>(ref this._DeviceImg, value);
            }
        }
        public string mIP = null;
        public string mCpuUsed = null;
        public string mMemory = null;
        public string mInternalSDUsed = null;
        public string mInternalSDAll = null;
        public string mExternalSDUsed = null;
        public string mExternalSDAll = null;
        public long Time = 0;
        private string _serial = null;
        public bool mIsUsb = false;
        public bool mIsDock = false;

        public string mSerial
        {
            get
            {
                return this._serial;
            }
            set{
                SetProperty<string>(ref this._serial, value);
            }
        }

        /// <summary>
        /// Matches only when this instance has a non-blank serial and IP and the other object is a
        /// DeviceDetailsInfo with the same serial and IP, compared ordinally without case; serials
        /// abc1 and ABC1 with equal IPs match. An instance with a blank serial or IP equals
        /// nothing, itself included. Contains and Remove on Devices rely on this.
        /// </summary>
        public override bool Equals(object obj)
        {
            DeviceDetailsInfo info = obj as DeviceDetailsInfo;

            if (info == null)
            {
                return false;
            }

            return !string.IsNullOrWhiteSpace(this.mSerial)
                    && this.mSerial.Equals(info.mSerial, StringComparison.OrdinalIgnoreCase)
                    && !string.IsNullOrWhiteSpace(this.mIP)
                    && this.mIP.Equals(info.mIP, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class DeviceInfo : BindableBase
    {
        /// <summary>
        /// Created once with the instance and exposed without a setter, so bound views keep the
        /// same collection; entries are added and removed rather than the list replaced.
        /// </summary>
        private ObservableCollection<DeviceDetailsInfo> _devices = new ObservableCollection<DeviceDetailsInfo>();
        
        public ObservableCollection<DeviceDetailsInfo> Devices
        {
            get
            {
                return this._devices;
            }
        }
    }
}
