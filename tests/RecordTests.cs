/*
 * Tests that access records from a face terminal are fetched, stored once, uploaded, re-sent and
 * read back in pages. Before each test the constructor syncs terminals and resets the one at
 * 127.0.0.3. It then marks every terminal offline and binds only that one again, so other tests'
 * state does not carry over. A test calls Recognise on the terminal process before expecting a
 * record for that user id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logical;
using Model.db;
using SqlDBHelper;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class RecordTests
    {
        private const string Ip = "127.0.0.3";
        private readonly ProgramFixture fx;
        /// <summary>
        /// Database id of the terminal at Ip, passed to the manual fetch.
        /// </summary>
        private readonly int id;

        public RecordTests(ProgramFixture fx)
        {
            this.fx = fx;
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            EquipmentMessageLogical.ResetEquipment(Ip, CommunityLogical.GetCommunity(fx.XqId).XqPwd);
            // Every terminal is set offline before Ip is bound again below.
            new SqlConfig().UpdateSql("update EquipmentMessage set OnlineStatus=0");
            id = EquipmentMessageLogical.GetEquipment(Ip, 1).Id;
            EquipmentMessageLogical.UpdateEquipmentMac(Ip, id);
        }

        private static List<RecordMessage> Records(string userId) => CallbackTests.Records(userId);

        [Fact]
        public void PolledRecordsAreStoredOnceAndUploaded()
        {
            // an online terminal without records, polled first, does not stop the others
            EquipmentMessageLogical.ResetEquipment("127.0.0.2", CommunityLogical.GetCommunity(fx.XqId).XqPwd);
            EquipmentMessageLogical.UpdateEquipmentMac("127.0.0.2", EquipmentMessageLogical.GetEquipment("127.0.0.2", 1).Id);
            fx.Terminals[Ip].Recognise("9501");
            // Polled repeatedly until the poll succeeds and a record for 9501 is stored.
            Assert.True(ProgramFixture.Eventually(() => RecordMessageLogical.GetEquipmentRecord(fx.XqId) && Records("9501").Count > 0));
            // A second poll still succeeds, yet the next assertion finds one row, so a record
            // already stored is not stored twice.
            Assert.True(RecordMessageLogical.GetEquipmentRecord(fx.XqId));
            var row = Assert.Single(Records("9501"));
            // The row carries the terminal's key, DtmacId 12 and UploadState 1 once uploaded.
            Assert.Equal(ProgramFixture.Key3, row.MacCode);
            Assert.Equal(12, row.DtmacId);
            Assert.Equal(1, row.UploadState);
        }

        [Fact]
        public void ManualFetchReportsProgress()
        {
            var progress = new List<string>();
            // Progress texts come through the static UploadRecord event; the handler is removed in
            // finally so it does not outlive the test.
            RecordMessageLogical.UploadRecordCallBack report = progress.Add;
            RecordMessageLogical.UploadRecord += report;
            try
            {
                string today = DateTime.Now.ToString("yyyy-MM-dd");
                // Before any recognition, today's fetch returns false and reports the failure
                // text.
                Assert.False(RecordMessageLogical.GetEquipmentRecord(fx.XqId, id.ToString(), today));
                Assert.Contains("请求失败,未获取到有效数据", progress);

                fx.Terminals[Ip].Recognise("9502");
                // After a recognition the fetch succeeds, and progress carries the count and page
                // texts asserted below.
                Assert.True(ProgramFixture.Eventually(() => RecordMessageLogical.GetEquipmentRecord(fx.XqId, id.ToString(), today)));
                Assert.Equal(1, Assert.Single(Records("9502")).UploadState);
                Assert.Contains("查询到1条数据,共1页", progress);
                Assert.Contains("第1页提交完毕", progress);
            }
            finally
            {
                RecordMessageLogical.UploadRecord -= report;
            }
        }

        [Fact]
        public void ReUploadSendsPendingRowsAndDropsOldOnes()
        {
            CallbackTests.AddResident(9503, 2, "2030-01-01 00:00:00");
            var sql = new SqlConfig();
            // Pending rows from elsewhere are marked uploaded first, so the re-upload sees only
            // the two rows added here.
            sql.UpdateSql("update RecordMessage set UploadState=1 where UploadState is NULL");
            sql.UpdateSql("delete from RecordMessage where UserID='9503'");
            // One record five minutes old and one 31 days old.
            string recent = DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss"), old = DateTime.Now.AddDays(-31).ToString("yyyy-MM-dd HH:mm:ss");
            foreach (var time in new[] { recent, old })
                RecordMessageLogical.InsertRecordMessage(new RecordMessage { UserID = "9503", RecordTime = time, DtmacId = 12, MacCode = ProgramFixture.Key3 });

            // True because rows were pending; the old row is dropped rather than sent, leaving the
            // recent one uploaded.
            Assert.True(RecordMessageLogical.ReUploadRecord());
            var row = Assert.Single(Records("9503"));
            Assert.Equal(recent, row.RecordTime);
            Assert.Equal(1, row.UploadState);
            // Nothing is pending any more, so the call returns false.
            Assert.False(RecordMessageLogical.ReUploadRecord());
            UserMessageLogical.DeleteUserMsg(9503, "2");
        }

        [Fact]
        public void PageAndCountFilterByTimeAndName()
        {
            CallbackTests.AddResident(9504, 903, "2030-01-01 00:00:00", "Pagetest Alpha");
            CallbackTests.AddResident(9505, 903, "2030-01-01 00:00:00", "Pagetest Beta");
            var sql = new SqlConfig();
            sql.UpdateSql("delete from RecordMessage where UserID in ('9504','9505')");
            // Each string holds a user id and a time: Substring(0,4) gives "9504" and Substring(5)
            // gives "2001-01-01 10:00:00".
            foreach (var r in new[] { "9504 2001-01-01 10:00:00", "9504 2001-01-02 10:00:00", "9505 2001-01-03 10:00:00" })
                sql.UpdateSql("insert into RecordMessage(UserID,RecordTime,DtmacId,MacCode,UploadState) values(@a,@b,0,'none',1)", new { a = r.Substring(0, 4), b = r.Substring(5) });

            // "Pagetest" matches both names and so all three records, while the full name matches
            // only Beta's.
            Assert.Equal(3, RecordMessageLogical.GetRecordCount(TrueName: "Pagetest"));
            Assert.Equal(1, RecordMessageLogical.GetRecordCount(TrueName: "Pagetest Beta"));
            // Only the 2001-01-02 record lies between 12:00 on the first and midnight on the
            // third.
            Assert.Equal(1, RecordMessageLogical.GetRecordCount("2001-01-01 12:00:00", "2001-01-03 00:00:00", "Pagetest"));
            // Page 1 of size 2 lists newest first, Beta's 01-03 record and then Alpha's 01-02,
            // which leaves the 01-01 record for page 2.
            var first = RecordMessageLogical.GetPage(1, 2, TrueName: "Pagetest");
            Assert.Equal(new[] { "Pagetest Beta", "Pagetest Alpha" }, first.Select(r => r.True_Name));
            Assert.Equal("2001-01-02 10:00:00", first[1].RecordTime);
            Assert.Equal("2001-01-01 10:00:00", Assert.Single(RecordMessageLogical.GetPage(2, 2, "2000-12-31", "2001-01-04", "Pagetest")).RecordTime);
            sql.UpdateSql("delete from UserMessage where UserId in (9504,9505)");
        }
    }
}
