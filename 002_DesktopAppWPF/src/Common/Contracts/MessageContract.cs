namespace DesktopAppWPF.Common.Contracts
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// The SMS payload of Message commands and of the export file, and the message cache. Besides
    /// the list it keeps the conversations, grouped by the real address of each message (the number
    /// without its country code), the counts and the unread and failed conversation sets. A
    /// deserialized instance skips the constructor, so these are built on first read.
    /// </summary>
    [DataContract]
    public class MessageContract : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private List<SMSEntry> mSmsList;
        private ObservableCollection<SMSGroup> mSMSGroups;
        private HashSet<string> mUnreadThreads;
        private HashSet<string> mFailedThreads;
        private int mUnreadCount;
        private int mFailedCount;

        /// <summary>
        /// Setting the list, even to the same object after changing it, rebuilds the conversations.
        /// </summary>
        [DataMember(Name = "sms")]
        public List<SMSEntry> SmsList
        {
            get { return this.mSmsList; }
            set
            {
                this.mSmsList = value;
                this.Rebuild();
            }
        }

        public IEnumerable<SMSGroup> SMSGroups
        {
            get
            {
                this.EnsureBuilt();
                return this.mSMSGroups;
            }
        }

        public int AllSMSCount
        {
            get { return this.mSmsList == null ? 0 : this.mSmsList.Count; }
        }

        /// <summary>
        /// Received messages that are not read ("rd" is "0").
        /// </summary>
        public int UnreadedSMSCount
        {
            get
            {
                this.EnsureBuilt();
                return this.mUnreadCount;
            }
        }

        public int FailedSMSCount
        {
            get
            {
                this.EnsureBuilt();
                return this.mFailedCount;
            }
        }

        /// <summary>
        /// Real addresses of the conversations holding an unread message.
        /// </summary>
        public ICollection<string> UnreadedSMSThreads
        {
            get
            {
                this.EnsureBuilt();
                return this.mUnreadThreads;
            }
        }

        /// <summary>
        /// Real addresses of the conversations holding a failed message.
        /// </summary>
        public ICollection<string> FailedSMSThreads
        {
            get
            {
                this.EnsureBuilt();
                return this.mFailedThreads;
            }
        }

        /// <summary>
        /// Adds a message, or replaces the one with the same guid (a send status or a resend), or
        /// else the same id (the same received message reported again).
        /// </summary>
        public void AddMsg(SMSEntry e, string memo)
        {
            this.EnsureBuilt();
            if (this.mSmsList == null)
            {
                this.mSmsList = new List<SMSEntry>();
            }
            e.realaddress = GetRealAddress(e.address);
            int index = this.mSmsList.FindIndex(m => !string.IsNullOrEmpty(e.guid) ? m.guid == e.guid : (e.id != 0 && m.id == e.id));
            if (index >= 0)
            {
                string oldAddress = this.mSmsList[index].realaddress;
                this.mSmsList[index] = e;
                if (oldAddress != e.realaddress)
                {
                    this.RefreshGroup(oldAddress);
                }
            }
            else
            {
                this.mSmsList.Add(e);
            }
            this.RefreshGroup(e.realaddress);
            this.Recount();
        }

        /// <summary>
        /// Removes the message itself, or the one with its id (device replies carry only id and
        /// thread id). A message that is no longer there is skipped.
        /// </summary>
        public void DeleteMsg(SMSEntry e)
        {
            this.EnsureBuilt();
            if (this.mSmsList == null)
            {
                return;
            }
            int index = this.mSmsList.FindIndex(m => m == e || (e.id != 0 && m.id == e.id));
            if (index < 0)
            {
                return;
            }
            string address = this.mSmsList[index].realaddress;
            this.mSmsList.RemoveAt(index);
            this.RefreshGroup(address);
            this.Recount();
        }

        /// <summary>
        /// Takes the state the device reported (box, id, thread id, read flag, date) onto the
        /// message with the same guid.
        /// </summary>
        public void UpdateMsg(SMSEntry e)
        {
            this.EnsureBuilt();
            SMSEntry sms = this.mSmsList == null ? null : this.mSmsList.FirstOrDefault(m => m.guid == e.guid);
            if (sms == null)
            {
                return;
            }
            sms.type = e.type;
            sms.id = e.id;
            sms.threadid = e.threadid;
            sms.read = e.read;
            if (e.date != null)
            {
                sms.date = e.date;
            }
            this.RefreshGroup(sms.realaddress);
            this.Recount();
        }

        /// <summary>
        /// Looks up the contact name of the conversation of e again, after a contact was added.
        /// </summary>
        public void UpdateSmsGroup(SMSEntry e)
        {
            SMSGroup group = this.SMSGroups.FirstOrDefault(g => g.LastSMS.realaddress == e.realaddress);
            if (group != null)
            {
                group.UpdateNumName(e.address);
            }
        }

        /// <summary>
        /// Appends the messages of other, as the pages of a Message/Get reply arrive.
        /// </summary>
        public void Copy(MessageContract other)
        {
            if (this.mSmsList == null)
            {
                this.mSmsList = new List<SMSEntry>();
            }
            if (other != null && other.SmsList != null)
            {
                this.mSmsList.AddRange(other.SmsList);
            }
            this.Rebuild();
        }

        private static string GetRealAddress(string address)
        {
            return address == null ? "" : Utils.GetRealPhoneNum(address.Replace(" ", "").Replace("-", ""));
        }

        private static bool IsUnread(SMSEntry e)
        {
            return e.type == MsgBox.Inbox && e.read == "0";
        }

        private void EnsureBuilt()
        {
            if (this.mSMSGroups == null)
            {
                this.Rebuild();
            }
        }

        private void Rebuild()
        {
            if (this.mSMSGroups == null)
            {
                this.mSMSGroups = new ObservableCollection<SMSGroup>();
            }
            this.mSMSGroups.Clear();
            if (this.mSmsList != null)
            {
                foreach (SMSEntry e in this.mSmsList)
                {
                    e.realaddress = GetRealAddress(e.address);
                }
                foreach (var thread in this.mSmsList.GroupBy(m => m.realaddress))
                {
                    SMSGroup group = new SMSGroup();
                    group.LastSMS = thread.OrderBy(m => m.longtime).Last();
                    group.SMSCount = thread.Count();
                    this.mSMSGroups.Add(group);
                }
            }
            this.Recount();
        }

        /// <summary>
        /// Brings the conversation of address up to date in place: its count and last message,
        /// created when new and dropped when it has no message left.
        /// </summary>
        private void RefreshGroup(string address)
        {
            List<SMSEntry> thread = this.mSmsList.Where(m => m.realaddress == address).ToList();
            SMSGroup group = this.mSMSGroups.FirstOrDefault(g => g.LastSMS.realaddress == address);
            if (thread.Count == 0)
            {
                if (group != null)
                {
                    group.SMSCount = 0;
                    this.mSMSGroups.Remove(group);
                }
                return;
            }
            if (group == null)
            {
                group = new SMSGroup();
                this.mSMSGroups.Add(group);
            }
            group.LastSMS = thread.OrderBy(m => m.longtime).Last();
            group.SMSCount = thread.Count;
        }

        private void Recount()
        {
            List<SMSEntry> list = this.mSmsList ?? new List<SMSEntry>();
            this.mUnreadThreads = new HashSet<string>(list.Where(IsUnread).Select(m => m.realaddress));
            this.mFailedThreads = new HashSet<string>(list.Where(m => m.type == MsgBox.Failed).Select(m => m.realaddress));
            this.mUnreadCount = list.Count(IsUnread);
            this.mFailedCount = list.Count(m => m.type == MsgBox.Failed);
            this.NotifyPropertyChanged("AllSMSCount");
            this.NotifyPropertyChanged("UnreadedSMSCount");
            this.NotifyPropertyChanged("FailedSMSCount");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
