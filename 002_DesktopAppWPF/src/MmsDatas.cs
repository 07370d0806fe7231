/*
 * Exposes one ObservableCollection of MMSEntry through a getter-only property, so the instance is
 * never replaced.
 */
using DesktopAppWPF.Common.Contracts;
using System.Collections.ObjectModel;

namespace DesktopAppWPF
{
    public class MmsDatas
    {
        private ObservableCollection<MMSEntry> _MmsData = new ObservableCollection<MMSEntry>();
        public ObservableCollection<MMSEntry> MmsData
        {
            get { return _MmsData; }
        }
    }
}
