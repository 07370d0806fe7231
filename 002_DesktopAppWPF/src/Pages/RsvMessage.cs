using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Pages
{
    /// <summary>
    /// A received message as the incoming-message popup shows it; it is the popup's DataContext.
    /// </summary>
    public class RsvMessage
    {
        public RsvMessage(SMSEntry se)
        {
            this.MsgAddress = se.address;
            this.MsgContent = se.body;
            this.MsgTime = se.date;
        }

        /// <summary>
        /// The sender, to whom a reply goes.
        /// </summary>
        public string MsgAddress { get; private set; }
        public string MsgContent { get; private set; }
        public string MsgTime { get; private set; }
    }
}
