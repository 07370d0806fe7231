/*
 * Exposes one ObservableCollection of SMSEntry via a getter-only property; callers change its
 * items, not the instance.
 */
using DesktopAppWPF.Common.Contracts;
using System.Collections.ObjectModel;

namespace DesktopAppWPF
{
    public class SmsDatas
    {
        private ObservableCollection<SMSEntry> _SmsData = new ObservableCollection<SMSEntry>();
        public ObservableCollection<SMSEntry> SmsData
        {
            get { return _SmsData; }
        }
    }
}
