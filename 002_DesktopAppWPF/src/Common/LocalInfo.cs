namespace DesktopAppWPF.Common
{
    /// <summary>
    /// What the PC and the phone agent agree on to find each other over Wi-Fi by UDP.
    /// </summary>
    static class LocalInfo
    {
        /// <summary>
        /// The UDP port the PC listens on; the search broadcast goes to the same port.
        /// </summary>
        public const int mLocalUpdPort = 18800;

        /// <summary>
        /// Broadcast as raw UTF-8 with no length prefix; an agent answers it with its device info.
        /// </summary>
        public const string mBroadcastStr = "EVENT_SEARCH_DEVICE";

        /// <summary>
        /// Sent only to the PC's own port on loopback, to wake the blocking Receive.
        /// </summary>
        public const string mCloseStr = "EVENT_CLOSE_RECEIVE";
    }
}
