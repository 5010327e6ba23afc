/*
 * Feeds JSON orders to RecvMQTTMsg as received messages and checks their effect in the database.
 * Because the work finishes on other threads, each check polls with ProgramFixture.Eventually for
 * up to 10 seconds. Each step waits for the one before it, since later orders act on the unit,
 * devices and user that earlier orders created.
 */
using System;
using System.IO;
using Logical;
using Model.db;
using Newtonsoft.Json;
using SqlDBHelper;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class MqttTests
    {
        private readonly ProgramFixture fx;

        public MqttTests(ProgramFixture fx) => this.fx = fx;

        private static string Send(object message) => MQTTMessageRecv.RecvMQTTMsg(JsonConvert.SerializeObject(message));

        /// <summary>
        /// Users are looked up by id within unit 901, and a visitor is looked up by its guid.
        /// </summary>
        private static UserMessage User(string id) => UserMessageLogical.GetUserByUid(id, "901");

        /// <summary>
        /// The caller's condition is appended after DtId=901, so "1=1" counts every device in that
        /// unit.
        /// </summary>
        private static int Devices(string where) =>
            new SqlConfig().GetInfoCounts("select count(*) from EquipmentMessage where DtId=901 and " + where);

        [Fact]
        public void EachOrderReachesItsHandler()
        {
            var unit = new { DtId = 901, BuildingNum = "9", UnitNum = "1", Control = "15", XqId = fx.XqId, DtType = "1" };
            Send(new { Order = "Unit_Add", model = unit });
            // The ?. covers polls made before the unit row exists, while GetUnit still returns
            // null.
            Assert.True(ProgramFixture.Eventually(() => UnitMessageLogical.GetUnit(901)?.UnitNum == "1"));
            Send(new { Order = "Unit_Update", model = new { DtId = 901, BuildingNum = "9", UnitNum = "2", DtType = "1" } });
            Assert.True(ProgramFixture.Eventually(() => UnitMessageLogical.GetUnit(901).UnitNum == "2"));

            // no address: removing the device resets no terminal
            Send(new { Order = "Equ_Add", data = new[] { new { DtId = 901, DtMacID = 91, IPAddress = "", EquipmentType = 2 } } });
            Assert.True(ProgramFixture.Eventually(() => Devices("DtMacID=91") == 1));
            Send(new { Order = "Equ_Update", data = new[] { new { DtId = 901, DtMacID = 92, IPAddress = "", EquipmentType = 2 } } });
            // The update replaces the DtMacID 91 row instead of adding a row: exactly one row
            // remains, now with 92.
            Assert.True(ProgramFixture.Eventually(() => Devices("DtMacID=92") == 1 && Devices("1=1") == 1));
            // Equ_Delete takes only the unit id and removes all of that unit's devices.
            Send(new { Order = "Equ_Delete", model = new { DtId = 901 } });
            Assert.True(ProgramFixture.Eventually(() => Devices("1=1") == 0));

            var user = new { UserId = 9001, True_Name = "Mqtt User", FaceUrl = "http://127.0.0.1:8080/photo/101.jpg", XqId = fx.XqId, DtId = 901,
                Lcqx = "2,3", ActiveDate = "2030-01-01 00:00:00", PassTime = "07:00,21:00", Call_Method = 0 };
            Send(new { Order = "User_Add", data = new[] { user } });
            Assert.True(ProgramFixture.Eventually(() => User("9001") != null));
            Send(new { Order = "Face_Add", data = new[] { new { UserId = 9001, DtId = 901, FaceUrl = "http://127.0.0.1:8080/photo/102.jpg" } } });
            Assert.True(ProgramFixture.Eventually(() => User("9001").FaceUrl.EndsWith("102.jpg")));
            Send(new { Order = "PassTime_Set", data = new[] { new { UserId = 9001, DtId = 901, XqId = fx.XqId, PassTime = "08:00,20:00" } } });
            // The PassTime "08:00,20:00" is split at the comma, and its first part becomes
            // ActiveTime_Star.
            Assert.True(ProgramFixture.Eventually(() => User("9001").ActiveTime_Star == "08:00"));
            Send(new { Order = "Time_Set", data = new[] { new { UserId = 9001, DtId = 901, XqId = fx.XqId, ActiveDate = "2031-01-01 00:00:00" } } });
            Assert.True(ProgramFixture.Eventually(() => User("9001").ActiveDate == "2031-01-01 00:00:00"));
            Send(new { Order = "User_Delete", data = new[] { new { UserId = 9001, XqId = fx.XqId, DtId = 901 } } });
            Assert.True(ProgramFixture.Eventually(() => User("9001") == null));

            var guid = "mqtt-visitor-0001";
            Send(new { Order = "VisitFace", model = new { VisiterGuid = guid, True_Name = "Guest", FaceUrl = user.FaceUrl, XqId = fx.XqId, DtId = 901,
                Lcqx = "2", ActiveDate = "2030-01-01", PassTime = "08:00,20:00" } });
            // A visitor is stored as a user keyed by its guid and marked with IsVisit 1.
            Assert.True(ProgramFixture.Eventually(() => User(guid)?.IsVisit == 1));

            Send(new { Order = "Unit_Delete", model = unit });
            Assert.True(ProgramFixture.Eventually(() => UnitMessageLogical.GetUnit(901) == null));
        }

        [Fact]
        public void MessageWithoutKnownOrderIsIgnoredAndFailuresAreLogged()
        {
            var user = new { UserId = 9002, True_Name = "Ignored", XqId = fx.XqId, DtId = 902, Lcqx = "2", ActiveDate = "2030-01-01", PassTime = "07:00,21:00" };
            // A message with no Order, or with an order that has no handler, returns an empty
            // string and stores nothing.
            Assert.Equal("", Send(new { data = new[] { user } }));
            Assert.Equal("", Send(new { Order = "User_Remove", data = new[] { user } }));
            // The JSON is cut off mid-object; it must be logged, not thrown out of RecvMQTTMsg.
            string bad = "{\"Order\":\"User_Add\",\"data\":[{\"True_Name\":\"" + Guid.NewGuid() + "\",";
            Assert.Equal("", MQTTMessageRecv.RecvMQTTMsg(bad));

            // The same fields under id 9004: its arrival shows that message handling still works
            // after the bad messages, and 9002 was never stored.
            Send(new { Order = "User_Add", data = new[] { new { UserId = 9004, user.True_Name, user.XqId, user.DtId, user.Lcqx, user.ActiveDate, user.PassTime } } });
            Assert.True(ProgramFixture.Eventually(() => UserMessageLogical.GetUserByUid("9004", "902") != null));
            Assert.Null(UserMessageLogical.GetUserByUid("9002", "902"));
            UserMessageLogical.DeleteUserMsg(9004, "902");

            // deletes whose unit has no community or unit row fail in their task: logged, the program goes on
            var sql = new SqlConfig();
            Send(new { Order = "Equ_Add", data = new[] { new { DtId = 903, DtMacID = 93, IPAddress = "127.0.0.9", EquipmentType = 2, OnlineStatus = 1 } } });
            Assert.True(ProgramFixture.Eventually(() => sql.GetInfoCounts("select count(*) from EquipmentMessage where DtId=903") == 1));
            Send(new { Order = "Unit_Delete", model = new { DtId = 903 } });
            Send(new { Order = "Equ_Delete", model = new { DtId = 903 } });
            string log = Path.Combine(ProgramFixture.Base, "log", DateTime.Now.ToString("yyyyMMdd") + ".log");
            // FileShare.ReadWrite lets the file be read while the logger still has it open for
            // writing.
            Func<string> text = () => { using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return reader.ReadToEnd(); };
            // This is checked without waiting, because the unreadable message is logged before
            // RecvMQTTMsg returns.
            Assert.Contains(bad, text());
            // Each failed delete logs its order name followed by a comma; the deletes run on other
            // threads, so this waits for both entries.
            Assert.True(ProgramFixture.Eventually(() => text().Contains("Unit_Delete,") && text().Contains("Equ_Delete,")));
            // Equ_Delete failed, so the device in unit 903 is removed directly.
            sql.UpdateSql("delete from EquipmentMessage where DtId=903");
        }
    }
}
