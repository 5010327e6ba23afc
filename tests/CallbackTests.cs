/*
 * Integration tests that drive the program's terminal-facing endpoints over real HTTP: the
 * heartbeat and access-record callbacks on port 3300, the Face8 register, keepalive and
 * captureinfo calls on port 8011, and a bare HttpListenerHelper on port 3301. Each test prepares
 * rows through the logical classes or raw SQL through SqlConfig, sends requests, then checks the
 * EquipmentMessage or RecordMessage rows. The constructor runs before every test: it reads the
 * community password, which is used as the terminal password, and calls GetSyncData. Terminal
 * times are milliseconds counted from local 1970-01-01 08:00, as Epoch8 defines.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using FaceEnum;
using Logical;
using Model;
using Model.db;
using Model.Face;
using Newtonsoft.Json;
using SqlDBHelper;
using Xunit;

namespace Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another, not in parallel. These tests share
    /// terminals, the fixture and database rows.
    /// </summary>
    [Collection("program")]
    public class CallbackTests
    {
        /// <summary>
        /// Base for terminal time values. For example, a local time of 1970-01-01 08:00:01 becomes
        /// 1000.
        /// </summary>
        private static readonly DateTime Epoch8 = new DateTime(1970, 1, 1, 8, 0, 0);
        private readonly ProgramFixture fx;
        private readonly string pwd;

        public CallbackTests(ProgramFixture fx)
        {
            this.fx = fx;
            // The value is discarded, so only the act of reading the property matters here.
            _ = fx.Listener;
            pwd = CommunityLogical.GetCommunity(fx.XqId).XqPwd;
            EquipmentMessageLogical.GetSyncData(fx.XqInfo.xqId);
        }

        private static string Post(string path, string body = "")
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
                return client.UploadString("http://" + ProgramFixture.HostIp + path, body);
        }

        /// <summary>
        /// Returns the HTTP status even for error replies, by reading it from the WebException.
        /// Returns 0 when no response arrived, for example on the 5-second timeout.
        /// </summary>
        private static int Status(string url)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = "POST";
            req.ContentLength = 0;
            req.Timeout = 5000;
            try { using (var r = (HttpWebResponse)req.GetResponse()) return (int)r.StatusCode; }
            catch (WebException e) { return e.Response == null ? 0 : (int)((HttpWebResponse)e.Response).StatusCode; }
        }

        /// <summary>
        /// The request name is the path plus "Request", so "register" is sent as "registerRequest"
        /// to ":8011/register/". TimeStamp is left at its default.
        /// </summary>
        private static FaceAPI<T> Face8<T, R>(string path, R data, string session = null) =>
            JsonConvert.DeserializeObject<FaceAPI<T>>(Post(":8011/" + path + "/", JsonConvert.SerializeObject(
                new FaceAPI<R> { Name = path + "Request", UUID = ProgramFixture.Key4, Session = session, Data = data })));

        /// <summary>
        /// Passing another mac, such as "unknown", lets a keepalive report a device the program
        /// does not know.
        /// </summary>
        private static DeviceInfo Device4(string mac = ProgramFixture.Key4) =>
            new DeviceInfo { DeviceUUID = ProgramFixture.Key4, DeviceMac = mac, DeviceIP = "127.0.0.4" };

        public static List<RecordMessage> Records(string userId) =>
            new SqlConfig().GetInfoList<RecordMessage>("select * from RecordMessage where UserID=@userId", new { userId });

        /// <summary>
        /// Deleting first means a rerun replaces the resident instead of adding a duplicate.
        /// ActiveDate decides the outcome: the captureinfo test expects no record for a resident
        /// whose date is 2020-01-01.
        /// </summary>
        public static void AddResident(int userId, int dtId, string activeDate, string name = "Resident")
        {
            UserMessageLogical.DeleteUserMsg(userId, dtId.ToString());
            UserMessageLogical.InsertUserMsg(new UserMessage { UserId = userId, True_Name = name, XqId = 1001, DtId = dtId,
                Lcqx = "2", ActiveDate = activeDate, ActiveTime_Star = "00:00", ActiveTime_End = "23:59:59" });
        }

        private int Bind(string ip)
        {
            int id = EquipmentMessageLogical.GetEquipment(ip, 1).Id;
            InitEquipmentLogical.SetPassWord(ip, pwd);
            EquipmentMessageLogical.UpdateEquipmentMac(ip, id);
            return id;
        }

        /// <summary>
        /// OnlineStatus and UpdateTime are cleared first, so the assertions can only pass if the
        /// heartbeat itself set them.
        /// </summary>
        [Fact]
        public void HeartbeatMarksTerminalOnline()
        {
            int id = Bind("127.0.0.2");
            new SqlConfig().UpdateSql("update EquipmentMessage set OnlineStatus=0,UpdateTime=NULL where Id=" + id);
            long time = (long)(DateTime.Now - Epoch8).TotalMilliseconds;
            Assert.Contains("\"success\":true", Post(":3300/Heart?deviceKey=" + ProgramFixture.Key2 + "&time=" + time + "&ip=127.0.0.2"));
            var equ = EquipmentMessageLogical.GetEquipment(id);
            Assert.Equal("1", equ.OnlineStatus);
            Assert.NotNull(equ.UpdateTime);
        }

        [Fact]
        public void AccessRecordIsStoredOnceWithinFiveSecondsAndUploaded()
        {
            Bind("127.0.0.2");
            AddResident(9201, 1, "2030-01-01 00:00:00");
            new SqlConfig().UpdateSql("delete from RecordMessage where UserID='9201'");
            // The terminal must be told the callback address before Recognise, or the stub posts
            // nothing.
            Assert.True(InitEquipmentLogical.SetHeart("127.0.0.2", pwd, ProgramFixture.HostIp, ListenerTypeEnum.通行记录));
            fx.Terminals["127.0.0.2"].Recognise("9201");
            Assert.True(ProgramFixture.Eventually(() => Records("9201").Count == 1 && Records("9201")[0].UploadState == 1));

            // Time is taken from the stored RecordTime, not the recognition moment, so the offsets
            // below are measured against what the program saved.
            long time = (long)(Convert.ToDateTime(Records("9201")[0].RecordTime) - Epoch8).TotalMilliseconds;
            string record = ":3300/Record?deviceKey=" + ProgramFixture.Key2 + "&personId=9201&time=";
            // At T+3000 the post is within 5 seconds of the stored record T, so no row is added.
            // At T+6000 it falls outside that window and a second row appears.
            Post(record + (time + 3000));
            Assert.Single(Records("9201"));
            Post(record + (time + 6000));
            Assert.Equal(2, Records("9201").Count);
            UserMessageLogical.DeleteUserMsg(9201, "1");
            EquipmentMessageLogical.ResetEquipment("127.0.0.2", pwd);
        }

        [Fact]
        public void Face8RegisterKeepaliveAndCaptureinfo()
        {
            var reg = Face8<RegisterReplay, RegisterModel>("register", new RegisterModel { DeviceInfo = Device4(), HTTPVersion = "1.0" });
            Assert.Equal(1, reg.Code);
            var equ = EquipmentMessageLogical.GetEquipment("127.0.0.4", 2);
            Assert.Equal(ProgramFixture.Key4.ToLower(), equ.MacCode);
            // The session is expected to start with the device key and "_".
            Assert.StartsWith(ProgramFixture.Key4 + "_", equ.Session);
            Assert.Equal("1", equ.OnlineStatus);
            Assert.Equal(1, Face8<object, HeartBeatModel>("keepalive", new HeartBeatModel { DeviceInfo = Device4() }, reg.Data.Session).Code);
            // The same session with an unknown DeviceMac must be refused with Code 0.
            Assert.Equal(0, Face8<object, HeartBeatModel>("keepalive", new HeartBeatModel { DeviceInfo = Device4("unknown") }, reg.Data.Session).Code);

            AddResident(9202, 1, "2030-01-01 00:00:00");
            AddResident(9203, 1, "2020-01-01 00:00:00");
            new SqlConfig().UpdateSql("delete from RecordMessage where UserID in ('9202','9203')");
            // The whole RecordMessage table is counted, so any row stored by the next two captures
            // would show up.
            int all = new SqlConfig().GetInfoCounts("select count(*) from RecordMessage");
            Func<string, FaceAPI<object>> capture = person => Face8<object, CaptureInfoRequest>("captureinfo", new CaptureInfoRequest
            {
                DeviceInfo = Device4(),
                CaptureInfo = new CaptureInfo { SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") },
                CompareInfo = new CompareInfo { PersonInfo = person == null ? null : new PersonInfo { PersonId = person } }
            }, reg.Data.Session);
            // A capture with no PersonInfo, and one for the expired resident 9203, must both
            // answer Code 1 yet store nothing.
            Assert.Equal(1, capture(null).Code);
            Assert.Equal(1, capture("9203").Code);
            UserMessageLogical.DeleteUserMsg(9203, "1");
            Assert.Equal(all, new SqlConfig().GetInfoCounts("select count(*) from RecordMessage"));
            Assert.Equal(1, capture("9202").Code);
            // The row is expected to carry the lowercased device key as MacCode and to be marked
            // uploaded.
            var row = Assert.Single(Records("9202"));
            Assert.Equal(ProgramFixture.Key4.ToLower(), row.MacCode);
            Assert.Equal(1, row.UploadState);
            UserMessageLogical.DeleteUserMsg(9202, "1");
        }

        [Fact]
        public void RecordOfNonResidentIsStoredAndUnknownTerminalIsAnswered()
        {
            Bind("127.0.0.2");
            new SqlConfig().UpdateSql("delete from RecordMessage where UserID='9204'");
            long time = (long)(DateTime.Now - Epoch8).TotalMilliseconds;
            string record = "http://" + ProgramFixture.HostIp + ":3300/Record?personId=9204&time=" + time + "&deviceKey=";
            // Person 9204 is not added as a resident, yet the record is still expected to be
            // stored. An unknown deviceKey must get status 500.
            Assert.Equal(200, Status(record + ProgramFixture.Key2));
            Assert.Equal(1, Assert.Single(Records("9204")).UploadState);
            Assert.Equal(500, Status(record + "unknown"));
            EquipmentMessageLogical.ResetEquipment("127.0.0.2", pwd);
        }

        [Fact]
        public void ListenerOutlivesAbortedClientAndTellsWhyItCannotStart()
        {
            var helper = new HttpListenerHelper(new[] { "http://" + ProgramFixture.HostIp + ":3301/bare/" });
            helper.Start();
            for (int i = 0; i < 3; i++)
                using (var client = new TcpClient(ProgramFixture.HostIp, 3301))
                {
                    byte[] request = Encoding.ASCII.GetBytes("POST /bare/ HTTP/1.1\r\nHost: " + ProgramFixture.HostIp + "\r\nContent-Length: 0\r\n\r\n");
                    client.GetStream().Write(request, 0, request.Length);
                    // Linger on with a zero timeout makes disposing the client reset the
                    // connection instead of closing it normally. The listener therefore sees three
                    // aborted requests.
                    client.LingerState = new LingerOption(true, 0);
                }
            // The pause gives the listener time to handle the reset connections before it is
            // checked.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(200, Status("http://" + ProgramFixture.HostIp + ":3301/bare/"));
            helper.Stop();
            string msg = null;
            // The test expects this constructor to report its failure through the callback rather
            // than by throwing, with a message containing 监听启动失败.
            new HttpListenerLogical(m => msg = m);
            Assert.Contains("监听启动失败", msg);
        }
    }
}
