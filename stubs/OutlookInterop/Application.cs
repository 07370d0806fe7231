// Stand-in for Microsoft Outlook's COM interop (Outlook is a host program not available here): the application, its MAPI session, the default folders and the in-memory item store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();

        /// <summary>
        /// "MAPI" is the only namespace there is, so every call gives the session.
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return Session;
        }

        /// <summary>
        /// A new, unsaved item; Save puts it into its default folder.
        /// </summary>
        public object CreateItem(OlItemType itemType)
        {
            if (itemType == OlItemType.olAppointmentItem)
            {
                return new AppointmentItem();
            }
            return new ContactItem();
        }
    }

    public class NameSpace
    {
        public Folder GetDefaultFolder(OlDefaultFolders folderType)
        {
            return new Folder(folderType == OlDefaultFolders.olFolderCalendar ? typeof(AppointmentItem) : typeof(ContactItem));
        }

        /// <summary>
        /// A fresh copy of the saved item; an unknown id throws.
        /// </summary>
        public object GetItemFromID(string entryIDItem)
        {
            object item = Store.Load(entryIDItem);
            if (item == null)
            {
                throw new COMException("No item has the EntryID " + entryIDItem);
            }
            return item;
        }

        /// <summary>
        /// Reads a vCard file into a new, unsaved contact.
        /// </summary>
        public object OpenSharedItem(string path)
        {
            return ContactItem.FromVCard(File.ReadAllText(path, Encoding.Default));
        }

        public Recipient CreateRecipient(string recipientName)
        {
            return new Recipient(recipientName);
        }
    }

    public class Folder
    {
        private readonly Type itemType;

        internal Folder(Type itemType)
        {
            this.itemType = itemType;
        }

        /// <summary>
        /// Copies of the items saved in this folder, in the order they were first saved.
        /// </summary>
        public Items Items
        {
            get { return new Items(Store.LoadAll(itemType)); }
        }
    }

    public class Items : IEnumerable
    {
        private readonly List<object> items;

        internal Items(List<object> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }

    internal interface IStoredItem
    {
        string EntryID { get; }

        IStoredItem Copy();
    }

    /// <summary>
    /// The saved items of this process, shared by every Application. It holds copies, so changes
    /// to an item count only once it is saved, and every read hands out a new copy.
    /// </summary>
    internal static class Store
    {
        private static readonly List<IStoredItem> items = new List<IStoredItem>();

        internal static string NewEntryID()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        internal static void Put(IStoredItem item)
        {
            lock (items)
            {
                int i = items.FindIndex(x => x.EntryID == item.EntryID);
                if (i < 0)
                {
                    items.Add(item.Copy());
                }
                else
                {
                    items[i] = item.Copy();
                }
            }
        }

        internal static void Remove(string entryID)
        {
            lock (items)
            {
                items.RemoveAll(x => x.EntryID == entryID);
            }
        }

        internal static object Load(string entryID)
        {
            lock (items)
            {
                IStoredItem item = items.Find(x => x.EntryID == entryID);
                return item == null ? null : item.Copy();
            }
        }

        internal static List<object> LoadAll(Type itemType)
        {
            lock (items)
            {
                return items.Where(x => x.GetType() == itemType).Select(x => (object)x.Copy()).ToList();
            }
        }
    }
}
