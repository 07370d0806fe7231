/*
 * Exercises the Contacts tab's jobs in both directions against a fake phone. Outgoing tests send a
 * CommonContract through TcpSendThread.SendCommand and check what the phone read. These cover raw
 * ID batches for delete, favourite and group moves, group add and delete payloads, and a .vcf
 * import streamed as file frames, once whole and once cut short by cancel. Incoming tests have the
 * phone send a reply and run one Receive, then take the outcome from its Successes or Failures
 * queue. These cover a new group's ID, a no-space import failure, an export with nowhere to write,
 * and an Outlook export batch with pictures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DesktopAppWPF.CmdProcessor;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The contacts jobs as the Contacts tab sends them, with the phone played on loopback. Get,
    /// Add and Edit carry UserContactItems, whose avatar holds a WPF image, so they are checked by
    /// compiling and reading; so are the page's Outlook steps (OutlookUtil) of import and export.
    /// </summary>
    public class ContactsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own connected phone,
        /// which Dispose closes.
        /// </summary>
        private readonly PhoneAgent mPhone = PhoneAgent.Connect();

        public void Dispose()
        {
            mPhone.Dispose();
        }

        /// <summary>
        /// Builds a RawidList of count consecutive IDs starting at from; Ids(7, 3) gives 7, 8, 9,
        /// the list the favourite test expects.
        /// </summary>
        private static RawidList Ids(int from, int count)
        {
            RawidList ids = new RawidList();
            ids.rawIDs.AddRange(Enumerable.Range(from, count).Select(i => (long)i));
            return ids;
        }

        [Fact]
        public void DeleteSendsTheBatchOfRawIds()
        {
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Contact,
                CmdParam = CommandParams.Delete,
                Data = JsonUtils.GetJson<RawidList>(Ids(100, 10))
            });

            CommonContract sent = mPhone.ReadCommand();
            Assert.Equal(CommandParams.Delete, sent.CmdParam);
            // The two Ids calls build equal lists, so this checks that IDs 100 to 109 come through
            // the JSON in order.
            Assert.Equal(Ids(100, 10).rawIDs, JsonUtils.ParseFromJson<RawidList>(sent.Data).rawIDs);
        }

        [Fact]
        public void FavouriteCommandCarriesTheRawIds()
        {
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.ContactFav,
                CmdParam = CommandParams.Add,
                Data = JsonUtils.GetJson<RawidList>(Ids(7, 3))
            });

            CommonContract sent = mPhone.ReadCommand();
            Assert.Equal(DeviceCmd.ContactFav, sent.Cmd);
            Assert.Equal(CommandParams.Add, sent.CmdParam);
            Assert.Equal(new List<long> { 7, 8, 9 }, JsonUtils.ParseFromJson<RawidList>(sent.Data).rawIDs);
        }

        [Fact]
        public void MoveOutOfGroupCarriesTheGroupIdAndTheRawIds()
        {
            // The group ID travels as a string in Memo, and the IDs to move go in Data.
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.AddToGroup,
                CmdParam = CommandParams.Delete,
                Memo = "42",
                Data = JsonUtils.GetJson<RawidList>(Ids(5, 2))
            }, false);

            CommonContract sent = mPhone.ReadCommand();
            Assert.Equal(DeviceCmd.AddToGroup, sent.Cmd);
            Assert.Equal(CommandParams.Delete, sent.CmdParam);
            Assert.Equal("42", sent.Memo);
            Assert.Equal(new List<long> { 5, 6 }, JsonUtils.ParseFromJson<RawidList>(sent.Data).rawIDs);
        }

        [Fact]
        public void ManageGroupsAddSendsTheAccountAndTitleAndDeleteSendsTheId()
        {
            GroupItem newGroup = new GroupItem
            {
                mContactAccount = new ContactAccount { ACCOUNT_NAME = "me@example.org", ACCOUNT_TYPE = "com.google" },
                mGroupList = new List<GroupInfo> { new GroupInfo { TITLE = "Friends" } }
            };
            // The group to add is passed as the fourth argument, not in Data, yet the phone finds
            // it in Data as GroupItem JSON.
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Add }, false, null, newGroup, true);

            GroupItem asked = JsonUtils.ParseFromJson<GroupItem>(mPhone.ReadCommand().Data);
            Assert.Equal("Friends", asked.mGroupList[0].TITLE);
            Assert.Equal("me@example.org", asked.mContactAccount.ACCOUNT_NAME);

            // For a delete, the fourth argument is the group ID as a long, and it reaches the
            // phone's Data as the JSON text "31".
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Delete }, false, null, 31L, true);
            CommonContract sent = mPhone.ReadCommand();
            Assert.Equal(CommandParams.Delete, sent.CmdParam);
            Assert.Equal("31", sent.Data);
        }

        /// <summary>
        /// Writes size pseudo-random bytes to a uniquely named temp .vcf. Seeding Random with size
        /// makes the content repeatable for a given size. Callers delete the file.
        /// </summary>
        private static string VcfFile(int size)
        {
            string path = Path.Combine(Path.GetTempPath(), "contacts-" + Guid.NewGuid().ToString("N") + ".vcf");
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        /// <summary>
        /// Sends an import whose Data names the target account and whose file path is the fourth
        /// argument. Returns the command frame the phone read, which comes before the file's
        /// frames.
        /// </summary>
        private CommonContract SendImport(string path)
        {
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Contact,
                CmdParam = CommandParams.Import,
                Data = JsonUtils.GetJson<ContactAccount>(new ContactAccount { ACCOUNT_NAME = "Phone", ACCOUNT_TYPE = "local" }),
                Memo = ""
            }, false, null, path);
            return mPhone.ReadCommand();
        }

        [Fact]
        public void ImportStreamsTheVcfFileInFramesToTheChosenAccount()
        {
            string path = VcfFile(20000);
            try
            {
                CommonContract sent = SendImport(path);
                Assert.Equal("Phone", JsonUtils.ParseFromJson<ContactAccount>(sent.Data).ACCOUNT_NAME);
                bool canceled;
                // The command frame was read first, so ReadFile now reassembles the frames that
                // follow into the whole file; all 20000 bytes must arrive unchanged, without the
                // cancel flag.
                Assert.Equal(File.ReadAllBytes(path), mPhone.ReadFile(out canceled));
                Assert.False(canceled);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CancelOfAnImportEndsTheFileWithTheCancelFlag()
        {
            // Larger than the socket buffers, so the app is still sending when cancel comes.
            string path = VcfFile(32 * 1024 * 1024);
            try
            {
                // The processor SendCommand returns is kept so this one import can be canceled
                // directly.
                CommandProcessor import = TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = DeviceCmd.Contact,
                    CmdParam = CommandParams.Import,
                    Data = "{}",
                    Memo = ""
                }, false, null, path);
                // Reading the command first makes sure the file transfer has started before the
                // cancel.
                mPhone.ReadCommand();
                import.CancelCurrentCmdProcessor();

                bool canceled;
                // The phone still reads until the closing frame, which now carries the cancel
                // flag. The bytes received fall short of the 32 MiB file.
                byte[] received = mPhone.ReadFile(out canceled);
                Assert.True(canceled);
                Assert.True(received.Length < new FileInfo(path).Length);
            }
            finally
            {
                File.Delete(path);
            }
        }

        // ---- The phone's replies, read by the processor the receive loop hands them to ----

        [Fact]
        public void AddedGroupComesBackWithItsNewId()
        {
            GroupItem added = new GroupItem
            {
                mContactAccount = new ContactAccount { ACCOUNT_NAME = "me@example.org", ACCOUNT_TYPE = "com.google" },
                mGroupList = new List<GroupInfo> { new GroupInfo { GROUP_ID = 31, TITLE = "Friends" } }
            };
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Add, CmdStatus = CommandStatus.Success, Data = JsonUtils.GetJson(added) });
            // One Receive handles the single reply; the GroupItem parsed from it, with the ID the
            // phone assigned, is expected on Successes.
            mPhone.Receive();

            GroupItem got = (GroupItem)PhoneAgent.Next(mPhone.Successes).Obj;
            Assert.Equal(31, got.mGroupList[0].GROUP_ID);
            Assert.Equal("Friends", got.mGroupList[0].TITLE);
        }

        [Fact]
        public void ImportOnAFullPhoneFailsWithNospace()
        {
            // A Fail status with Memo "nospace" should reach Failures with the command's param and
            // Memo intact, and add nothing to Successes.
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Import, CmdStatus = CommandStatus.Fail, Memo = "nospace" });
            mPhone.Receive();

            CommandProcessArgs fail = PhoneAgent.Next(mPhone.Failures);
            Assert.Equal(CommandParams.Import, fail.Cmd.CmdParam);
            Assert.Equal("nospace", fail.Cmd.Memo);
            Assert.Equal(0, mPhone.Successes.Count);
        }

        [Fact]
        public void ExportWithoutRoomOnTheDiskFailsDeletesTheFileAndReadsPastIt()
        {
            // A path without a drive letter reads as no free space, the same as a full disk.
            string path = "contacts-export-" + Guid.NewGuid().ToString("N") + ".vcf";
            // The export's target file path follows the semicolon in Memo; the test later checks
            // that no such file is left.
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Export, CmdStatus = CommandStatus.Success, Memo = "0;" + path });
            // The export's file follows as 20000 bytes of frames, which must be read off the
            // stream even though they can't be written.
            mPhone.SendFile(new byte[20000]);
            // The next reply, a delete's, is read as such: the file was read to its end.
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Delete, CmdStatus = CommandStatus.Success });

            // Two Receive calls: one for the export and its file, one for the delete reply.
            mPhone.Receive();
            mPhone.Receive();

            // The failure's object is the disk-full message text from the resources.
            Assert.Equal(Languages.Resources.ErrorDiskFull, PhoneAgent.Next(mPhone.Failures).Obj);
            Assert.False(File.Exists(path));
            Assert.Equal(CommandParams.Delete, PhoneAgent.Next(mPhone.Successes).Cmd.CmdParam);
        }

        [Fact]
        public void ExportToOutlookReadsEachContactsPictureAndPassesTheBatchOn()
        {
            UserOutlookContactList batch = new UserOutlookContactList();
            batch.contactList.Add(new UserOutlookContact { pUri = "content://photo/1" });
            batch.contactList.Add(new UserOutlookContact());
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Export, CmdStatus = CommandStatus.Success, Memo = "1", Memo1 = "First", Data = JsonUtils.GetJson(batch) });
            // Only the contact with a picture URI has its picture on the stream: length, bytes.
            mPhone.SendFrame("\u0001\u0002\u0003");

            mPhone.Receive();

            CommandProcessArgs done = PhoneAgent.Next(mPhone.Successes);
            // The Memo "1" sent with the export shows up as the Data of the command reported done.
            Assert.Equal("1", done.Cmd.Data);
            UserOutlookContactList got = (UserOutlookContactList)done.Obj;
            // The three bytes framed as a string become the first contact's IMAGE. The second
            // contact, with no URI, reads nothing and keeps a null IMAGE.
            Assert.Equal(new byte[] { 1, 2, 3 }, got.contactList[0].IMAGE);
            Assert.Null(got.contactList[1].IMAGE);
        }
    }
}
