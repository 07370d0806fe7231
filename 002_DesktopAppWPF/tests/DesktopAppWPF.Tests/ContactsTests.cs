using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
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
        private readonly PhoneAgent mPhone;

        public ContactsTests()
        {
            Utils.bIsUsb = false;
            mPhone = new PhoneAgent("127.0.0.2", DeviceAdbPortMgr.AGENT_SEND_PORT);
            try
            {
                TcpSendThread.Connect("127.0.0.2");
                mPhone.Accept();
                Assert.Equal(DeviceCmd.Connecting, mPhone.ReadCommand().Cmd);
                mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.AcceptConnect });
                for (int i = 0; i < 100 && !TcpSendThread.IsConnected(); i++)
                {
                    Thread.Sleep(50);
                }
                Assert.True(TcpSendThread.IsConnected());
            }
            catch
            {
                // xunit disposes only a test class it could build; a listener left open would
                // take the next test's connection.
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            TcpSendThread.Stop();
            mPhone.Dispose();
            // Lets the app's receive thread see the stop and end before the next test connects.
            Thread.Sleep(300);
        }

        /// <summary>
        /// The app asks for the phone's details once connected; the contacts commands follow.
        /// </summary>
        private CommonContract ReadContactsCommand()
        {
            CommonContract cc;
            do
            {
                cc = mPhone.ReadCommand();
            } while (cc.Cmd == DeviceCmd.System);
            return cc;
        }

        internal static RawidList Ids(int from, int count)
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

            CommonContract sent = ReadContactsCommand();
            Assert.Equal(CommandParams.Delete, sent.CmdParam);
            Assert.Equal(Ids(100, 10).rawIDs, JsonUtils.ParseFromJson<RawidList>(sent.Data).rawIDs);
        }

        [Fact]
        public void RemoveDuplicateAsksThePhone()
        {
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.RemoveDuplicate });

            Assert.Equal(CommandParams.RemoveDuplicate, ReadContactsCommand().CmdParam);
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

            CommonContract sent = ReadContactsCommand();
            Assert.Equal(DeviceCmd.ContactFav, sent.Cmd);
            Assert.Equal(CommandParams.Add, sent.CmdParam);
            Assert.Equal(new List<long> { 7, 8, 9 }, JsonUtils.ParseFromJson<RawidList>(sent.Data).rawIDs);
        }

        [Fact]
        public void MoveOutOfGroupCarriesTheGroupIdAndTheRawIds()
        {
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.AddToGroup,
                CmdParam = CommandParams.Delete,
                Memo = "42",
                Data = JsonUtils.GetJson<RawidList>(Ids(5, 2))
            }, false);

            CommonContract sent = ReadContactsCommand();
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
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Add }, false, null, newGroup, true);

            GroupItem asked = JsonUtils.ParseFromJson<GroupItem>(ReadContactsCommand().Data);
            Assert.Equal("Friends", asked.mGroupList[0].TITLE);
            Assert.Equal("me@example.org", asked.mContactAccount.ACCOUNT_NAME);

            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Delete }, false, null, 31L, true);
            CommonContract sent = ReadContactsCommand();
            Assert.Equal(CommandParams.Delete, sent.CmdParam);
            Assert.Equal("31", sent.Data);
        }

        internal static string VcfFile(int size)
        {
            string path = Path.Combine(Path.GetTempPath(), "contacts-" + Guid.NewGuid().ToString("N") + ".vcf");
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        private CommonContract SendImport(string path)
        {
            TcpSendThread.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Contact,
                CmdParam = CommandParams.Import,
                Data = JsonUtils.GetJson<ContactAccount>(new ContactAccount { ACCOUNT_NAME = "Phone", ACCOUNT_TYPE = "local" }),
                Memo = ""
            }, false, null, path);
            return ReadContactsCommand();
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
                CommandProcessor import = TcpSendThread.SendCommand(new CommonContract
                {
                    Cmd = DeviceCmd.Contact,
                    CmdParam = CommandParams.Import,
                    Data = "{}",
                    Memo = ""
                }, false, null, path);
                ReadContactsCommand();
                import.CancelCurrentCmdProcessor();

                bool canceled;
                byte[] received = mPhone.ReadFile(out canceled);
                Assert.True(canceled);
                Assert.True(received.Length < new FileInfo(path).Length);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }

    /// <summary>
    /// The phone's replies, read by the processor the receive thread hands them to
    /// (TcpSendThread.GetProcessor, then DoReceive). The receive thread itself can't run them here:
    /// it reads Constant, whose start-up asks the WPF Application for the program's folder.
    /// </summary>
    public class ContactsReplyTests : IDisposable
    {
        private readonly PhoneAgent mPhone;
        private readonly TcpClient mApp = new TcpClient();
        private readonly BlockingCollection<CommandProcessArgs> mSuccess = new BlockingCollection<CommandProcessArgs>();
        private readonly BlockingCollection<CommandProcessArgs> mFail = new BlockingCollection<CommandProcessArgs>();

        public ContactsReplyTests()
        {
            mPhone = new PhoneAgent("127.0.0.2", DeviceAdbPortMgr.AGENT_SEND_PORT);
            try
            {
                mApp.Connect("127.0.0.2", DeviceAdbPortMgr.AGENT_SEND_PORT);
                mPhone.Accept();
            }
            catch
            {
                Dispose();
                throw;
            }
            TcpSendThread.SetConnect(true);
            TcpSendThread.OnCommandSuccess += mSuccess.Add;
            TcpSendThread.OnCommandFail += mFail.Add;
        }

        public void Dispose()
        {
            TcpSendThread.OnCommandSuccess -= mSuccess.Add;
            TcpSendThread.OnCommandFail -= mFail.Add;
            TcpSendThread.SetConnect(false);
            mApp.Close();
            mPhone.Dispose();
        }

        /// <summary>
        /// The phone's reply frame has been read; what follows it comes on the stream.
        /// </summary>
        private void Receive(CommonContract reply)
        {
            CommandProcessor processor = TcpSendThread.GetProcessor(reply);
            processor.mStream = mApp.GetStream();
            processor.DoReceive();
        }

        private static CommandProcessArgs Next(BlockingCollection<CommandProcessArgs> events)
        {
            CommandProcessArgs args;
            Assert.True(events.TryTake(out args, 10000), "no event");
            return args;
        }

        [Fact]
        public void DeleteReplyIsASuccessThatSendsTheNextBatch()
        {
            Receive(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Delete, CmdStatus = CommandStatus.Success });

            Assert.Equal(CommandParams.Delete, Next(mSuccess).Cmd.CmdParam);
        }

        [Fact]
        public void AddedGroupComesBackWithItsNewId()
        {
            GroupItem added = new GroupItem
            {
                mContactAccount = new ContactAccount { ACCOUNT_NAME = "me@example.org", ACCOUNT_TYPE = "com.google" },
                mGroupList = new List<GroupInfo> { new GroupInfo { GROUP_ID = 31, TITLE = "Friends" } }
            };
            Receive(new CommonContract { Cmd = DeviceCmd.ContactGroup, CmdParam = CommandParams.Add, CmdStatus = CommandStatus.Success, Data = JsonUtils.GetJson(added) });

            GroupItem got = (GroupItem)Next(mSuccess).Obj;
            Assert.Equal(31, got.mGroupList[0].GROUP_ID);
            Assert.Equal("Friends", got.mGroupList[0].TITLE);
        }

        [Fact]
        public void ImportOnAFullPhoneFailsWithNospace()
        {
            Receive(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Import, CmdStatus = CommandStatus.Fail, Memo = "nospace" });

            CommandProcessArgs fail = Next(mFail);
            Assert.Equal(CommandParams.Import, fail.Cmd.CmdParam);
            Assert.Equal("nospace", fail.Cmd.Memo);
            Assert.Equal(0, mSuccess.Count);
        }

        [Fact]
        public void ExportWithoutRoomOnTheDiskFailsDeletesTheFileAndReadsPastIt()
        {
            // A path without a drive letter reads as no free space, the same as a full disk.
            string path = "contacts-export-" + Guid.NewGuid().ToString("N") + ".vcf";
            mPhone.SendFile(new byte[20000]);
            mPhone.SendFrame("next");

            Receive(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Export, CmdStatus = CommandStatus.Success, Memo = "0;" + path });

            Assert.Equal(Languages.Resources.ErrorDiskFull, Next(mFail).Obj);
            Assert.False(File.Exists(path));
            Assert.Equal("next", System.Text.Encoding.UTF8.GetString(Utils.ReadBytes(mApp.GetStream(), Utils.ReadLength(mApp.GetStream()))));
        }

        [Fact]
        public void ExportToOutlookReadsEachContactsPictureAndPassesTheBatchOn()
        {
            UserOutlookContactList batch = new UserOutlookContactList();
            batch.contactList.Add(new UserOutlookContact { pUri = "content://photo/1" });
            batch.contactList.Add(new UserOutlookContact());
            // Only the contact with a picture URI has its picture on the stream: length, bytes.
            mPhone.SendFrame("\u0001\u0002\u0003");

            Receive(new CommonContract { Cmd = DeviceCmd.Contact, CmdParam = CommandParams.Export, CmdStatus = CommandStatus.Success, Memo = "1", Memo1 = "First", Data = JsonUtils.GetJson(batch) });

            CommandProcessArgs done = Next(mSuccess);
            Assert.Equal("1", done.Cmd.Data);
            UserOutlookContactList got = (UserOutlookContactList)done.Obj;
            Assert.Equal(new byte[] { 1, 2, 3 }, got.contactList[0].IMAGE);
            Assert.Null(got.contactList[1].IMAGE);
        }
    }
}
