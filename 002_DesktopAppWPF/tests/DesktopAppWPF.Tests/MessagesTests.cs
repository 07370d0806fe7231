/*
 * Tests the SMS flow against a fake phone, and the rules of MessageContract on its own.
 * MessagesTests sends each job through TcpSendThread and reads what the phone received. It then
 * has the phone reply, runs Receive, and applies each Successes item to a local cache, so the
 * cache's grouping and counts can be checked. Delete and Import set MessageCmdProcessor's static
 * counters before sending, so each run starts from known values. MessageContractTests builds
 * SMSEntry lists directly to check grouping by real address, upserts by guid then id, deletes by
 * id, and naming a conversation from a SIM contact.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DesktopAppWPF.CmdProcessor;
using DesktopAppWPF.Common;
using DesktopAppWPF.Common.Contracts;
using Xunit;

namespace DesktopAppWPF.Tests
{
    /// <summary>
    /// The SMS jobs through TcpSendThread and MessageCmdProcessor, with the phone played on
    /// loopback. The pages are WPF and do not load here, so each test does what the page does
    /// with the event: PageBase and MessagePage keep the cache (CacheManager.Messages). Numbers
    /// with a country code (+86...) are left out: their local form is looked up in Constant,
    /// whose start-up needs WPF.
    /// </summary>
    public class MessagesTests : IDisposable
    {
        /// <summary>
        /// A fresh cache for each test. Replies reach it through AddMsg, Copy and DeleteMsg, as the
        /// pages would apply them.
        /// </summary>
        private readonly MessageContract mCache = new MessageContract { SmsList = new List<SMSEntry>() };
        private readonly PhoneAgent mPhone = PhoneAgent.Connect();

        public void Dispose()
        {
            mPhone.Dispose();
        }

        /// <summary>
        /// Takes the next successful reply from the phone's Successes queue.
        /// </summary>
        private CommandProcessArgs NextReply()
        {
            return PhoneAgent.Next(mPhone.Successes);
        }

        /// <summary>
        /// Has the phone send a successful Message reply with the given entries and Memo, then runs
        /// one Receive so the reply reaches Successes.
        /// </summary>
        private void Reply(CommandParams param, string memo, params SMSEntry[] entries)
        {
            mPhone.SendCommand(new CommonContract
            {
                Cmd = DeviceCmd.Message,
                CmdParam = param,
                CmdStatus = CommandStatus.Success,
                Memo = memo,
                Data = JsonUtils.GetJson(new MessageContract { SmsList = entries.ToList() })
            });
            mPhone.Receive();
        }

        /// <summary>
        /// Reads the next command the phone got, checks it is a Message with the given param, and
        /// parses its Data into a MessageContract.
        /// </summary>
        private MessageContract ReadMessages(CommandParams param)
        {
            CommonContract cmd = mPhone.ReadCommand();
            Assert.Equal(DeviceCmd.Message, cmd.Cmd);
            Assert.Equal(param, cmd.CmdParam);
            return JsonUtils.ParseFromJson<MessageContract>(cmd.Data);
        }

        // ---- Jobs ----

        [Fact]
        public void Get_PagesFillTheCacheGroupedByConversation()
        {
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Message, CmdParam = CommandParams.Get });
            // A Get carries no message list, so its Data parses to null.
            Assert.Null(ReadMessages(CommandParams.Get));
            // An entry already in the cache that the first page's clear must drop; the final count
            // of 3 leaves it out.
            mCache.AddMsg(Sms("10010", 0), "");
            // The first page carries Memo "F" and the last "L". "138 0000 0000" and "13800000000"
            // share a real address, so the three messages form two conversations.
            Reply(CommandParams.Get, "F", Sms("138 0000 0000", 1, MsgBox.Inbox, "0", 1), Sms("10086", 2, MsgBox.Failed, "1", 2));

            // PageBase clears the cache on the first page; MessagePage copies each page in.
            CommandProcessArgs first = NextReply();
            Assert.Equal("F", first.Cmd.Memo);
            mCache.SmsList.Clear();
            mCache.Copy(first.Obj as MessageContract);
            Reply(CommandParams.Get, "L", Sms("13800000000", 3, MsgBox.Sent, "1", 3));
            mCache.Copy(NextReply().Obj as MessageContract);

            // The unread message is in the 138 conversation and the failed one in 10086, so each
            // shows in its thread list.
            Assert.Equal(3, mCache.AllSMSCount);
            Assert.Equal(2, mCache.SMSGroups.Count());
            Assert.Equal(2, mCache.SMSGroups.Single(g => g.LastSMS.realaddress == "13800000000").SMSCount);
            Assert.Contains("13800000000", mCache.UnreadedSMSThreads);
            Assert.Contains("10086", mCache.FailedSMSThreads);
        }

        [Fact]
        public void Send_AllRecipientsInOneAdd_RepliesUpdateByGuid_RetryResends()
        {
            // As MsgSendWindow: one queued entry per recipient, all in one Add.
            MessageContract send = new MessageContract { SmsList = new List<SMSEntry>() };
            foreach (string number in new[] { "10086", "10010" })
            {
                SMSEntry sms = new SMSEntry { guid = Utils.getGUID(), address = number, body = "hi", type = MsgBox.QUEUED, longtime = 5 };
                send.SmsList.Add(sms);
                mCache.AddMsg(sms, "");
            }
            // Both recipients go to the phone in a single Add command.
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Message, CmdParam = CommandParams.Add, Data = JsonUtils.GetJson(send) }, false, null, null, true);

            MessageContract sent = ReadMessages(CommandParams.Add);
            Assert.Equal(new[] { "10086", "10010" }, sent.SmsList.Select(m => m.address));
            Assert.All(sent.SmsList, m => Assert.Equal(MsgBox.QUEUED, m.type));
            // Each reply echoes the guid of the entry it answers, so AddMsg updates the queued
            // entry instead of appending. The second recipient's send fails.
            Reply(CommandParams.Add, "", Sms("10086", 5, MsgBox.Sent, "1", 11, sent.SmsList[0].guid));
            Reply(CommandParams.Add, "", Sms("10010", 5, MsgBox.Failed, "1", 12, sent.SmsList[1].guid));
            for (int i = 0; i < 2; i++)
            {
                mCache.AddMsg((NextReply().Obj as MessageContract).SmsList[0], "");
            }
            // Still two entries, now one Sent and one Failed, so 10010 is the only failed thread.
            Assert.Equal(2, mCache.AllSMSCount);
            Assert.Equal(new[] { "10010" }, mCache.FailedSMSThreads);

            // Retry (MessageSendResult) and resend (MessagePage) send the same guid again.
            SMSEntry retry = new SMSEntry { guid = sent.SmsList[1].guid, address = "10010", body = "hi", type = MsgBox.QUEUED, id = 12 };
            // The retry keeps the failed entry's guid and id 12, so the cache replaces the entry
            // instead of adding one.
            mCache.AddMsg(retry, "");
            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Message, CmdParam = CommandParams.Add, Data = JsonUtils.GetJson(new MessageContract { SmsList = new List<SMSEntry> { retry } }) });
            Assert.Equal(retry.guid, ReadMessages(CommandParams.Add).SmsList.Single().guid);
            Reply(CommandParams.Add, "", Sms("10010", 5, MsgBox.Sent, "1", 12, retry.guid));
            mCache.AddMsg((NextReply().Obj as MessageContract).SmsList[0], "");
            // After the Sent reply for the retried guid, the count stays 2 and no failure is left.
            Assert.Equal(2, mCache.AllSMSCount);
            Assert.Equal(0, mCache.FailedSMSCount);
        }

        [Fact]
        public void Delete_ReplyCountsTowardTheRunAndDeletesLocally()
        {
            // Twelve inbox messages in one conversation, with ids 1 to 12.
            mCache.SmsList = Enumerable.Range(1, 12).Select(i => Sms("10086", i, MsgBox.Inbox, "1", i)).ToList();
            // Progress is currentIndex over delmsgTotal; both counters are static, so they are set
            // here before the run.
            MessageCmdProcessor.delmsgTotal = 12;
            MessageCmdProcessor.currentIndex = 0;
            BlockingCollection<double> rates = new BlockingCollection<double>();
            // Records each progress rate so the rate after the reply can be checked.
            TcpSendThread.CommandProgressChangeHandler onProgress = p => rates.Add(p.TotalProgressRate);
            TcpSendThread.OnCommandProgressChanged += onProgress;
            try
            {
                // A batch of the first ten messages, marked with Memo "delstart".
                MessageContract batch = new MessageContract { SmsList = mCache.SmsList.GetRange(0, 10) };
                TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Message, CmdParam = CommandParams.Delete, Data = JsonUtils.GetJson(batch), Memo = "delstart" });
                MessageContract asked = ReadMessages(CommandParams.Delete);
                Assert.Equal(Enumerable.Range(1, 10).Select(i => (long)i), asked.SmsList.Select(m => m.id));
                Reply(CommandParams.Delete, "", asked.SmsList.ToArray());

                // Deleting each replied entry by id leaves ids 11 and 12 in the conversation.
                foreach (SMSEntry e in (NextReply().Obj as MessageContract).SmsList)
                {
                    mCache.DeleteMsg(e);
                }
                // The reply of ten entries moved currentIndex from 0 to 10, giving a rate of
                // 10/12, about 0.833.
                Assert.Equal(10, MessageCmdProcessor.currentIndex);
                Assert.Equal(2, mCache.SMSGroups.Single().SMSCount);
                double rate;
                // Waits up to ten seconds for a progress report.
                Assert.True(rates.TryTake(out rate, 10000));
                Assert.Equal(10.0 / 12, rate, 3);
            }
            finally
            {
                // The event is static, so the handler is removed to keep later tests from feeding
                // this collection.
                TcpSendThread.OnCommandProgressChanged -= onProgress;
            }
        }

        [Fact]
        public void Import_OfExportedMessages_CountsRepliesAndSkippedDuplicates()
        {
            // Export writes the cache's JSON; import parses it and gives each entry a fresh guid.
            mCache.SmsList = Enumerable.Range(1, 5).Select(i => Sms("10086", i, MsgBox.Inbox, "1", i)).ToList();
            MessageContract imported = JsonUtils.ParseFromJson<MessageContract>(JsonUtils.GetJson(mCache));
            Assert.Equal(5, imported.AllSMSCount);
            foreach (SMSEntry item in imported.SmsList)
            {
                item.guid = Utils.getGUID();
            }
            // Static counters: five entries are expected back and none have arrived yet.
            MessageCmdProcessor.importedMsgCount = 5;
            MessageCmdProcessor.rsvMsgCount = 0;

            TcpSendThread.SendCommand(new CommonContract { Cmd = DeviceCmd.Message, CmdParam = CommandParams.Import, Memo = "importstart", Data = JsonUtils.GetJson(imported) });
            MessageContract asked = ReadMessages(CommandParams.Import);
            Assert.Equal(imported.SmsList.Select(m => m.guid), asked.SmsList.Select(m => m.guid));
            for (int i = 0; i < 3; i++)
            {
                Reply(CommandParams.Import, "", Sms("10086", i, MsgBox.Inbox, "1", 100 + i, asked.SmsList[i].guid));
            }
            // A "dpmsg" reply reports in Data how many entries the phone skipped as duplicates.
            // Here 2, so with the three echoed entries the received count reaches 3 + 2 = 5.
            mPhone.SendCommand(new CommonContract { Cmd = DeviceCmd.Message, CmdParam = CommandParams.Import, CmdStatus = CommandStatus.Success, Memo = "dpmsg", Data = "2" });
            mPhone.Receive();

            // Four Successes items: three carry the echoed messages and the "dpmsg" one carries no
            // object.
            List<CommandProcessArgs> replies = Enumerable.Range(0, 4).Select(i => NextReply()).ToList();
            Assert.Equal(3, replies.Count(r => r.Obj is MessageContract));
            Assert.Null(replies.Single(r => r.Cmd.Memo == "dpmsg").Obj);
            Assert.Equal(MessageCmdProcessor.importedMsgCount, MessageCmdProcessor.rsvMsgCount);
        }

        /// <summary>
        /// Forwards to MessageContractTests.Sms so both classes build entries the same way.
        /// </summary>
        private static SMSEntry Sms(string address, long time, MsgBox type = MsgBox.Inbox, string read = "1", long id = 0, string guid = null)
        {
            return MessageContractTests.Sms(address, time, type, read, id, guid);
        }
    }

    /// <summary>
    /// The rules MessageContract rests on.
    /// </summary>
    public class MessageContractTests
    {
        /// <summary>
        /// Builds an entry whose body is "b" followed by its time; id and guid default to 0 and
        /// null.
        /// </summary>
        internal static SMSEntry Sms(string address, long time, MsgBox type = MsgBox.Inbox, string read = "1", long id = 0, string guid = null)
        {
            return new SMSEntry { address = address, body = "b" + time, longtime = time, type = type, read = read, id = id, guid = guid };
        }

        [Fact]
        public void Conversations_GroupByRealAddress_WithCountsAndLastMessage()
        {
            var mc = new MessageContract();
            // "138 0000 0000" and "138-0000-0000" share the real address 13800000000, so three
            // messages make two conversations.
            mc.SmsList = new List<SMSEntry>
            {
                Sms("138 0000 0000", 3, MsgBox.Inbox, "0", 1),
                Sms("138-0000-0000", 1, MsgBox.Sent, "1", 2),
                Sms("10086", 2, MsgBox.Failed, "1", 3),
            };

            Assert.Equal(2, mc.SMSGroups.Count());
            SMSGroup g = mc.SMSGroups.Single(x => x.LastSMS.realaddress == "13800000000");
            Assert.Equal(2, g.SMSCount);
            // The group's last message is the one with the greatest longtime, 3, even though the
            // messages are listed in another order.
            Assert.Equal(3, g.LastSMS.longtime);
            Assert.Equal(3, mc.AllSMSCount);
            Assert.Equal(1, mc.UnreadedSMSCount);
            Assert.Equal(1, mc.FailedSMSCount);
            Assert.Equal(new[] { "13800000000" }, mc.UnreadedSMSThreads.ToArray());
            Assert.Equal(new[] { "10086" }, mc.FailedSMSThreads.ToArray());

            // The pages grow the live list and assign it again; that regroups.
            List<SMSEntry> list = mc.SmsList;
            list.Add(Sms("10010", 9, MsgBox.Inbox, "0", 4));
            mc.SmsList = list;
            Assert.Equal(3, mc.SMSGroups.Count());
            // The new unread message from 10010 starts a third conversation and raises the unread
            // count from 1 to 2.
            Assert.Equal(2, mc.UnreadedSMSCount);
        }

        [Fact]
        public void AddMsg_UpsertsByGuid_ThenById_ElseAppends()
        {
            var mc = new MessageContract();
            mc.SmsList = new List<SMSEntry>();
            mc.AddMsg(Sms("10086", 1, MsgBox.QUEUED, "1", 0, "g1"), "");
            // The same guid replaces the queued entry, so there is still one message, now failed.
            mc.AddMsg(Sms("10086", 1, MsgBox.Failed, "1", 7, "g1"), "");
            Assert.Equal(1, mc.AllSMSCount);
            Assert.Equal(1, mc.FailedSMSCount);

            // A resend (same guid, queued) and its Sent status replace the failed one.
            mc.AddMsg(Sms("10086", 1, MsgBox.QUEUED, "1", 7, "g1"), "");
            // The resend and its Sent reply reuse guid g1, so the single message ends up Sent and
            // no failed thread remains.
            mc.AddMsg(Sms("10086", 1, MsgBox.Sent, "1", 7, "g1"), "");
            Assert.Equal(1, mc.AllSMSCount);
            Assert.Equal(0, mc.FailedSMSCount);
            Assert.Empty(mc.FailedSMSThreads);

            // Received messages carry no guid: the same id once, a new one appended.
            mc.AddMsg(Sms("10086", 5, MsgBox.Inbox, "0", 8), "");
            // The repeat of id 8 is replaced and id 9 is appended: three messages in two
            // conversations.
            mc.AddMsg(Sms("10086", 5, MsgBox.Inbox, "0", 8), "");
            mc.AddMsg(Sms("10010", 6, MsgBox.Inbox, "0", 9), "");
            Assert.Equal(3, mc.AllSMSCount);
            Assert.Equal(2, mc.SMSGroups.Count());
            Assert.Equal(2, mc.SMSGroups.Single(x => x.LastSMS.realaddress == "10086").SMSCount);
        }

        [Fact]
        public void DeleteMsg_ById_InPlace_ToleratesAlreadyDeleted_DropsEmptyConversation()
        {
            var mc = new MessageContract();
            mc.SmsList = new List<SMSEntry> { Sms("10086", 1, MsgBox.Failed, "1", 1), Sms("10086", 2, MsgBox.Inbox, "1", 2) };
            // The group is captured to show that DeleteMsg changes it in place instead of
            // rebuilding it.
            SMSGroup g = mc.SMSGroups.Single();

            // Only id and threadid are set on the entry to delete. The second call, for an id
            // already gone, changes nothing.
            mc.DeleteMsg(new SMSEntry { id = 1, threadid = 5 });
            mc.DeleteMsg(new SMSEntry { id = 1, threadid = 5 });
            Assert.Equal(1, g.SMSCount);
            Assert.Equal(0, mc.FailedSMSCount);
            Assert.Same(g, mc.SMSGroups.Single());

            // Removing the last message empties the captured group and drops it from SMSGroups.
            mc.DeleteMsg(mc.SmsList[0]);
            Assert.Equal(0, g.SMSCount);
            Assert.Empty(mc.SMSGroups);
        }

        [Fact]
        public void UpdateSmsGroup_NamesTheConversationAfterItsContactIsAdded()
        {
            var mc = new MessageContract();
            mc.SmsList = new List<SMSEntry> { Sms("10086", 1) };
            SMSGroup g = mc.SMSGroups.Single();
            // With no contact for 10086, the group's name is the Unknown resource string.
            Assert.Equal(DesktopAppWPF.Languages.Resources.UnKnown, g.SmsName);

            SimContact sim = new SimContact { name = "Operator", num = "10086" };
            // simContacts is shared through CacheManager.Instance, so the finally removes the
            // entry to keep other tests unaffected.
            CacheManager.Instance.Contacts.simContacts.Add(sim);
            try
            {
                // UpdateSmsGroup looks up the name again for this message's conversation, which
                // now finds the SIM contact.
                mc.UpdateSmsGroup(mc.SmsList[0]);
                Assert.Equal("Operator", g.SmsName);
            }
            finally
            {
                CacheManager.Instance.Contacts.simContacts.Remove(sim);
            }
        }
    }
}
