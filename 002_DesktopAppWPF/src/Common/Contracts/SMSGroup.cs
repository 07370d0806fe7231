/*
 * Holds one SMS conversation for display: its latest message, its message count and a display name
 * taken from the cached contacts. Setting LastSMS to a different entry records its address and,
 * while no phone-book contact is held, looks the address up in the local contacts and then in the
 * SIM contacts. UpdateNumName runs the same lookup for a given address. Changes raise
 * PropertyChanged so that bound views refresh.
 */
namespace DesktopAppWPF.Common.Contracts
{
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// One SMS conversation: its last message, its message count and the contact of its address.
    /// The SMS twin of MMSGroup.
    /// </summary>
    public class SMSGroup : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string SmsName
        {
            get
            {
                return this.smsOwnerName;
            }
        }

        public UserContactItems UContact { get; private set; }
        public SimContact Scontact { get; private set; }

        public int SMSCount
        {
            get
            {
                return this.mSMSCount;
            }
            set
            {
                if (this.mSMSCount != value)
                {
                    this.mSMSCount = value;
                    this.NotifyPropertyChanged("SMSCount");
                }
            }
        }

        public SMSEntry LastSMS
        {
            get
            {
                return this.mSMS;
            }
            // value must not be null, because its address is read before anything is stored.
            set
            {
                if (this.mSMS != value)
                {
                    // The contact is looked up only while none is held, like MMSGroup.
                    this.address = value.address ?? "";
                    if (this.UContact == null)
                    {
                        this.FindContact(this.address);
                    }
                    // The entry is stored after the lookup and before NotifyAll, so handlers for
                    // LastSMS and SmsName see the new message together with its name.
                    this.mSMS = value;
                    this.NotifyAll();
                }
            }
        }

        /// <summary>
        /// The group starts with an empty entry, so LastSMS is not null before the first set.
        /// </summary>
        private SMSEntry mSMS = new SMSEntry();

        public string smsOwnerName = "";

        /// <summary>
        /// Looks the given address up again, as after a contact was added for it.
        /// </summary>
        public void UpdateNumName(string address)
        {
            this.FindContact(address);
            this.NotifyAll();
        }

        private void FindContact(string address)
        {
            // The first local contact with a non-null number that matches under
            // Utils.ComparePhoneNum wins if its display name is not ""; a null DISPLAY_NAME still
            // passes this test.
            foreach (UserContactItems u in CacheManager.Instance.Contacts.localContacts)
            {
                var ph = u.mPhoneList.FirstOrDefault(f =>
                {
                    return f.PHONE_NUMBER != null && Utils.ComparePhoneNum(f.PHONE_NUMBER, address);
                });
                if (ph != null && u.mNameInfo.DISPLAY_NAME != "")
                {
                    this.UContact = u;
                    break;
                }
            }

            // SIM contacts match only on exact string equality with num. If none matches, Scontact
            // keeps any contact it held from an earlier lookup.
            if (this.UContact == null)
            {
                var simContacts = CacheManager.Instance.Contacts.simContacts.Where(sinfo => sinfo.num == address).ToList();
                if (simContacts.Count > 0)
                {
                    Scontact = simContacts[0];
                }
            }

            // The name comes from the local contact, else the SIM contact; the address stands in
            // when the local name is null or the SIM name is "". With neither contact, the name is
            // the localized unknown text.
            if (this.UContact != null)
            {
                this.smsOwnerName = this.UContact.mNameInfo.DISPLAY_NAME == null ? address : this.UContact.mNameInfo.DISPLAY_NAME;
            }
            else
            if (this.UContact == null && Scontact != null)
            {
                this.smsOwnerName = this.Scontact.name == "" ? address : this.Scontact.name;
            }
            else
            {
                this.smsOwnerName = DesktopAppWPF.Languages.Resources.UnKnown;
            }
        }

        private void NotifyAll()
        {
            this.NotifyPropertyChanged("LastSMS");
            this.NotifyPropertyChanged("SmsName");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int mSMSCount;
        private string address = "";
    }
}
