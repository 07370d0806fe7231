// Stand-in for Microsoft Outlook's COM interop (Outlook is a host program not available here): contacts, saved in memory and written to and read from vCard 3.0 files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public class ContactItem : IStoredItem
    {
        /// <summary>
        /// Number properties and their vCard TEL types, in the order they are written. A number
        /// read back goes to the first empty property of its type, so the second HOME and WORK
        /// numbers land in Home2 and Business2; a type not in the list goes to the other number.
        /// </summary>
        private static readonly string[][] Phones =
        {
            new[] { "HomeTelephoneNumber", "HOME,VOICE" },
            new[] { "Home2TelephoneNumber", "HOME,VOICE" },
            new[] { "MobileTelephoneNumber", "CELL,VOICE" },
            new[] { "BusinessTelephoneNumber", "WORK,VOICE" },
            new[] { "Business2TelephoneNumber", "WORK,VOICE" },
            new[] { "BusinessFaxNumber", "WORK,FAX" },
            new[] { "HomeFaxNumber", "HOME,FAX" },
            new[] { "PagerNumber", "PAGER" },
            new[] { "OtherTelephoneNumber", "OTHER" },
            new[] { "CallbackTelephoneNumber", "CALLBACK" },
            new[] { "CarTelephoneNumber", "CAR" },
            new[] { "CompanyMainTelephoneNumber", "COMPANY-MAIN" },
            new[] { "ISDNNumber", "ISDN" },
            new[] { "OtherFaxNumber", "OTHER,FAX" },
            new[] { "RadioTelephoneNumber", "RADIO" },
            new[] { "TelexNumber", "TLX" },
            new[] { "TTYTDDTelephoneNumber", "TTY-TDD" },
            new[] { "AssistantTelephoneNumber", "ASSISTANT" }
        };

        /// <summary>
        /// Address property prefixes and their vCard ADR types; the other address has none.
        /// </summary>
        private static readonly string[][] Addresses =
        {
            new[] { "Business", "WORK" },
            new[] { "Home", "HOME" },
            new[] { "Other", "" }
        };

        private Dictionary<string, string> fields = new Dictionary<string, string>();
        private byte[] picture;

        /// <summary>
        /// Given at the first Save.
        /// </summary>
        public string EntryID { get; private set; }
        /// <summary>
        /// Every property here is a plain entry in the fields dictionary, so each one stands alone;
        /// unlike Outlook, which keeps the full address in step with its street, city and other
        /// parts, setting a part here never changes the full address, nor the other way round.
        /// </summary>
        public string FirstName { get { return Get(); } set { Set(value); } }
        public string MiddleName { get { return Get(); } set { Set(value); } }
        public string LastName { get { return Get(); } set { Set(value); } }
        public string JobTitle { get { return Get(); } set { Set(value); } }
        public string CompanyName { get { return Get(); } set { Set(value); } }
        public string Email1Address { get { return Get(); } set { Set(value); } }
        public string Email1AddressType { get { return Get(); } set { Set(value); } }
        public string Email1DisplayName { get { return Get(); } set { Set(value); } }
        public string Email2Address { get { return Get(); } set { Set(value); } }
        public string Email2AddressType { get { return Get(); } set { Set(value); } }
        public string Email2DisplayName { get { return Get(); } set { Set(value); } }
        public string Email3Address { get { return Get(); } set { Set(value); } }
        public string Email3AddressType { get { return Get(); } set { Set(value); } }
        public string Email3DisplayName { get { return Get(); } set { Set(value); } }
        public string WebPage { get { return Get(); } set { Set(value); } }
        public string IMAddress { get { return Get(); } set { Set(value); } }
        public string Body { get { return Get(); } set { Set(value); } }
        public string HomeTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Home2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string MobileTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string BusinessTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string Business2TelephoneNumber { get { return Get(); } set { Set(value); } }
        public string BusinessFaxNumber { get { return Get(); } set { Set(value); } }
        public string HomeFaxNumber { get { return Get(); } set { Set(value); } }
        public string PagerNumber { get { return Get(); } set { Set(value); } }
        public string OtherTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CallbackTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CarTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string CompanyMainTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string ISDNNumber { get { return Get(); } set { Set(value); } }
        public string OtherFaxNumber { get { return Get(); } set { Set(value); } }
        public string RadioTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string TelexNumber { get { return Get(); } set { Set(value); } }
        public string TTYTDDTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string AssistantTelephoneNumber { get { return Get(); } set { Set(value); } }
        public string BusinessAddress { get { return Get(); } set { Set(value); } }
        public string BusinessAddressStreet { get { return Get(); } set { Set(value); } }
        public string BusinessAddressPostOfficeBox { get { return Get(); } set { Set(value); } }
        public string BusinessAddressCity { get { return Get(); } set { Set(value); } }
        public string BusinessAddressState { get { return Get(); } set { Set(value); } }
        public string BusinessAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string BusinessAddressCountry { get { return Get(); } set { Set(value); } }
        public string HomeAddress { get { return Get(); } set { Set(value); } }
        public string HomeAddressStreet { get { return Get(); } set { Set(value); } }
        public string HomeAddressPostOfficeBox { get { return Get(); } set { Set(value); } }
        public string HomeAddressCity { get { return Get(); } set { Set(value); } }
        public string HomeAddressState { get { return Get(); } set { Set(value); } }
        public string HomeAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string HomeAddressCountry { get { return Get(); } set { Set(value); } }
        public string OtherAddress { get { return Get(); } set { Set(value); } }
        public string OtherAddressStreet { get { return Get(); } set { Set(value); } }
        public string OtherAddressPostOfficeBox { get { return Get(); } set { Set(value); } }
        public string OtherAddressCity { get { return Get(); } set { Set(value); } }
        public string OtherAddressState { get { return Get(); } set { Set(value); } }
        public string OtherAddressPostalCode { get { return Get(); } set { Set(value); } }
        public string OtherAddressCountry { get { return Get(); } set { Set(value); } }

        /// <summary>
        /// First, middle and last name, joined by spaces.
        /// </summary>
        public string FullName
        {
            // Only first, middle and last name go into the result and the property has no setter;
            // Outlook's FullName can be set, and it also takes in the title and suffix.
            get { return string.Join(" ", new[] { FirstName, MiddleName, LastName }.Where(s => !string.IsNullOrEmpty(s))); }
        }

        /// <summary>
        /// Copies the image file into the contact.
        /// </summary>
        public void AddPicture(string path)
        {
            picture = File.ReadAllBytes(path);
        }

        public void Save()
        {
            if (EntryID == null)
            {
                EntryID = Store.NewEntryID();
            }
            Store.Put(this);
        }

        public void Delete()
        {
            Store.Remove(EntryID);
        }

        /// <summary>
        /// Writes the contact as a vCard (olVCard is the only format asked for) in the system's
        /// ANSI code page. Outlook runs on Windows, so '\' in the path is a folder separator.
        /// </summary>
        public void SaveAs(string path, OlSaveAsType type)
        {
            // The type argument is ignored and a vCard is always written, whereas Outlook writes
            // the format that type names, such as a text or message file.
            StringBuilder vc = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            vc.Append("N:" + Escape(LastName) + ";" + Escape(FirstName) + ";" + Escape(MiddleName) + ";;\r\n");
            vc.Append("FN:" + Escape(FullName) + "\r\n");
            Line(vc, "ORG", Escape(CompanyName));
            Line(vc, "TITLE", Escape(JobTitle));
            foreach (string[] phone in Phones)
            {
                Line(vc, "TEL;TYPE=" + phone[1], Escape(Get(phone[0])));
            }
            for (int i = 1; i <= 3; i++)
            {
                Line(vc, "EMAIL;TYPE=INTERNET", Escape(Get("Email" + i + "Address")));
            }
            foreach (string[] address in Addresses)
            {
                string types = address[1].Length == 0 ? "" : ";TYPE=" + address[1];
                string prefix = address[0] + "Address";
                Line(vc, "ADR" + types, string.Join(";", new[] { "PostOfficeBox", "", "Street", "City", "State", "PostalCode", "Country" }
                    .Select(part => part.Length == 0 ? "" : Escape(Get(prefix + part)))));
                Line(vc, "LABEL" + types, Escape(Get(prefix)));
            }
            Line(vc, "URL", Escape(WebPage));
            Line(vc, "IMPP", Escape(IMAddress));
            Line(vc, "NOTE", Escape(Body));
            if (picture != null)
            {
                Line(vc, "PHOTO;ENCODING=b", Convert.ToBase64String(picture));
            }
            vc.Append("END:VCARD\r\n");
            File.WriteAllText(path.Replace('\\', Path.DirectorySeparatorChar), vc.ToString(), Encoding.Default);
        }

        /// <summary>
        /// Reads the first vCard of the text (3.0, or 2.1 without quoted-printable values) into a
        /// new, unsaved contact.
        /// </summary>
        internal static ContactItem FromVCard(string text)
        {
            ContactItem contact = new ContactItem();
            int emails = 0;
            foreach (string line in Regex.Replace(text, "\r?\n[ \t]", "").Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }
                string[] head = line.Substring(0, colon).Split(';');
                string name = head[0].ToUpperInvariant();
                string types = Types(string.Join(";", head.Skip(1)));
                List<string> value = Components(line.Substring(colon + 1).TrimEnd('\r'));
                string joined = string.Join(";", value);
                switch (name)
                {
                    case "N":
                        contact.Put("LastName", value[0]);
                        contact.Put("FirstName", value.ElementAtOrDefault(1));
                        contact.Put("MiddleName", value.ElementAtOrDefault(2));
                        break;
                    case "ORG":
                        contact.Put("CompanyName", value[0]);
                        break;
                    case "TITLE":
                        contact.Put("JobTitle", joined);
                        break;
                    case "TEL":
                        string[] phone = Phones.FirstOrDefault(p => Types(p[1]) == types && contact.Get(p[0]) == null)
                            ?? new[] { "OtherTelephoneNumber" };
                        contact.Put(phone[0], joined);
                        break;
                    case "EMAIL":
                        if (emails < 3)
                        {
                            emails++;
                            contact.Put("Email" + emails + "Address", joined);
                            contact.Put("Email" + emails + "AddressType", "SMTP");
                            contact.Put("Email" + emails + "DisplayName", joined);
                        }
                        break;
                    case "ADR":
                    case "LABEL":
                        string prefix = (types.Contains("WORK") ? "Business" : types.Contains("HOME") ? "Home" : "Other") + "Address";
                        if (name == "LABEL")
                        {
                            contact.Put(prefix, joined);
                            break;
                        }
                        contact.Put(prefix + "PostOfficeBox", value[0]);
                        contact.Put(prefix + "Street", value.ElementAtOrDefault(2));
                        contact.Put(prefix + "City", value.ElementAtOrDefault(3));
                        contact.Put(prefix + "State", value.ElementAtOrDefault(4));
                        contact.Put(prefix + "PostalCode", value.ElementAtOrDefault(5));
                        contact.Put(prefix + "Country", value.ElementAtOrDefault(6));
                        break;
                    case "URL":
                        contact.Put("WebPage", joined);
                        break;
                    case "IMPP":
                        contact.Put("IMAddress", joined);
                        break;
                    case "NOTE":
                        contact.Put("Body", joined);
                        break;
                    case "PHOTO":
                        contact.picture = Convert.FromBase64String(joined);
                        break;
                    case "END":
                        return contact;
                }
            }
            return contact;
        }

        IStoredItem IStoredItem.Copy()
        {
            ContactItem copy = (ContactItem)MemberwiseClone();
            copy.fields = new Dictionary<string, string>(fields);
            return copy;
        }

        /// <summary>
        /// A property that was never set gives null here, where Outlook returns an empty string for
        /// an unset text property.
        /// </summary>
        private string Get([CallerMemberName] string name = null)
        {
            string value;
            fields.TryGetValue(name, out value);
            return value;
        }

        private void Set(string value, [CallerMemberName] string name = null)
        {
            fields[name] = value;
        }

        private void Put(string name, string value)
        {
            Set(string.IsNullOrEmpty(value) ? null : value, name);
        }

        private static void Line(StringBuilder vc, string name, string value)
        {
            if (value.Trim(';').Length > 0)
            {
                vc.Append(name + ":" + value + "\r\n");
            }
        }

        /// <summary>
        /// The type parameters, upper case and sorted, without PREF: "TYPE=work,voice;PREF" and
        /// "VOICE;WORK" both give "VOICE,WORK".
        /// </summary>
        private static string Types(string parameters)
        {
            return string.Join(",", parameters.ToUpperInvariant().Replace("TYPE=", "").Split(';', ',')
                .Where(t => t.Length > 0 && t != "PREF").OrderBy(t => t, StringComparer.Ordinal));
        }

        private static string Escape(string value)
        {
            if (value == null)
            {
                return "";
            }
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        /// <summary>
        /// Splits a value at the ';' that are not escaped and undoes the escapes in each part.
        /// </summary>
        private static List<string> Components(string value)
        {
            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    part.Append(value[i] == 'n' || value[i] == 'N' ? "\r\n" : value[i].ToString());
                }
                else if (value[i] == ';')
                {
                    parts.Add(part.ToString());
                    part.Clear();
                }
                else
                {
                    part.Append(value[i]);
                }
            }
            parts.Add(part.ToString());
            return parts;
        }
    }
}
