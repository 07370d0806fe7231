/*
 * Keeps cached phone data in one shared object. Instance creates the single CacheManager lazily
 * under a lock, and the constructor fills Contacts with an empty ContactData. Messages builds its
 * container with an empty SMS list on first read. HasMessages and HasContacts only inspect this
 * state and never create it.
 */
using System.Collections.Generic;
using DesktopAppWPF.Common.Contracts;

namespace DesktopAppWPF.Common
{
    public class CacheManager
    {
        private static object mObjectMutex = new object();
        private static CacheManager mCacheManager = null;

        private MessageContract mMessages;

        private CacheManager()
        {
            init();
        }

        private void init()
        {
            Contacts = new ContactData();
        }

        public static CacheManager Instance
        {
            get
            {
                if (mCacheManager == null)
                {
                    // The second null check inside the lock stops two threads that both passed the
                    // first check from each building an instance; the first check skips the lock
                    // once one exists.
                    lock (mObjectMutex)
                    {
                        if (mCacheManager == null)
                        {
                            mCacheManager = new CacheManager();
                        }
                    }
                }
                return mCacheManager;
            }
        }

        public ContactData Contacts { get; private set; }

        public MessageContract Messages
        {
            get
            {
                if (mMessages == null)
                {
                    mMessages = new MessageContract();
                    mMessages.SmsList = new List<SMSEntry>();
                }
                return mMessages;
            }
        }

        public bool HasMessages
        {
            get
            {
                // Reads the field, not the Messages property, so this stays false until Messages
                // is first read, and is true afterwards because that read sets the list.
                return mMessages != null && mMessages.SmsList != null;
            }
        }

        public bool HasContacts
        {
            get
            {
                if (Contacts == null)
                {
                    return false;
                }
                // A null list counts as zero, so a missing local list with 2 SIM contacts gives 0
                // + 2 > 0, which is true.
                int localCount = Contacts.localContacts == null ? 0 : Contacts.localContacts.Count;
                int simCount = Contacts.simContacts == null ? 0 : Contacts.simContacts.Count;
                return localCount + simCount > 0;
            }
        }

        public void Clear()
        {
            Contacts.Clear();
        }
    }
}
