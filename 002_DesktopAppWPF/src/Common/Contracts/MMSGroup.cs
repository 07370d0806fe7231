/*
 * Models one message conversation for WPF data binding: the newest message, a message count, and
 * the contact found for the other party's number. Assigning LastMMS picks the peer number from the
 * message's box and looks it up, first among local contacts and then among SIM contacts in the
 * shared CacheManager cache. It then sets the display name and raises change notifications so
 * bound views refresh. UpdateNumName repeats the lookup for a number it is given. Display
 * properties fall back from the local contact name to the SIM name to the bare number.
 */
namespace DesktopAppWPF.Common.Contracts
{
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;

    public class MMSGroup : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;

        public string MmsName
        {
            get
            {
                return this.mmsOwnerName;
            }
        }

        public string Address
        {
            get
            {
                return this.address;
            }
        }

        public UserContactItems UContact { get; private set; }
        public SimContact Scontact { get; private set; }

        public string NameWithCount
        {
            get
            {
                // Precedence is local contact, then SIM contact, then AddressWithCount. For
                // example, a SIM contact with an empty name, address "5551234" and a count of 3
                // gives "5551234(3)".
                if (this.UContact != null)
                {
                    return string.Format("{0}({1})", this.UContact.mNameInfo.DISPLAY_NAME == null ? this.Address : this.UContact.mNameInfo.DISPLAY_NAME, this.MMSCount);
                }
                else
                if (this.UContact == null && this.Scontact != null)
                {
                    return string.Format("{0}({1})", this.Scontact.name == "" ? this.Address : this.Scontact.name, this.MMSCount);
                }
                return this.AddressWithCount;
            }
        }

        public byte[] ContactImg
        {
            get
            {
                if (this.UContact != null)
                {
                    return this.UContact.mAvatorInfo.IMAGE;
                }
                return null;
            }
        }

        public int MMSCount
        {
            get
            {
                return this.mMMSCount;
            }
            set
            {
                // Events are raised only on a real change, so repeated assignments are silent. The
                // count appears in three display strings, so all three are notified.
                if (this.mMMSCount != value)
                {
                    this.mMMSCount = value;
                    this.NotifyPropertyChanged("MMSCount");
                    this.NotifyPropertyChanged("NameWithCount");
                    this.NotifyPropertyChanged("AddressWithCount");
                }
            }
        }

        public string AddressWithCount
        {
            get
            {
                // The number is shown only while LastMMS is non-null. With address "100" and a
                // count of 2 the result is "100(2)".
                return string.Format("{0}({1})", this.LastMMS == null ? string.Empty : this.address, this.MMSCount);
            }
        }

        public MMSEntry LastMMS
        {
            get
            {
                return this.mMMS;
            }
            set
            {
                if (this.mMMS != value)
                {
                    // For messages outside the Inbox the peer number is addr_address2; for Inbox
                    // messages it is addr_address1.
                    if (value.msgbox != MsgBox.Inbox)
                        this.address = value.addr_address2;
                    else
                        this.address = value.addr_address1;


                    // The lookup runs only while no local contact is bound, so a group keeps its
                    // first local match across later messages.
                    if (this.UContact == null)
                    {
                        foreach (UserContactItems u in CacheManager.Instance.Contacts.localContacts)
                        {
                            var ph = u.mPhoneList.FirstOrDefault(f =>
                            {
                                return Utils.ComparePhoneNum(f.PHONE_NUMBER, this.address);
                            });
                            // A local contact is taken only if one of its phones matches by
                            // Utils.ComparePhoneNum and its display name is not empty. The first
                            // such contact in list order wins.
                            if (ph != null && u.mNameInfo.DISPLAY_NAME != "")
                            {
                                this.UContact = u;
                                break;
                            }
                        }

                        if (this.UContact == null)
                        {
                            // SIM numbers are matched by exact string equality rather than
                            // ComparePhoneNum, and the first match is kept.
                            var simContacts = CacheManager.Instance.Contacts.simContacts.Where(sinfo => sinfo.num == this.address).ToList();
                            if (simContacts.Count > 0)
                            {
                                Scontact = simContacts[0];
                            }
                        }
                    }

                    // The owner name follows the same precedence as NameWithCount and falls back
                    // to the localized UnKnown text when no contact matched.
                    if (this.UContact != null)
                    {
                        this.mmsOwnerName = this.UContact.mNameInfo.DISPLAY_NAME == null ? this.address : this.UContact.mNameInfo.DISPLAY_NAME;
                    }
                    else
                    if (this.UContact == null && Scontact != null)
                    {
                        this.mmsOwnerName = this.Scontact.name == "" ? this.address : this.Scontact.name;
                    }
                    else
                    {
                        this.mmsOwnerName = DesktopAppWPF.Languages.Resources.UnKnown;
                    }
                    // The message is stored and events are raised only after the address and name
                    // are updated, so handlers read consistent values.
                    this.mMMS = value;
                    this.NotifyPropertyChanged("LastMMS");
                    this.NotifyPropertyChanged("AddressWithCount");
                    this.NotifyPropertyChanged("Address");
                    this.NotifyPropertyChanged("NameWithCount");
                    this.NotifyPropertyChanged("ContactImg");
                    this.NotifyPropertyChanged("MmsName");
                }
            }
        }
        private MMSEntry mMMS = new MMSEntry();

       public string mmsOwnerName = "";

        /// <summary>
        /// Resolves the contact for the given number without changing address or LastMMS. Unlike
        /// the LastMMS setter it searches even when a local contact is already bound, so a new
        /// match replaces it. It raises the same notifications whether or not anything changed.
        /// </summary>
        public void UpdateNumName(string address)
        {
            foreach (UserContactItems u in CacheManager.Instance.Contacts.localContacts)
            {
                var ph = u.mPhoneList.FirstOrDefault(f =>
                {
                    return Utils.ComparePhoneNum(f.PHONE_NUMBER, address);
                });
                if (ph != null && u.mNameInfo.DISPLAY_NAME != "")
                {
                    this.UContact = u;
                    break;
                }
            }

           if (this.UContact == null)
            {
                var simContacts = CacheManager.Instance.Contacts.simContacts.Where(sinfo => sinfo.num == address).ToList();
                if (simContacts.Count > 0)
                {
                    Scontact = simContacts[0];
                }
            }
            if (this.UContact != null)
            {
                this.mmsOwnerName = this.UContact.mNameInfo.DISPLAY_NAME == null ? address : this.UContact.mNameInfo.DISPLAY_NAME;
            }
            else
            if (this.UContact == null && Scontact != null)
            {
                this.mmsOwnerName = this.Scontact.name == "" ? address : this.Scontact.name;
            }
            else
            {
                this.mmsOwnerName = DesktopAppWPF.Languages.Resources.UnKnown;
            }
            this.NotifyPropertyChanged("LastMMS");
            this.NotifyPropertyChanged("AddressWithCount");
            this.NotifyPropertyChanged("Address");
            this.NotifyPropertyChanged("NameWithCount");
            this.NotifyPropertyChanged("ContactImg");
            this.NotifyPropertyChanged("MmsName");

        }

        private void NotifyPropertyChanged(string propertyName)
        {
            // PropertyChanged is raised only when at least one handler is attached.
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private int mMMSCount;
        private string address = "";

        public override bool Equals(object obj)
        {
            // Two groups count as equal when their latest messages have the same addr_address2;
            // every other field is ignored.
            MMSGroup msg = obj as MMSGroup;
            if (msg == null) return false;
            return msg.LastMMS.addr_address2 == this.LastMMS.addr_address2;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
