/*
 * Serializable shapes for contact, SMS and call-log data. ExpInfo pairs a list of raw contact ids
 * with a file name and an integer type. ContactData bundles accounts, groups, local contacts and
 * SIM contacts, can merge another batch into itself, and can be reset for reuse. Each local
 * contact nests name, phone, email, postal, IM, organization, note, avatar, group and account
 * records. Members without DataMember, such as the bitmap images, exist only at run time and are
 * skipped by serialization.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Windows.Media.Imaging;

namespace DesktopAppWPF.Common.Contracts
{
    /// <summary>
    /// rawcontactIDs wraps its ids in a RawidList, so the serialized form nests them one level
    /// deeper: a rid list inside a rid object.
    /// </summary>
    [DataContract]
    public class ExpInfo
    {
        [DataMember (Name = "rid")]
        public RawidList rawcontactIDs { get; set; }

        [DataMember(Name = "n")]
        public string filename { get; set; }

        [DataMember(Name = "t")]
        public int expType { get; set; }

    }

    /*
     * Contact contract
     * 联系人数据契约，包括账户信息、组信息、通讯录、Sim卡联系人
     */
    #region contact
    #region Data Contact
    /// <summary>
    /// Contact Info 包括账户信息、通讯录联系人和组信息 
    /// </summary>
    [DataContract]
    public class ContactData
    {
        /// <summary>
        /// 账户
        /// </summary>
        [DataMember(Name = "acc")]
        public List<ContactAccount> accounts { get; set; }

        /// <summary>
        /// group信息
        /// </summary>
        [DataMember(Name = "gp")]
        public List<GroupItem> groups { get; set; }

        /// <summary>
        /// 本地联系人
        /// </summary>
        [DataMember(Name = "loc")]
        public List<UserContactItems> localContacts { get; set; }

        /// <summary>
        /// Sim卡联系人
        /// </summary>
        [DataMember(Name = "sim")]
        public List<SimContact> simContacts { get; set; }

        /// <summary>
        /// Starts with four empty lists. Data contract deserialization does not run this
        /// constructor, so a deserialized ContactData has null for any list missing from the input;
        /// Merge and HasContacts allow for that.
        /// </summary>
        public ContactData()
        {
            init();
        }

        /// <summary>
        /// Assigns new lists rather than clearing the current ones, so lists handed out earlier
        /// keep their items; Clear relies on this too.
        /// </summary>
        private void init()
        {
            accounts = new List<ContactAccount>();
            groups = new List<GroupItem>();
            localContacts = new List<UserContactItems>();
            simContacts = new List<SimContact>();
        }

        /// <summary>
        /// Appends each non-empty list of data to the matching list here and returns this, so
        /// several batches can be gathered into one by chained calls. Items are appended in order
        /// with no duplicate check: merging the same batch twice doubles its contacts. A null or
        /// empty source list leaves the matching target untouched.
        /// </summary>
        public ContactData Merge(ContactData data)
        {
            // A null argument is a no-op, not an error.
            if (data == null)
            {
                return this;
            }
            if (data.accounts != null && data.accounts.Count > 0)
            {
                // The own list may be null when this instance came from deserialization, so it is
                // created on first use; the three blocks below do the same.
                if (null == accounts)
                {
                    accounts = new List<ContactAccount>();
                }
                accounts.AddRange(data.accounts);
            }

            if (data.groups!= null && data.groups.Count > 0)
            {
                if (null == groups)
                {
                    groups = new List<GroupItem>();
                }
                groups.AddRange(data.groups);
            }

            if(data.localContacts != null && data.localContacts.Count > 0)
            {
                if (null == localContacts)
                {
                    localContacts = new List<UserContactItems>();
                }
                localContacts.AddRange(data.localContacts);
            }

            if (data.simContacts != null && data.simContacts.Count > 0)
            {
                if (null == simContacts)
                {
                    simContacts = new List<SimContact>();
                }
                simContacts.AddRange(data.simContacts);
            }

            return this;
        }

        /// <summary>
        /// Resets to four new empty lists and returns this, so the instance can serve again as the
        /// target of later Merge calls.
        /// </summary>
        public ContactData Clear()
        {
            init();
            return this;
        }

        /// <summary>
        /// True when there is at least one local or SIM contact; accounts and groups alone do not
        /// count. Null lists count as zero, so 0 local and 2 SIM contacts give true, and a
        /// deserialized instance missing both lists gives false.
        /// </summary>
        public bool HasContacts
        {
            get
            {
                int localCount = null != this.localContacts ? this.localContacts.Count : 0;
                int simCount = null != this.simContacts ? this.simContacts.Count : 0;
                return (localCount + simCount) > 0 ? true : false;
            }
        }
    }
    #endregion
    #region local Contacts Item

    /// <summary>
    /// One phone-book contact: two long ids plus nested detail records, with single name, note,
    /// avatar and account objects and lists for phones, emails, postal addresses, IMs,
    /// organizations and groups.
    /// </summary>
    [DataContract]
    public class UserContactItems
    {
        [DataMember (Name = "id")]
        public long contact_id { get; set; }

        [DataMember (Name = "rid")]
        public long raw_contact_id { get; set; }

        [DataMember (Name = "name")]
        public NameInfo mNameInfo  { get; set; }
        [DataMember (Name = "ph")]
        public List<PhoneInfo> mPhoneList { get; set; }

        [DataMember (Name = "eml")]
        public List<EmailInfo> mEmailList { get; set; }

        [DataMember (Name = "pos")]
        public List<PostalInfo> mPostalList { get; set; }

        [DataMember (Name = "im")]
        public List<ImInfo> mImList { get; set; }

        [DataMember (Name = "org")]
        public List<OrganizationInfo> mOrganizationList { get; set; }

        [DataMember (Name = "note")]
        public NoteInfo mNoteInfo { get; set; }

        [DataMember (Name = "ava")]
        public AvatorInfo mAvatorInfo { get; set; }

        [DataMember(Name = "gp")]
        public List<GroupInfo> mGroupList { get; set; }

        [DataMember(Name = "acc")]
        public ContactAccount mContactAccount { get; set; }

        /// <summary>
        /// Kept as an int under fav; SimContact uses the same key and type.
        /// </summary>
        [DataMember(Name = "fav")]
        public int favorite { get; set; }
      

        /// <summary>
        /// Fills every nested member with an empty object or list so code can add details without
        /// null checks. As with ContactData, deserialization skips this constructor, so members
        /// absent from the input stay null.
        /// </summary>
        public UserContactItems()
        {
            init();
        }

        private void init()
        {
            mNameInfo = new NameInfo();
            mPhoneList = new List<PhoneInfo>();
            mPhoneList = new List<PhoneInfo>();
            mEmailList = new List<EmailInfo>();
            mPostalList = new List<PostalInfo>();
            mImList = new List<ImInfo>();
            mOrganizationList = new List<OrganizationInfo>();
            mNoteInfo = new NoteInfo();
            mAvatorInfo = new AvatorInfo();
            mGroupList = new List<GroupInfo>();
            mContactAccount = new ContactAccount();
        }
        
    }

    [DataContract]
    public class NameInfo
    {
        /// <summary>
        /// 显示名字
        /// </summary>
        [DataMember (Name = "n")]
        public string DISPLAY_NAME { get; set; }
    }

    [DataContract]
    public class PhoneInfo
    {
        /// <summary>
        /// 电话号码
        /// </summary>
        [DataMember (Name = "n")]
        public string PHONE_NUMBER { get; set; }

        /// <summary>
        /// 电话类型
        /// </summary>
        [DataMember (Name = "t")]
        public string PHONE_TYPE { get; set; }
    }

    [DataContract]
    public class EmailInfo
    {
        /// <summary>
        /// 电子邮箱地址
        /// </summary>
        [DataMember(Name = "a")]
        public string EMAIL_ADDRESS { get; set; }

        /// <summary>
        /// 电子邮箱类型
        /// </summary>
        [DataMember(Name = "t")]
        public string EMAIL_TYPE { get; set; }
    }

    [DataContract]
    public class PostalInfo
    {
        /// <summary>
        /// 地址，已经格式化
        /// </summary>
        [DataMember (Name = "a")]
        public string FORMATTED_ADDRESSED { get; set; }
        /// <summary>
        /// 地址类型
        /// </summary>
        [DataMember(Name = "t")]
        public string POSTAL_TYPE { get; set; }
    }

    [DataContract]
    public class ImInfo
    {
        /// <summary>
        /// 协议
        /// </summary>
        [DataMember(Name = "p")]
        public string PROTOCOL { get; set; }

        [DataMember (Name = "t")]
        public string PROTOCOL_TYPE { get; set; }
    }

    [DataContract]
    public class OrganizationInfo
    {
        /// <summary>
        /// 公司名称
        /// </summary>
        [DataMember(Name = "c")]
        public string COMPANY { get; set; }
        /// <summary>
        /// 公司类型，工作、其他等
        /// </summary>
        [DataMember(Name = "t")]
        public string ORG_TYPE { get; set; }
    }

    [DataContract]
    public class NoteInfo
    {
        /// <summary>
        /// 备注内容
        /// </summary>
        [DataMember(Name = "n")]
        public string NOTE { get; set; }
    }

    /// <summary>
    /// Carries an avatar two ways, as a URI string and as raw image bytes, plus a runtime bitmap.
    /// </summary>
    [DataContract]
    public class AvatorInfo
    {
        /// <summary>
        /// avator 文件的Uri
        /// </summary>
        [DataMember (Name = "u")]
        public string IMAGE_URI { get; set; }
        [DataMember (Name = "i")]
        public byte[] IMAGE { get; set; }

        /// <summary>
        /// Has no DataMember, so serialization skips it; it stays null on deserialized items until
        /// code assigns an image.
        /// </summary>
        public BitmapImage IMG { get; set; }
    }

    /// <summary>
    /// One group record, used both per contact in UserContactItems and per account in GroupItem.
    /// </summary>
    [DataContract]
    public class GroupInfo
    {
        /// <summary>
        /// group ID
        /// </summary>
        [DataMember (Name = "id")]
        public long GROUP_ID { get; set; }
        /// <summary>
        /// group 显示名字
        /// </summary>
        [DataMember (Name = "t")]
        public string TITLE { get; set; }
        /// <summary>
        /// system group 系统组联系人
        /// </summary>
        [DataMember (Name = "si")]
        public string SYSTEM_ID { get; set; }

    }
    /// <summary>
    /// Identifies an account by name, type and data set; each UserContactItems carries one, and
    /// ContactData holds a list of them.
    /// </summary>
    [DataContract]
    public class ContactAccount
    {
        /// <summary>
        /// 账户名字
        /// </summary>
        [DataMember(Name = "n")]
        public string ACCOUNT_NAME { get; set; }
        /// <summary>
        /// 账户类型
        /// </summary>
        [DataMember(Name = "t")]
        public string ACCOUNT_TYPE { get; set; }
        /// <summary>
        /// 账户的dataset
        /// </summary>
        [DataMember(Name = "s")]
        public string ACCOUNT_DATA_SET { get; set; }
    }

    /// <summary>
    /// Ties a list of groups to the account they belong to.
    /// </summary>
    [DataContract]
    public class GroupItem
    {
        /// <summary>
        /// 账户
        /// </summary>
        [DataMember(Name = "acc")]
        public ContactAccount mContactAccount { get; set; }

        /// <summary>
        /// 组信息
        /// </summary>
        [DataMember(Name = "gp")]
        public List<GroupInfo> mGroupList { get; set; }
    }

    /// <summary>
    /// Sim卡联系人: one name and one number, kept under the SIM account
    /// </summary>
    [DataContract]
    public class SimContact
    {
        [DataMember(Name = "n")]
        public string name { get; set; }

        [DataMember(Name = "ph")]
        public string num { get; set; }

        /// <summary>
        /// Raw contact id, under the same rid key that UserContactItems uses for its
        /// raw_contact_id.
        /// </summary>
        [DataMember(Name = "rid")]
        public long rawId { get; set; }

        [DataMember(Name = "fav")]
        public int favorite { get; set; }

        /// <summary>
        /// Only the account name, unlike UserContactItems, which carries a full ContactAccount.
        /// </summary>
        [DataMember(Name = "an")]
        public string account_name { get; set; }
    }

    #endregion
    #endregion


    #region SMS
    /// <summary>
    /// The list has no explicit member name, so its serialized name is the property name itself.
    /// </summary>
    [DataContract]
    public class SmsData
    {
        [DataMember]
        public List<SMSEntry> mSmsClassList { get; set; }
    }
    #endregion

    #region CallLog

    /// <summary>
    /// Every member uses DataMember without a Name, so serialized names equal the C# names; date
    /// and duration travel as strings, while longtime is a long.
    /// </summary>
    [DataContract]
    public class CallLogClass
    {
        /// <summary>
        /// Private, yet still serialized, because DataMember applies to non-public members too.
        /// </summary>
        [DataMember]
        private String dataFormat { get; set; }

        [DataMember]
        public String id { get; set; }

        [DataMember]
        public String number { get; set; }

        [DataMember]
        public String name { get; set; }

        [DataMember]
        public String type { get; set; }

        [DataMember]
        public String date { get; set; }

        [DataMember]
        public String duration { get; set; }

        [DataMember]
        public long longtime { get; set; }

        /// <summary>
        /// No DataMember: an image held for display that serialization skips.
        /// </summary>
        public BitmapImage pic { get; set; }

    }


    [DataContract]
    public class CallLogData
    {
        [DataMember]
        public List<CallLogClass> callLog { get; set; }
    }
    #endregion
}
