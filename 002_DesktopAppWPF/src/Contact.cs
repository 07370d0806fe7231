/*
 * Holds one contact's details as bindable properties for WPF views. Every setter passes its
 * private backing field by reference to SetProperty from BindableBase instead of assigning it, so
 * all change handling for this type goes through that one base method.
 */
using System.Windows.Media.Imaging;
using DesktopAppWPF.Common;

namespace DesktopAppWPF
{
    public class Contact : BindableBase
    {
        #region Notify

        /// <summary>
        /// Backing fields are written only through SetProperty; assigning one directly would bypass
        /// whatever SetProperty does on a change.
        /// </summary>
        private string _Name;
        public string name
        {
            get { return this._Name; }
            set { this.SetProperty(ref this._Name, value); }
        }

        private string _Num;
        public string num
        {
            get { return this._Num; }
            set { this.SetProperty(ref this._Num, value); }
        }

        /// <summary>
        /// BitmapImage is a WPF DispatcherObject, so unless it is frozen it can only be used on the
        /// thread that created it.
        /// </summary>
        private BitmapImage _Pic;
        public BitmapImage pic
        {
            get { return this._Pic; }
            set { this.SetProperty(ref this._Pic, value); }
        }

        private string _Email;
        public string email
        {
            get { return this._Email; }
            set { this.SetProperty(ref this._Email, value); }
        }

        private long _Rawid;
        public long rawid {
            get { return this._Rawid; }
            set { this.SetProperty(ref this._Rawid, value); }
        }

        private int _Favorite;
        public int favorite
        {
            get { return this._Favorite; }
            set { this.SetProperty(ref this._Favorite, value); }
        }

        private string _Account;
        public string account
        {
            get { return this._Account; }
            set { this.SetProperty(ref this._Account, value); }
        }

        private string _Account_type;
        public string account_type
        {
            get { return this._Account_type;}
            set { this.SetProperty(ref this._Account_type, value); }
        }
        #endregion

    }
}
