/*
 * Covers the upkeep routines: marking silent terminals offline, writing operation log rows,
 * writing every log level to the daily file, and restoring the UploadState column. The tests share
 * the fixture's database, so they either clear tables first or tag their rows and log lines with a
 * fresh GUID to find them again.
 */
using System;
using System.IO;
using Logical;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class UpkeepTests
    {
        private readonly ProgramFixture fx;

        public UpkeepTests(ProgramFixture fx) => this.fx = fx;

        [Fact]
        public void CheckUnonlineMarksTerminalsSilentOverTwoMinutesOffline()
        {
            Db.Exec("delete from UnitMessage; delete from EquipmentMessage");
            // The tables are emptied, then the community's equipment rows are rebuilt before their
            // times are set below.
            EquipmentMessageLogical.GetEquipmentMessage(fx.XqInfo.xqId);
            // The stale time is 3 minutes ago and the fresh one 1 minute ago, one on each side of
            // the two-minute limit.
            string stale = DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd HH:mm:ss"), fresh = DateTime.Now.AddMinutes(-1).ToString("yyyy-MM-dd HH:mm:ss");
            Db.Exec("update EquipmentMessage set OnlineStatus='1', MacCode='K'||substr(IPAddress,9), UpdateTime=case IPAddress"
                + $" when '127.0.0.2' then '{stale}' when '127.0.0.3' then '{fresh}' end");

            Assert.True(EquipmentMessageLogical.CheckUnonline(fx.XqInfo.xqId));
            Assert.Equal("0", EquipmentMessageLogical.GetEquipment("127.0.0.2", 1).OnlineStatus);
            Assert.Equal("1", EquipmentMessageLogical.GetEquipment("127.0.0.3", 1).OnlineStatus);
            var face8 = EquipmentMessageLogical.GetEquipment("127.0.0.4", 2);
            Assert.Equal("1", face8.OnlineStatus);
            // Although its UpdateTime was NULL, the type-2 terminal ends up online with a time
            // inside the last minute.
            Assert.InRange(Convert.ToDateTime(face8.UpdateTime), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void OptionMsgStoresTypeContentAndTime()
        {
            string content = "upkeep " + Guid.NewGuid().ToString("N");
            OptionLog.OptionMsg("Test", content);
            // Assert.Single needs exactly one row, and the GUID in the content makes that hold
            // across runs. Joining with '|' and splitting yields the type and the time.
            var row = Assert.Single(Db.Rows<string>("select OptionType||'|'||OptionTime from OptionMessage where OptionMsg='" + content + "'")).Split('|');
            Assert.Equal("Test", row[0]);
            Assert.InRange(DateTime.ParseExact(row[1], "yyyy-MM-dd HH:mm:ss", null), DateTime.Now.AddMinutes(-1), DateTime.Now);
        }

        [Fact]
        public void Log4NetHelperWritesEveryLevelToTheDailyFile()
        {
            string id = Guid.NewGuid().ToString("N");
            Log4NetHelper.WriteInfoLog("info " + id);
            Log4NetHelper.WriteWarnLog("warn " + id);
            Log4NetHelper.WriteErrorLog("error " + id, new InvalidOperationException("boom " + id));
            string text;
            // FileShare.ReadWrite lets the log be read while the logger still has it open for
            // writing.
            using (var s = new FileStream(Path.Combine(ProgramFixture.Base, "log", DateTime.Now.ToString("yyyyMMdd") + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                text = new StreamReader(s).ReadToEnd();
            Assert.Contains("INFO  info " + id, text);
            Assert.Contains("WARN  warn " + id, text);
            Assert.Contains("ERROR error " + id, text);
            Assert.Contains("boom " + id, text);
        }

        [Fact]
        public void AddColumnAddsUploadStateToRecords()
        {
            Db.Exec("alter table RecordMessage drop column UploadState");
            // With the column dropped, the test expects Rows to return null, and after AddColumn
            // it expects a result again.
            Assert.Null(Db.Rows<int?>("select UploadState from RecordMessage"));
            UpdateOnlineLogical.AddColumn();
            Assert.NotNull(Db.Rows<int?>("select UploadState from RecordMessage"));
        }
    }
}
