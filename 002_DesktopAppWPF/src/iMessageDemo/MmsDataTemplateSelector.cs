/*
 * Chooses the bubble template for an MMS message in a conversation list. Entries with IsMyMsg set
 * get the mmsRightMsgTemplate application resource. Every other item, including anything that is
 * not an MMSEntry, gets mmsLeftMsgTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using DesktopAppWPF.Common.Contracts;

namespace iMessageDemo
{
    public class MmsDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate LeftTemplate
        {
            get;
            set;
        }

        public DataTemplate RightTemplate
        {
            get;
            set;
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            MMSEntry entry = item as MMSEntry;
            if (null != entry)
            {
                if (entry.IsMyMsg)
                    return Application.Current.Resources["mmsRightMsgTemplate"] as DataTemplate;
                else
                    return Application.Current.Resources["mmsLeftMsgTemplate"] as DataTemplate;
            }
            else
                return Application.Current.Resources["mmsLeftMsgTemplate"] as DataTemplate;
        }
    }
}
