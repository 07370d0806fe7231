using System.Collections.Generic;
using System.Runtime.Serialization;

namespace DesktopAppWPF.Common.Contracts
{
    /*
     * Outlook contact contract
     * 与 Outlook 联系人字段一一对应的联系人，用于 Outlook 导入导出和联系人同步。
     * 地址字段：无前缀为工作地址，H 为家庭地址，O 为其他地址。
     */
    #region outlook contact
    /// <summary>
    /// ENTRYID is the Outlook id, RawContactID the phone's raw contact id (a number). PhoneList
    /// and PhoneTypeList run in step. IMAGE is not in the JSON: the photo follows the message as
    /// a length and raw bytes when pUri is set.
    /// </summary>
    [DataContract]
    public class UserOutlookContact
    {
        [DataMember]
        public string ENTRYID { get; set; }

        [DataMember]
        public string RawContactID { get; set; }

        [DataMember]
        public string pUri { get; set; }

        [DataMember]
        public string FirstName { get; set; }

        [DataMember]
        public string MiddleName { get; set; }

        [DataMember]
        public string LastName { get; set; }

        [DataMember]
        public string JobTitle { get; set; }

        [DataMember]
        public string CompanyName { get; set; }

        [DataMember]
        public string WebPage { get; set; }

        [DataMember]
        public string IMAddress { get; set; }

        [DataMember]
        public string Body { get; set; }

        [DataMember]
        public string FORMATTED_ADDRESS { get; set; }

        [DataMember]
        public string STREET { get; set; }

        [DataMember]
        public string POBOX { get; set; }

        [DataMember]
        public string CITY { get; set; }

        [DataMember]
        public string REGION { get; set; }

        [DataMember]
        public string POSTCODE { get; set; }

        [DataMember]
        public string COUNTRY { get; set; }

        [DataMember]
        public string HFORMATTED_ADDRESS { get; set; }

        [DataMember]
        public string HSTREET { get; set; }

        [DataMember]
        public string HPOBOX { get; set; }

        [DataMember]
        public string HCITY { get; set; }

        [DataMember]
        public string HREGION { get; set; }

        [DataMember]
        public string HPOSTCODE { get; set; }

        [DataMember]
        public string HCOUNTRY { get; set; }

        [DataMember]
        public string OFORMATTED_ADDRESS { get; set; }

        [DataMember]
        public string OSTREET { get; set; }

        [DataMember]
        public string OPOBOX { get; set; }

        [DataMember]
        public string OCITY { get; set; }

        [DataMember]
        public string OREGION { get; set; }

        [DataMember]
        public string OPOSTCODE { get; set; }

        [DataMember]
        public string OCOUNTRY { get; set; }

        [DataMember]
        public List<string> EmailAddr { get; set; }

        [DataMember]
        public List<string> PhoneList { get; set; }

        [DataMember]
        public List<OutlookPhoneType> PhoneTypeList { get; set; }

        public byte[] IMAGE { get; set; }

        public UserOutlookContact()
        {
            EmailAddr = new List<string>();
            PhoneList = new List<string>();
            PhoneTypeList = new List<OutlookPhoneType>();
        }
    }

    [DataContract]
    public class UserOutlookContactList
    {
        [DataMember]
        public List<UserOutlookContact> contactList { get; set; }

        public UserOutlookContactList()
        {
            contactList = new List<UserOutlookContact>();
        }
    }

    /// <summary>
    /// The contacts to add on the phone, with the account they go to.
    /// </summary>
    [DataContract]
    public class UserOutlookAccountContactList
    {
        [DataMember]
        public ContactAccount account { get; set; }

        [DataMember]
        public UserOutlookContactList addlist { get; set; }

        public UserOutlookAccountContactList()
        {
            account = new ContactAccount();
            addlist = new UserOutlookContactList();
        }
    }

    /// <summary>
    /// Body of the "synccon" message: the contacts to add, edit and delete on the phone.
    /// </summary>
    [DataContract]
    public class SyncUserOutlookContactList
    {
        [DataMember]
        public UserOutlookAccountContactList addlist { get; set; }

        [DataMember]
        public UserOutlookContactList editlist { get; set; }

        [DataMember]
        public RawidList deletelist { get; set; }

        public SyncUserOutlookContactList()
        {
            addlist = new UserOutlookAccountContactList();
            editlist = new UserOutlookContactList();
            deletelist = new RawidList();
        }
    }

    /// <summary>
    /// A contact changed on both sides. conoperation: 1 edited on both, 2 deleted in Outlook and
    /// edited on the phone, 3 deleted on the phone and edited in Outlook. synctype true keeps the
    /// PC side.
    /// </summary>
    public class ConflictCon
    {
        public UserOutlookContact con;
        public UserOutlookContact dcon;
        public int conoperation;
        public bool synctype;

        public ConflictCon(UserOutlookContact con, int conoperation, UserOutlookContact dcon)
        {
            this.con = con;
            this.conoperation = conoperation;
            this.dcon = dcon;
        }

        public ConflictCon(UserOutlookContact con, int conoperation)
            : this(con, conoperation, null)
        {
        }
    }

    /// <summary>
    /// Android's phone number types (ContactsContract Phone.TYPE_*); OTHER_TAX is TYPE_OTHER_FAX.
    /// </summary>
    public enum OutlookPhoneType
    {
        HOME = 1,
        MOBILE = 2,
        WORK = 3,
        FAX_WORK = 4,
        FAX_HOME = 5,
        PAGER = 6,
        OTHER = 7,
        CALLBACK = 8,
        CAR = 9,
        COMPANY_MAIN = 10,
        ISDN = 11,
        OTHER_TAX = 13,
        RADIO = 14,
        TELEX = 15,
        TTY_TDD = 16,
        ASSISTANT = 19
    }
    #endregion
}
