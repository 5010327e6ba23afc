/*
 * Tests the setup, binding and reset calls against the terminals that the shared fixture exposes
 * at loopback addresses. The community password is read once in the constructor and used for every
 * call that needs one. All four tests act on the same terminals and database tables. So each test
 * first puts what it needs into a known state, for example by deleting a person or setting the
 * password, and some tests end by resetting the terminal.
 */
using System.Collections.Generic;
using DataFace;
using FaceEnum;
using Logical;
using Model;
using Model.db;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Being in the "program" collection makes xUnit run these tests one at a time with the other
    /// classes in that collection. It also gives them the same ProgramFixture instance, which
    /// matters because they all change the same terminals and tables.
    /// </summary>
    [Collection("program")]
    public class TerminalTests
    {
        private readonly ProgramFixture fx;
        private readonly string pwd;

        public TerminalTests(ProgramFixture fx)
        {
            this.fx = fx;
            // The community record for the fixture's XqId supplies the terminal password.
            pwd = CommunityLogical.GetCommunity(fx.XqId).XqPwd;
        }

        [Fact]
        public void SetupCallsReachTheTerminal()
        {
            const string ip = "127.0.0.3";
            Assert.Equal(ProgramFixture.Key3, InitEquipmentLogical.GetDeviceSNCode(ip));
            Assert.True(InitEquipmentLogical.CheckEquipmentWifiMod(ip));
            Assert.True(InitEquipmentLogical.SetPassWord(ip, pwd).success);
            // The wrong password is rejected only after SetPassWord above has set pwd, so this
            // order is needed for both restart checks to mean anything.
            Assert.False(InitEquipmentLogical.ReStarEqu(ip, "wrong"));
            Assert.True(InitEquipmentLogical.ReStarEqu(ip, pwd));
            Assert.True(InitEquipmentLogical.SetWifi(ip, pwd, "192.168.1.20", "192.168.1.1", "8.8.8.8", "secret", "home"));
            Assert.True(InitEquipmentLogical.setNetInfo(ip, pwd, "192.168.1.21", "255.255.255.0", "192.168.1.1", "8.8.8.8"));
            Assert.True(InitEquipmentLogical.SetConfig(ip, pwd, new EquipmentCofing { companyName = "Garden Court", identifyScores = 80 }));
            Assert.True(InitEquipmentLogical.SetHeart(ip, pwd, ProgramFixture.HostIp, ListenerTypeEnum.设备心跳));
            Assert.True(InitEquipmentLogical.SetHeart(ip, pwd, ProgramFixture.HostIp, ListenerTypeEnum.通行记录));

            // The person is deleted first so that AddUser does not meet a leftover 9401 from an
            // earlier run. The result is not asserted because the person may not exist.
            FaceHelper.DeletePerson(ip, pwd, "9401");
            Assert.True(InitEquipmentLogical.AddUser(ip, pwd, "9401", "AB01", "Setup One").success);
            Assert.True(InitEquipmentLogical.UpdateUsers(ip, pwd, "9401", "CD02", "Setup Two").success);
            // Reading the person back shows that UpdateUsers replaced both lcqx and name for the
            // same id.
            var person = FaceHelper.FindPerson(ip, pwd, "9401").data[0];
            Assert.Equal("CD02", person.lcqx);
            Assert.Equal("Setup Two", person.name);
            // A terminal reset removes people from the device, as the next test's last assertion
            // shows, so nothing added here reaches other tests.
            EquipmentMessageLogical.ResetEquipment(ip, pwd);
        }

        [Fact]
        public void BindingStoresTheKeyAndResetUnbinds()
        {
            const string ip = "127.0.0.3";
            // Sync is run before the lookup by address and type 1, so the community's equipment
            // rows are present.
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            int id = EquipmentMessageLogical.GetEquipment(ip, 1).Id;
            // The assertions below show what binding stores: the key the terminal reports as
            // MacCode, OnlineStatus "1" and InitStatus 2.
            Assert.True(EquipmentMessageLogical.UpdateEquipmentMac(ip, id));
            var equ = EquipmentMessageLogical.GetEquipment(id);
            Assert.Equal(ProgramFixture.Key3, equ.MacCode);
            Assert.Equal("1", equ.OnlineStatus);
            Assert.Equal(2, equ.InitStatus);
            Assert.True(EquipmentMessageLogical.UpdateInitStep(id, 3));
            Assert.Equal(3, EquipmentMessageLogical.GetEquipment(id).InitStatus);

            // This overload takes the database id and only changes the stored row, clearing
            // MacCode and setting OnlineStatus to "0". The address-and-password overload below
            // acts on the terminal itself.
            EquipmentMessageLogical.ResetEquipment(id);
            equ = EquipmentMessageLogical.GetEquipment(id);
            Assert.Equal("", equ.MacCode);
            Assert.Equal("0", equ.OnlineStatus);

            InitEquipmentLogical.SetPassWord(ip, pwd);
            InitEquipmentLogical.AddUser(ip, pwd, "9402", "AB01", "Reset Me");
            EquipmentMessageLogical.ResetEquipment(ip, pwd);
            Assert.False(FaceHelper.FindPerson(ip, pwd, "9402").success);
        }

        [Fact]
        public void UpdateResetsOnlyTheTerminalsNoLongerListed()
        {
            const string ip = "127.0.0.3";
            // The rows for DtId 9 are removed so the test starts clean, and the same statement at
            // the end cleans up.
            Db.Exec("delete from UnitMessage where DtId=9; delete from EquipmentMessage where DtId=9");
            UnitMessageLogical.InsertElevator(new UnitMessage { DtId = 9, BuildingNum = "9", UnitNum = "1", Control = "15", XqId = fx.XqId, DtType = "1" });
            InitEquipmentLogical.SetPassWord(ip, pwd);
            InitEquipmentLogical.AddUser(ip, pwd, "9403", "AB01", "Kept");
            var kept = new List<EquipmentMessage> { new EquipmentMessage { DtId = 9, IPAddress = ip, MacCode = "", EquipmentType = 1 } };
            EquipmentMessageLogical.UpdateEquipments(kept);
            // A second update with an unchanged list must leave the terminal alone, so person 9403
            // is still found.
            EquipmentMessageLogical.UpdateEquipments(kept);
            Assert.True(FaceHelper.FindPerson(ip, pwd, "9403").success);

            EquipmentMessageLogical.UpdateEquipments(new List<EquipmentMessage> { new EquipmentMessage { DtId = 9, IPAddress = "127.0.0.9", MacCode = "", EquipmentType = 1 } });
            Assert.False(FaceHelper.FindPerson(ip, pwd, "9403").success);
            Db.Exec("delete from UnitMessage where DtId=9; delete from EquipmentMessage where DtId=9");
        }

        [Fact]
        public void Face8AccountWifiAndCommands()
        {
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            int id = EquipmentMessageLogical.GetEquipment("127.0.0.4", 2).Id;
            EquipmentMessageLogical.UpdateEquipmentMacCode(ProgramFixture.Key4.ToLower(), ProgramFixture.Key4 + "_1", id);
            Assert.True(EquipmentMessageLogical.SaveEquipmentUserName(id, "admin", "face8pw"));
            Assert.True(EquipmentMessageLogical.UpdateEquipmentWifi(id, "8.8.8.8", "192.168.1.1", "wifipw", "home"));
            var equ = EquipmentMessageLogical.GetEquipment(id);
            // Comparing arrays checks all six stored fields in one assertion.
            Assert.Equal(new[] { "admin", "face8pw", "8.8.8.8", "192.168.1.1", "wifipw", "home" },
                new[] { equ.UserName, equ.PassWord, equ.DNS, equ.Gateway, equ.Pwd, equ.SSID });

            var info = EquipmentMessageLogical.GetDeviceInfo(equ, equ.UserName, equ.PassWord);
            Assert.Equal(1, info.Code);
            // A Code of 1 together with Key4 in the data shows the reply came from the bound
            // terminal.
            Assert.Contains(ProgramFixture.Key4, info.Data.ToString());
            Assert.Equal(1, EquipmentMessageLogical.SetFaceIO(id, 3).Code);
            Assert.Equal(1, EquipmentMessageLogical.ReStarFace8(id).Code);
        }
    }
}
