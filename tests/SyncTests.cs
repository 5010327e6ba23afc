/*
 * Tests how units, terminals and residents are downloaded from the platform and how a unit is
 * removed, and holds the Db helpers the other test files use for direct SQL. GetSyncData merges
 * platform data into the local tables, GetEquipmentMessage rebuilds units and terminals to match
 * the platform, and GetUserMsg downloads residents. The progress callbacks these raise are
 * recorded in order. Handlers attach to static events and are removed in finally so they do not
 * fire during later tests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DataFace;
using Logical;
using Model.db;
using Xunit;

namespace Tests
{
    internal static class Db
    {
        /// <summary>
        /// Runs on a new SqlConfig; tests join several statements with semicolons in one call.
        /// </summary>
        public static void Exec(string sql) => new SqlDBHelper.SqlConfig().UpdateSql(sql);

        public static List<T> Rows<T>(string sql) => new SqlDBHelper.SqlConfig().GetInfoList<T>(sql);

        /// <summary>
        /// Unit ids in ascending order joined by commas, for example "1,2,9".
        /// </summary>
        public static string Units() => string.Join(",", Rows<int>("select DtId from UnitMessage order by DtId"));

        /// <summary>
        /// Each terminal as address/kind/unit, sorted by address so the result compares directly
        /// with Platform.
        /// </summary>
        public static string Terminals() => string.Join(",", Rows<EquipmentMessage>("select * from EquipmentMessage order by IPAddress")
            .Select(e => e.IPAddress + "/" + e.EquipmentType + "/" + e.DtId));
    }

    [Collection("program")]
    public class SyncTests
    {
        private const string Platform = "127.0.0.2/1/1,127.0.0.3/1/2,127.0.0.4/2/1";
        private readonly ProgramFixture fx;

        public SyncTests(ProgramFixture fx) => this.fx = fx;

        [Fact]
        public void SyncDataAddsWhatIsMissingAndKeepsTheRest()
        {
            Db.Exec("delete from UnitMessage; delete from EquipmentMessage; delete from UserMessage where UserId in (101,102,103)");
            // A unit the platform does not report, added locally before the sync.
            UnitMessageLogical.InsertElevator(new UnitMessage { DtId = 9, BuildingNum = "9", UnitNum = "1", XqId = fx.XqId, DtType = "1" });
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            // The sync adds units 1 and 2 and keeps unit 9.
            Assert.Equal("1,2,9", Db.Units());
            Assert.Equal(Platform, Db.Terminals());
            var users = Db.Rows<UserMessage>("select * from UserMessage where UserId in (101,102,103) order by UserId");
            // 101 and 102 land on unit 1 and 103 on unit 2, and 102's name, floors, validity and
            // hours come from the platform.
            Assert.Equal(new[] { 1, 1, 2 }, users.Select(u => u.DtId));
            Assert.Equal("Li Na|1,8|2029-06-30 23:59:59|06:00|22:00",
                string.Join("|", users[1].True_Name, users[1].Lcqx, users[1].ActiveDate, users[1].ActiveTime_Star, users[1].ActiveTime_End));

            // One terminal is removed, another's key edited and resident 101 renamed before
            // syncing again.
            Db.Exec("delete from EquipmentMessage where IPAddress='127.0.0.3'; update EquipmentMessage set MacCode='K2' where IPAddress='127.0.0.2';"
                + "update UserMessage set True_Name='Old' where UserId=101");
            // The missing terminal comes back and the edited key K2 is kept, while 101's name is
            // overwritten with the platform's.
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            Assert.Equal("1,2,9", Db.Units());
            Assert.Equal(Platform, Db.Terminals());
            Assert.Equal("K2", EquipmentMessageLogical.GetEquipment("127.0.0.2", 1).MacCode);
            Assert.Equal(new[] { "Zhang Wei", "Li Na", "Wang Fang" },
                Db.Rows<string>("select True_Name from UserMessage where UserId in (101,102,103) order by UserId"));
        }

        [Fact]
        public void SyncDataPushesAStoredResidentsChangesToItsTerminal()
        {
            Residents.Online(fx);
            // The stored floors for 103 are changed and pushed to Unit2, so the terminal holds a
            // code that differs from the platform's.
            Db.Exec("update UserMessage set Lcqx='1' where UserId=103");
            UserMessageLogical.SyncUser(new List<UserMessage> { Residents.Row(103, 2) });
            string stale = Residents.Person(Residents.Unit2, "103").lcqx;
            // The sync restores the platform's floors and pushes them, so Unit2's code changes
            // again.
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            Assert.NotEqual(stale, Residents.Person(Residents.Unit2, "103").lcqx);
        }

        [Fact]
        public void EquipmentMessageRebuildsFromPlatformWithProgress()
        {
            Db.Exec("delete from UnitMessage; delete from EquipmentMessage");
            UnitMessageLogical.InsertElevator(new UnitMessage { DtId = 9, BuildingNum = "9", UnitNum = "1", XqId = fx.XqId, DtType = "1" });
            // A terminal on the local-only unit, plus one at an address the platform also reports.
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 9, IPAddress = "127.0.0.9", MacCode = "", EquipmentType = 1 });
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 1, IPAddress = "127.0.0.2", MacCode = "K2", EquipmentType = 1 });
            var events = new List<string>();
            EquipmentMessageLogical.EquipmentMsgCallBack count = n => events.Add("count " + n);
            EquipmentMessageLogical.EquipmentProssBarCallBack step = n => events.Add("step " + n);
            EquipmentMessageLogical.EquipmentFinishCallBack finish = () => events.Add("finish");
            EquipmentMessageLogical.EquipMentCallBack += count;
            EquipmentMessageLogical.EquipMentProssBar += step;
            EquipmentMessageLogical.EquipmentFinish += finish;
            try
            {
                EquipmentMessageLogical.GetEquipmentMessage(fx.XqInfo.xqId);
                // The known community raises count 3, steps 2 and 1, then finish. Unit 9 and its
                // terminal are gone, and both tables match the platform exactly.
                Assert.Equal(new[] { "count 3", "step 2", "step 1", "finish" }, events);
                Assert.Equal("1,2", Db.Units());
                Assert.Equal(Platform, Db.Terminals());

                events.Clear();
                // An unknown community raises count 10, step 10 and finish and leaves both tables
                // as they were.
                EquipmentMessageLogical.GetEquipmentMessage("9999");
                Assert.Equal(new[] { "count 10", "step 10", "finish" }, events);
                Assert.Equal("1,2", Db.Units());
                Assert.Equal(Platform, Db.Terminals());
            }
            finally
            {
                EquipmentMessageLogical.EquipMentCallBack -= count;
                EquipmentMessageLogical.EquipMentProssBar -= step;
                EquipmentMessageLogical.EquipmentFinish -= finish;
            }
        }

        [Fact]
        public void UnitDeleteResetsItsOnlineTerminalsAndDropsItsTerminalsAndResidents()
        {
            Db.Exec("delete from UnitMessage where DtId=9; delete from EquipmentMessage where DtId=9; delete from UserMessage where DtId=9");
            var unit = new UnitMessage { DtId = 9, BuildingNum = "9", UnitNum = "1", Control = "15", XqId = fx.XqId, DtType = "1" };
            Assert.True(UnitMessageLogical.InsertElevator(unit));
            unit.UnitNum = "2";
            // The unit number changes to 2, and CheckUnit then holds for the new values.
            Assert.True(UnitMessageLogical.UpdateElevator(unit));
            Assert.True(UnitMessageLogical.CheckUnit(9, "9", "2", "1"));
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 9, IPAddress = "127.0.0.3", MacCode = "", OnlineStatus = "1", EquipmentType = 1 });
            UserMessageLogical.InsertUserMsg(new UserMessage { UserId = 901, XqId = fx.XqId, DtId = 9, True_Name = "Nine" });
            // Person 901 is put on the online terminal of unit 9 with password 123456.
            Assert.True(FaceHelper.SetPerson("127.0.0.3", "123456", "901", "", "Nine").success);

            UnitMessageLogical.DeleteElevator(unit);
            Assert.Null(UnitMessageLogical.GetUnit(9));
            Assert.Empty(Db.Rows<int>("select Id from EquipmentMessage where DtId=9"));
            Assert.Empty(Db.Rows<int>("select Id from UserMessage where DtId=9"));
            Assert.False(FaceHelper.FindPerson("127.0.0.3", "", "901").success);
        }

        [Fact]
        public void UserMsgStoresPlatformResidentsPageByPage()
        {
            Db.Exec("delete from UserMessage where UserId in (101,102,103)");
            var events = new List<string>();
            UserMessageLogical.UserCountCallBack count = n => events.Add("count " + n);
            UserMessageLogical.UserStepCallBack step = n => events.Add("step " + n);
            UserMessageLogical.UserFinishCallBack finish = () => events.Add("finish");
            UserMessageLogical.UserCount += count;
            UserMessageLogical.UserStep += step;
            UserMessageLogical.UserFinish += finish;
            try
            {
                UserMessageLogical.GetUserMsg(fx.XqInfo.xqId);
            }
            finally
            {
                UserMessageLogical.UserCount -= count;
                UserMessageLogical.UserStep -= step;
                UserMessageLogical.UserFinish -= finish;
            }
            // The three platform residents are counted, stepped through and finished in one pass.
            Assert.Equal(new[] { "count 3", "step 3", "finish" }, events);
            var users = Db.Rows<UserMessage>("select * from UserMessage where UserId in (101,102,103) order by UserId");
            Assert.Equal(new[] { "Zhang Wei", "Li Na", "Wang Fang" }, users.Select(u => u.True_Name));
            Assert.Equal("2028-12-31 23:59:59|1,3,64|2|1001", string.Join("|", users[2].ActiveDate, users[2].Lcqx, users[2].DtId, users[2].XqId));
            // A second download over residents already stored updates them and returns.
            Assert.True(Task.Run(() => UserMessageLogical.GetUserMsg(fx.XqInfo.xqId)).Wait(10000));
            users = Db.Rows<UserMessage>("select * from UserMessage where UserId in (101,102,103) order by UserId");
            // Still one row per resident, now with the validity, hours and photo the platform
            // reports.
            Assert.Equal(new[] { 101, 102, 103 }, users.Select(u => u.UserId));
            Assert.Equal("2028-12-31 23:59:59|08:00|20:00|http://127.0.0.1:8080/photo/103.jpg",
                string.Join("|", users[2].ActiveDate, users[2].ActiveTime_Star, users[2].ActiveTime_End, users[2].FaceUrl));

            // Total counts all three residents while the list holds only 103; an unknown community
            // gives null.
            var page = UserMessageLogical.GetUserApi(fx.XqInfo.xqId, "2", "2");
            Assert.Equal(3, page.total);
            Assert.Equal(new[] { 103 }, page.list.Select(u => u.user_id));
            Assert.Null(UserMessageLogical.GetUserApi("9999"));
        }
    }
}
