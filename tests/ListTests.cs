/*
 * Checks the paged user and device queries against the program's database. For each query the
 * count and the pages must agree, and each filter must narrow both. Each test works only in its
 * own unit id, so rows from other tests do not enter its counts.
 */
using System.Linq;
using Logical;
using Model.db;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class ListTests
    {
        private readonly ProgramFixture fx;

        public ListTests(ProgramFixture fx) => this.fx = fx;

        [Fact]
        public void UsersByPageListsUnitResidentsNotMarkedAndCountAgrees()
        {
            Db.Exec("delete from UnitMessage where DtId=77; delete from UserMessage where DtId=77");
            UnitMessageLogical.InsertElevator(new UnitMessage { DtId = 77, BuildingNum = "7", UnitNum = "7", XqId = fx.XqId, DtType = "1" });
            string[] names = { "Pg Ann", "Pg Bob", "Pg Bea", "Pg Bo pending", "Pg Bo pushed" };
            for (int i = 0; i < names.Length; i++)
                UserMessageLogical.InsertUserMsg(new UserMessage { UserId = 7701 + i, XqId = fx.XqId, DtId = 77, True_Name = names[i] });
            // 7702 gets State 0, 7704 State 1 and 7705 State 2; 7701 and 7703 keep whatever State
            // the insert gives them.
            Db.Exec("update UserMessage set State=0 where UserId=7702; update UserMessage set State=1 where UserId=7704; update UserMessage set State=2 where UserId=7705");

            // Three residents are counted, 7701, 7702 and 7703, so the State 1 and State 2 rows
            // are left out while State 0 and the inserted default are kept.
            Assert.Equal(3, UserMessageLogical.GetUsersCount("77"));
            var first = UserMessageLogical.GetUsersByPage(1, 2, "77");
            var second = UserMessageLogical.GetUsersByPage(2, 2, "77");
            Assert.Equal(2, first.Count);
            // Two pages of two hold the three ids with none repeated; order within the pages is
            // not asserted, hence the sort.
            Assert.Equal(new[] { "7701", "7702", "7703" }, first.Concat(second).Select(u => u.UserId).OrderBy(u => u));
            // Unit is BuildingNum and UnitNum joined by a dash.
            Assert.All(first, u => Assert.Equal("7-7", u.Unit));

            Assert.Equal(2, UserMessageLogical.GetUsersCount("77", "B"));
            // The name filter matches anywhere in the name, since "Pg Bob" does not start with B;
            // the two "Pg Bo" rows also match but are dropped because of their State.
            Assert.Equal(new[] { "Pg Bea", "Pg Bob" }, UserMessageLogical.GetUsersByPage(1, 10, "77", "B").Select(u => u.True_Name).OrderBy(n => n));
        }

        [Fact]
        public void EquipmentsByPageFiltersAndCountAgrees()
        {
            Db.Exec("delete from UnitMessage where DtId=78; delete from EquipmentMessage where DtId=78");
            UnitMessageLogical.InsertElevator(new UnitMessage { DtId = 78, BuildingNum = "7", UnitNum = "8", XqId = fx.XqId, DtType = "1" });
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 78, IPAddress = "127.0.8.1", MacCode = "", OnlineStatus = "1", EquipmentType = 1 });
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 78, IPAddress = "127.0.8.2", MacCode = "", OnlineStatus = "0", EquipmentType = 2 });
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 78, IPAddress = "", MacCode = "", OnlineStatus = "1", EquipmentType = 1 });

            // The device with an empty IPAddress is not counted, which leaves two.
            Assert.Equal(2, EquipmentMessageLogical.GetEquipmentsCount("78"));
            var first = EquipmentMessageLogical.GetEquipments(1, 1, "78");
            var second = EquipmentMessageLogical.GetEquipments(2, 1, "78");
            Assert.Single(first);
            Assert.Equal(new[] { "127.0.8.1", "127.0.8.2" }, first.Concat(second).Select(e => e.IPAddress).OrderBy(ip => ip));
            Assert.Equal("7-8", first[0].UnitName);

            // An empty string means no filter: here only OnlineStatus 1 applies, and in the next
            // check only EquipmentType 2.
            Assert.Equal(1, EquipmentMessageLogical.GetEquipmentsCount("78", "", "1"));
            Assert.Equal("127.0.8.1", EquipmentMessageLogical.GetEquipments(1, 10, "78", "", "1").Single().IPAddress);
            Assert.Equal(1, EquipmentMessageLogical.GetEquipmentsCount("78", "", "", 2));
            Assert.Equal("127.0.8.2", EquipmentMessageLogical.GetEquipments(1, 10, "78", "", "", 2).Single().IPAddress);
            // With no unit id, the IP filter searches every unit.
            Assert.Equal(1, EquipmentMessageLogical.GetEquipmentsCount("", "127.0.8.2"));
        }

        [Fact]
        public void EquipmentTypeSaysWhichKindsAreStored()
        {
            Db.Exec("delete from EquipmentMessage");
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 1, IPAddress = "127.0.0.2", MacCode = "", EquipmentType = 1 });
            // The expected string differs for type 1 alone, for types 1 and 2 together, and for
            // type 2 alone.
            Assert.Equal("3", EquipmentMessageLogical.GetEquipmentType());
            EquipmentMessageLogical.InsertEquipmentMsg(new EquipmentMessage { DtId = 1, IPAddress = "127.0.0.4", MacCode = "", EquipmentType = 2 });
            Assert.Equal("B", EquipmentMessageLogical.GetEquipmentType());
            Db.Exec("delete from EquipmentMessage where EquipmentType=1");
            Assert.Equal("8", EquipmentMessageLogical.GetEquipmentType());
        }
    }
}
