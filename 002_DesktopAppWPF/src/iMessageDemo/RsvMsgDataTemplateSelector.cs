/*
 * Chooses the template for an SMS entry. An entry with IsMyMsg set gets RsvRightMsgTemplate from
 * the application resources, and any other item, including null or a non-SMSEntry, falls through
 * to RsvLeftMsgTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using DesktopAppWPF.Common.Contracts;

namespace iMessageDemo
{
    public class RsvMsgDataTemplateSelector : DataTemplateSelector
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
            SMSEntry entry = item as SMSEntry;
            if (null != entry && entry.IsMyMsg)
            {
                return Application.Current.Resources["RsvRightMsgTemplate"] as DataTemplate;
            }

            return Application.Current.Resources["RsvLeftMsgTemplate"] as DataTemplate;
        }
    }
}
