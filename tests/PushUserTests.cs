/*
 * Tests that pushing residents, visitors and their changes lands them in the database and on both
 * terminal kinds: one is read through FaceHelper and the other through Face8_GetUserMessage.
 * Residents sets up the state. Online rebuilds units and terminals from the platform and binds
 * them, Resident builds a record, and the lookup helpers read it back from the database, a
 * terminal or the sync table. Heard listens to one terminal process's printed output, so a test
 * can check which requests that terminal received and answered. Tests that touch terminals call
 * Online first, because other tests in the collection leave terminals offline or moved to another
 * unit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DataFace;
using LibTools;
using Logical;
using Model;
using Model.db;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Arranges units, terminals and residents for the push and remove tests.
    /// </summary>
    internal static class Residents
    {
        /// <summary>
        /// Face3 and Unit2 are looked up as the first terminal kind and Face8 as the second. Face3
        /// and Face8 sit on unit 1 and Unit2 on unit 2, matching the Platform list in SyncTests.
        /// </summary>
        public const string Face3 = "127.0.0.2", Face8 = "127.0.0.4", Unit2 = "127.0.0.3", Photo = "http://127.0.0.1:8080/photo/101.jpg";

        /// <summary>
        /// Read again on each use from community 1001, the community every Resident belongs to; the
        /// FaceHelper lookups pass it to the terminals.
        /// </summary>
        public static string Pwd => CommunityLogical.GetCommunity(1001).XqPwd;

        /// <summary>
        /// Syncs units and terminals anew from the platform and binds every terminal online.
        /// </summary>
        public static void Online(ProgramFixture fx)
        {
            // Clearing both tables makes the sync recreate every row from the platform, which also
            // undoes ThirdTerminal's unit change and any OnlineStatus a previous test wrote.
            Db.Exec("delete from UnitMessage; delete from EquipmentMessage");
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
            // Each terminal is bound by the id of its freshly synced row; Face8 goes through the
            // second-kind call, with the key lowercased and the key suffixed with _1.
            EquipmentMessageLogical.UpdateEquipmentMac(Face3, Equipment(Face3).Id);
            EquipmentMessageLogical.UpdateEquipmentMac(Unit2, Equipment(Unit2).Id);
            EquipmentMessageLogical.UpdateEquipmentMacCode(ProgramFixture.Key4.ToLower(), ProgramFixture.Key4 + "_1", Equipment(Face8).Id);
        }

        /// <summary>
        /// Adds the second unit's terminal to the first unit, listed after its Face8 terminal.
        /// </summary>
        public static void ThirdTerminal() => Db.Exec("update EquipmentMessage set DtId=1 where IPAddress='" + Unit2 + "'");

        public static EquipmentMessage Equipment(string ip) => EquipmentMessageLogical.GetEquipment(ip, ip == Face8 ? 2 : 1);

        /// <summary>
        /// Every resident starts valid until 2030, with hours 07:00 to 21:00 and floors "2,3".
        /// Tests override dtid, floors or date to reach their cases, such as floors "1,x" that
        /// cannot be read or a 2020 date that has already passed.
        /// </summary>
        public static UserMessage Resident(int id, int dtid = 1, string lcqx = "2,3", string date = "2030-01-01 00:00:00") => new UserMessage
        {
            UserId = id, True_Name = "R" + id, FaceUrl = Photo, XqId = 1001, DtId = dtid, Lcqx = lcqx,
            ActiveDate = date, PassTime = "07:00,21:00", ActiveTime_Star = "07:00", ActiveTime_End = "21:00"
        };

        /// <summary>
        /// Returns the first person the terminal reports for id, or null when the call returns
        /// nothing or reports failure, so tests read null as absent from that terminal.
        /// </summary>
        public static DataFace.Model.Person Person(string ip, string id)
        {
            var r = FaceHelper.FindPerson(ip, Pwd, id);
            return r != null && r.success ? r.data.FirstOrDefault() : null;
        }

        /// <summary>
        /// A null response and an unsuccessful one both count as no face.
        /// </summary>
        public static bool HasFace(string ip, string id) => FaceHelper.FindFace(ip, Pwd, id)?.success == true;

        /// <summary>
        /// Null when the reply carries no data; the removal tests read that as absent from Face8.
        /// </summary>
        public static Model.Face.PersonInfo Face8Person(string id) => UserMessageLogical.Face8_GetUserMessage(Equipment(Face8), id).Data?.PersonInfo;

        /// <summary>
        /// Collapses the terminal's sync rows for the resident into their distinct statuses in
        /// ascending order. A full push therefore compares as 1,2,3 however many rows each status
        /// has, and a removed resident gives an empty list.
        /// </summary>
        public static List<int> Syncs(string ip, string id) =>
            EquipmentSyncMessageLogical.GetSyncList(Equipment(ip).Id.ToString(), id).Select(s => s.SyncStatus).Distinct().OrderBy(s => s).ToList();

        /// <summary>
        /// Looks the stored row up by resident id and unit, both passed as strings.
        /// </summary>
        public static UserMessage Row(int id, int dtid = 1) => UserMessageLogical.GetUserByUid(id.ToString(), dtid.ToString());

    }

    /// <summary>
    /// Collects what one terminal stand-in prints about the requests it receives.
    /// </summary>
    internal sealed class Heard : IDisposable
    {
        /// <summary>
        /// The process behind the terminal at the given address, taken from the fixture; its
        /// standard output is what this class records.
        /// </summary>
        private readonly Process process;
        /// <summary>
        /// Written on the output event's thread and read by Got, so both sides lock this list.
        /// </summary>
        private readonly List<string> lines = new List<string>();

        public Heard(ProgramFixture fx, string ip)
        {
            process = fx.Terminals[ip].Process;
            // Only lines printed after construction are recorded, so a Heard must exist before the
            // call it checks and be disposed so the handler does not outlive the test.
            process.OutputDataReceived += OnLine;
        }

        private void OnLine(object sender, DataReceivedEventArgs e)
        {
            // The output event passes null at end of stream; it is kept as an empty string so
            // Contains never sees null.
            lock (lines) lines.Add(e.Data ?? "");
        }

        /// <summary>
        /// The terminal received a request containing part and answered it with success.
        /// </summary>
        public bool Got(string part) => ProgramFixture.Eventually(() =>
        {
            lock (lines)
            {
                // For each line containing part, the first later line containing " -> " is taken
                // as that request's reply and must contain "success":true. A request with no reply
                // yet, or whose first reply failed, does not count.
                return lines.Select((l, i) => l.Contains(part) && lines.Skip(i + 1).FirstOrDefault(r => r.Contains(" -> "))?.Contains("\"success\":true") == true).Any(ok => ok);
            }
        });

        /// <summary>
        /// Detaches the handler only; the process belongs to the fixture and keeps running.
        /// </summary>
        public void Dispose() => process.OutputDataReceived -= OnLine;
    }

    /// <summary>
    /// Shares the program collection's fixture, so these tests do not run in parallel with the
    /// other classes in it and see the same database and terminals.
    /// </summary>
    [Collection("program")]
    public class PushUserTests
    {
        private readonly ProgramFixture fx;

        public PushUserTests(ProgramFixture fx) => this.fx = fx;

        [Fact]
        public void PullUserPutsResidentWithFloorCodeFaceValidityAndHoursOnBothKinds()
        {
            Residents.Online(fx);
            using (var heard = new Heard(fx, Residents.Face3))
            {
                // One PullUser call both stores and pushes. It is the source of the row, the floor
                // code, the face, the validity and hour requests, and three sync statuses on
                // Face3.
                UserMessageLogical.PullUser(new List<UserMessage> { Residents.Resident(7401) });

                Assert.Equal("R7401", Residents.Row(7401).True_Name);
                Assert.Equal("01000F060000000000000008", Residents.Person(Residents.Face3, "7401").lcqx);
                Assert.True(Residents.HasFace(Residents.Face3, "7401"));
                // Face3 must have printed both requests, for validity and for pass hours, each
                // followed by a successful reply.
                Assert.True(heard.Got("personId=7401 time=2030-01-01 00:00:00"));
                Assert.True(heard.Got("{\"personId\":\"7401\",\"passtime\":\"07:00,21:00\"}"));
                Assert.Equal(new List<int> { 1, 2, 3 }, Residents.Syncs(Residents.Face3, "7401"));
            }
            // Face8 is read through its own lookup. The hours appear joined by a dash, and
            // PersonData5 holds the same floor code Face3 got.
            var face8 = Residents.Face8Person("7401");
            Assert.Equal("2030-01-01 00:00:00", face8.EndTime);
            Assert.Equal("07:00-21:00", face8.PersonExtension.PersonData1);
            Assert.Equal("01000F060000000000000008", face8.PersonExtension.PersonData5);
        }

        [Fact]
        public void CommandLcqxCodesFloorsWithChecksumAndRejectsUnreadableFloors()
        {
            // An empty first argument gives the same code as "15", and floor 64 with last argument
            // 1 is accepted. The throwing cases show floors must be numbers from 1 to 64, so "x",
            // 0 and 65 all fail.
            Assert.Equal("01000F05000000000000000B", CommandLcqx.GetCommand("15", "1", "1,3", 0));
            Assert.Equal("01000F05000000000000000B", CommandLcqx.GetCommand("", "1", "1,3", 0));
            Assert.Equal("01010F00000000000000808F", CommandLcqx.GetCommand("15", "1", "64", 1));
            Assert.ThrowsAny<Exception>(() => CommandLcqx.GetCommand("15", "1", "1,x", 0));
            Assert.ThrowsAny<Exception>(() => CommandLcqx.GetCommand("15", "1", "0", 0));
            Assert.ThrowsAny<Exception>(() => CommandLcqx.GetCommand("15", "1", "65", 0));
        }

        [Fact]
        public void BatchPushesToOneTerminalSkipResidentWhoseFloorsCannotBeRead()
        {
            Residents.Online(fx);
            // Both residents go on unit 2, Unit2's unit; 7412's floor list "1,x" is one that
            // CommandLcqx rejects.
            UserMessageLogical.InsertUserMsg(Residents.Resident(7411, 2, "4"));
            UserMessageLogical.InsertUserMsg(Residents.Resident(7412, 2, "1,x"));
            // Addressed to Unit2 alone, with its password and equipment id; the user only names
            // the community and unit whose residents are sent.
            var pull = new PullUserMessge
            {
                IP = Residents.Unit2, Pwd = Residents.Pwd, EquipmentID = Residents.Equipment(Residents.Unit2).Id.ToString(),
                User = new UserMessage { XqId = 1001, DtId = 2 }
            };
            using (var heard = new Heard(fx, Residents.Unit2))
            {
                // People, faces and options go out in three passes. 7411 passes through all three,
                // while 7412 is skipped without stopping the batch.
                UserMessageLogical.PullUsers(pull);
                UserMessageLogical.PULLFaces(pull);
                UserMessageLogical.PullUserOption(pull);

                Assert.Equal("01000F080000000000000006", Residents.Person(Residents.Unit2, "7411").lcqx);
                Assert.True(Residents.HasFace(Residents.Unit2, "7411"));
                Assert.True(heard.Got("personId=7411 time=2030-01-01 00:00:00"));
                Assert.True(heard.Got("{\"personId\":\"7411\",\"passtime\":\"07:00,21:00\"}"));
                Assert.Equal(new List<int> { 1, 2, 3 }, Residents.Syncs(Residents.Unit2, "7411"));
                // The unreadable floors keep 7412 off the terminal entirely.
                Assert.Null(Residents.Person(Residents.Unit2, "7412"));
            }

            // The same split on the second kind: the listed users go to Face8, which gets 7413 but
            // not 7414.
            UserMessageLogical.InitPullUsers(new PullUserMessge
            {
                Equipment = Residents.Equipment(Residents.Face8),
                Users = new List<UserMessage> { Residents.Resident(7413, 1, "4"), Residents.Resident(7414, 1, "1,x") }
            });
            Assert.Equal("01000F080000000000000006", Residents.Face8Person("7413").PersonExtension.PersonData5);
            Assert.Null(Residents.Face8Person("7414"));
            Db.Exec("delete from UserMessage where UserId in (7411,7412)");
        }

        [Fact]
        public void SyncUserPushesStoredResidentAndPullFaceStoresAndPushesNewPhoto()
        {
            Residents.Online(fx);
            // The row is stored first; SyncUser then puts it on Face3 and Face8.
            UserMessageLogical.InsertUserMsg(Residents.Resident(7421));
            UserMessageLogical.SyncUser(new List<UserMessage> { Residents.Resident(7421) });
            Assert.Equal("01000F060000000000000008", Residents.Person(Residents.Face3, "7421").lcqx);
            Assert.True(Residents.HasFace(Residents.Face3, "7421"));
            Assert.Equal("2030-01-01 00:00:00", Residents.Face8Person("7421").EndTime);

            string photo = "http://127.0.0.1:8080/photo/102.jpg";
            using (var heard = new Heard(fx, Residents.Face3))
            {
                // The change carries only id, unit and photo. PULLFace writes the new URL into the
                // stored row and sends Face3 a face update carrying the community password.
                UserMessageLogical.PULLFace(new List<UserMessage> { new UserMessage { UserId = 7421, DtId = 1, FaceUrl = photo } });
                Assert.Equal(photo, Residents.Row(7421).FaceUrl);
                Assert.True(heard.Got("/face/update pass=" + Residents.Pwd + " personId=7421"));
            }
        }

        [Fact]
        public void PullVisiterStoresVisitorAndPutsItOnBothKindsByGuid()
        {
            Residents.Online(fx);
            // A visitor has user id 0 and is told apart by a 32-digit hex guid without hyphens,
            // which every lookup below uses as the person id.
            var visitor = Residents.Resident(0);
            visitor.VisiterGuid = Guid.NewGuid().ToString("N");
            visitor.True_Name = "Guest";
            UserMessageLogical.PullVisiter(visitor);

            // Stored with IsVisit 1; the name on Face3 is the visitor's name behind a prefix.
            Assert.Equal(1, UserMessageLogical.GetUsers(visitor.VisiterGuid, "1").Single().IsVisit);
            Assert.Equal("访客:Guest", Residents.Person(Residents.Face3, visitor.VisiterGuid).name);
            Assert.True(Residents.HasFace(Residents.Face3, visitor.VisiterGuid));
            Assert.Equal("2030-01-01 00:00:00", Residents.Face8Person(visitor.VisiterGuid).EndTime);
        }

        [Fact]
        public void SetUserPermissionsStoresAndPushesNewValidity()
        {
            Residents.Online(fx);
            // Pushed first, so SetUserPermissions changes a resident already on the terminals.
            UserMessageLogical.PullUser(new List<UserMessage> { Residents.Resident(7441) });
            var changed = Residents.Resident(7441, date: "2031-06-30 00:00:00");
            using (var heard = new Heard(fx, Residents.Face3))
            {
                // Only the validity date differs from what was pushed; the row and both terminal
                // kinds take the new date.
                UserMessageLogical.SetUserPermissions(new List<UserMessage> { changed });
                Assert.Equal("2031-06-30 00:00:00", Residents.Row(7441).ActiveDate);
                Assert.True(heard.Got("personId=7441 time=2031-06-30 00:00:00"));
            }
            Assert.Equal("2031-06-30 00:00:00", Residents.Face8Person("7441").EndTime);

            // A stored resident not yet on the terminals is added with its floor code.
            UserMessageLogical.InsertUserMsg(Residents.Resident(7442));
            UserMessageLogical.SetUserPermissions(new List<UserMessage> { Residents.Resident(7442, date: "2031-06-30 00:00:00") });
            Assert.Equal("01000F060000000000000008", Residents.Person(Residents.Face3, "7442").lcqx);
        }

        [Fact]
        public void SetUserPassTimeAddsMissingResidentThenResendsOnlyHours()
        {
            Residents.Online(fx);
            UserMessageLogical.InsertUserMsg(Residents.Resident(7451));
            // Two rounds: the first finds the stored resident missing from the terminals and adds
            // it, and the second only resends hours. The floor code and face checked after the
            // loop come from the first round.
            foreach (var hours in new[] { "08:00,20:00", "09:00,18:00" })
            {
                var changed = Residents.Resident(7451);
                changed.PassTime = hours;
                using (var heard = new Heard(fx, Residents.Face3))
                {
                    UserMessageLogical.SetUserPassTime(new List<UserMessage> { changed });
                    Assert.True(heard.Got("{\"personId\":\"7451\",\"passtime\":\"" + hours + "\"}"));
                }
                // The stored end time is the part after the comma, and Face8 holds the pair joined
                // by a dash. For "09:00,18:00" that gives "18:00" and "09:00-18:00".
                Assert.Equal(hours.Split(',')[1], Residents.Row(7451).ActiveTime_End);
                Assert.Equal(hours.Replace(',', '-'), Residents.Face8Person("7451").PersonExtension.PersonData1);
            }
            Assert.Equal("01000F060000000000000008", Residents.Person(Residents.Face3, "7451").lcqx);
            Assert.True(Residents.HasFace(Residents.Face3, "7451"));
        }
    }
}
