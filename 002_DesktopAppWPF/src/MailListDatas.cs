/*
 * MailListDatas and ContactDatas each expose one getter-only ObservableCollection for binding;
 * MailList is a plain row with a checked flag.
 */
using System.Collections.ObjectModel;

namespace DesktopAppWPF
{
    public class MailListDatas
    {
        private ObservableCollection<MailList> _MList = new ObservableCollection<MailList>();
        public ObservableCollection<MailList> MList
        {
            get { return this._MList; }
        }
    }

    public class MailList
    {
        /// <summary>
        /// MailList raises no change notifications, so edits to these properties after binding are
        /// not pushed to views.
        /// </summary>
        public string Mail { get; set; }
        public string Phone { get; set; }
        public bool IsChecked { get; set; }
    }

    public class ContactDatas
    {
        private ObservableCollection<Contact> _ContactData = new ObservableCollection<Contact>();
        public ObservableCollection<Contact> ContactData
        {
            get { return _ContactData; }
        }
    }

}
