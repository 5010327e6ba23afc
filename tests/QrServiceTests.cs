/*
 * Drives the program's socket service the way an elevator controller would: frames travel as hex
 * text lines over TCP, and every reply is decoded back to bytes and its checksum verified. Frame
 * builds a request from header, controller MAC, command, data length, data and an XOR checksum,
 * and Controller sends it and reads replies. Frames the service rejects get no reply, so tests
 * follow them with a heartbeat whose reply shows nothing else came back. Service log texts and the
 * cloud process's output lines are collected to check what was reported and uploaded.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Logical;
using Model.db;
using SqlDBHelper;
using Xunit;

namespace Tests
{
    [Collection("program")]
    public class QrServiceTests : IDisposable
    {
        /// <summary>
        /// The controller MAC the service knows; the settings test shows a MAC ending in 99 is not
        /// known.
        /// </summary>
        private const string Elevator = "A1:B2:C3:D4:E5:01";
        /// <summary>
        /// texts holds the service's setText messages and platform the cloud process's output
        /// lines; both fill from other threads and are read under a lock.
        /// </summary>
        private readonly List<string> texts = new List<string>(), platform = new List<string>();
        private readonly Process cloud;

        public QrServiceTests(ProgramFixture fx)
        {
            fx.StartService();
            MyService.setText += OnText;
            cloud = fx.Cloud;
            cloud.OutputDataReceived += OnPlatform;
        }

        /// <summary>
        /// The event and the process outlive this instance, so the handlers are removed after each
        /// test; otherwise earlier instances would keep collecting.
        /// </summary>
        public void Dispose()
        {
            MyService.setText -= OnText;
            cloud.OutputDataReceived -= OnPlatform;
        }

        private void OnText(string text) { lock (texts) texts.Add(text); }

        private void OnPlatform(object s, DataReceivedEventArgs e) { lock (platform) platform.Add(e.Data); }

        /// <summary>
        /// True when any single line contains every part; null lines, which the output event sends
        /// at end of stream, are skipped.
        /// </summary>
        private bool Said(List<string> lines, params string[] parts) { lock (lines) return lines.Any(l => l != null && parts.All(l.Contains)); }

        [Fact]
        public void HeartbeatIsAnsweredWithValidChecksum()
        {
            using (var c = new Controller())
            {
                // Bytes 55 AA 00 00 00 00, MAC 11 22 33 44 55 66, command 61, length 00 and
                // checksum 16. The XOR from index 5 through the length,
                // 00^11^22^33^44^55^66^61^00, is 0x16.
                c.Send("55AA00000000112233445566610016");
                byte[] reply = c.Read();
                // The reply echoes MAC and command with no data: 6 header bytes, 6 MAC bytes,
                // command, length and checksum, 15 in all.
                Assert.Equal(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55, 0x66, 0x61, 0 }, reply.Skip(6).Take(8).ToArray());
                Assert.Equal(15, reply.Length);
            }
        }

        [Fact]
        public void SettingsAnsweredOnlyForKnownController()
        {
            using (var c = new Controller())
            {
                c.Send(Frame(Elevator, 0x60));
                byte[] reply = c.Read();
                // Byte 12 is the command and byte 13 the data length. The data is 1,1,1 followed
                // by the card password, so the password's length is the declared length minus 3.
                Assert.Equal(0x60, reply[12]);
                Assert.Equal(new byte[] { 1, 1, 1 }, reply.Skip(14).Take(3).ToArray());
                Assert.Equal(MyService._XqInfo.cardPwd, Encoding.ASCII.GetString(reply, 17, reply[13] - 3));

                // An unknown MAC gets no reply, so the next line read is the heartbeat's, and the
                // service logs a text naming that MAC.
                c.Send(Frame("A1:B2:C3:D4:E5:99", 0x60));
                Assert.Equal(0x61, c.Heartbeat()[12]);
                Assert.True(Said(texts, "A1:B2:C3:D4:E5:99信息不存在"));
            }
        }

        [Fact]
        public void BadFramesGetNoReply()
        {
            using (var c = new Controller())
            {
                // ZZ is not hex, and the second frame is valid except for a checksum replaced by
                // 00; neither is answered.
                c.Send("55AA0000000011223344556661ZZ16");
                string good = Frame(Elevator, 0x60);
                c.Send(good.Substring(0, good.Length - 2) + "00");
                Assert.Equal(0x61, c.Heartbeat()[12]);
                Assert.True(Said(texts, "命令解析错误"));
            }
        }

        [Fact]
        public void VisitorRideIsStoredOnceUploadedAndCounted()
        {
            var sql = new SqlConfig();
            using (var stale = new Controller())
            using (var c = new Controller())
            {
                // Visitor number 7, index bytes 00 01 23 45, count 5 and time bytes 05 20 10 30.
                // The stored id joins 7 with 0x12345 = 74565, giving 774565, and the time becomes
                // 05-20 10:30 in the current year.
                string ride = Frame(Elevator, 0x65, 7, 0x00, 0x01, 0x23, 0x45, 5, 0x05, 0x20, 0x10, 0x30);
                c.Send(ride);
                // Reading the heartbeat reply first means the ride has been handled before the
                // database is queried.
                c.Heartbeat();
                var row = sql.GetInfoList<AccessRecords>("select * from accessrecords where id=774565").Single();
                Assert.Equal(new object[] { 2, 1, 11, 1, 5 }, new object[] { row.ltype, row.dtid, row.dtmacid, row.pos, row.CountNum });
                Assert.Equal(DateTime.Now.Year + "-05-20 10:30:00", row.time);
                // The platform upload and the visitor count follow the insert, so both are polled.
                Assert.True(ProgramFixture.Eventually(() => Said(platform, "POST QrNetwork.AccessLog", "indexes=774565")));
                Assert.True(ProgramFixture.Eventually(() => Counts(sql).Count > 0));

                // Sending the identical ride again adds neither a second record nor a second count
                // row.
                c.Send(ride);
                c.Heartbeat();
                Assert.Single(sql.GetInfoList<AccessRecords>("select * from accessrecords where id=774565"));
                Assert.Single(Counts(sql));
            }
            // the controller comes back on a new port
            using (var c = new Controller())
            {
                // The 6A reply's data echoes visitor number 7, the index bytes and count 5 from
                // the ride.
                byte[] reply = c.Ask(Frame(Elevator, 0x6A, 10));
                Assert.Equal(new byte[] { 0x6A, 7, 1, 7, 0x00, 0x01, 0x23, 0x45, 5 }, reply.Skip(12).Take(9).ToArray());

                // After 6B the count rows are gone, and a new 6A query reports 0 in its first data
                // byte.
                c.Send(Frame(Elevator, 0x6B, 0, 0, 10));
                c.Heartbeat();
                Assert.Empty(Counts(sql));
                Assert.Equal(0, c.Ask(Frame(Elevator, 0x6A, 10))[14]);

                // an index with its high bit set, joined with the visitor number, past int
                c.Send(Frame(Elevator, 0x65, 7, 0x80, 0x00, 0x00, 0x01, 5, 0x05, 0x20, 0x10, 0x30));
                c.Heartbeat();
                // 72147483649 is 7 followed by 0x80000001 = 2147483649.
                Assert.Single(sql.GetInfoList<AccessRecords>("select * from accessrecords where id=72147483649"));
            }
        }

        [Fact]
        public void OwnerRideIsStoredAndUploaded()
        {
            using (var c = new Controller())
            {
                // User id bytes 00 01 E2 40 are 123456, which becomes the record id; the time
                // bytes are the visitor ride's.
                c.Send(Frame(Elevator, 0x69, 0x00, 0x01, 0xE2, 0x40, 0x05, 0x20, 0x10, 0x30));
                c.Heartbeat();
                var row = new SqlConfig().GetInfoList<AccessRecords>("select * from accessrecords where id=123456").Single();
                Assert.Equal(1, row.ltype);
                Assert.True(ProgramFixture.Eventually(() => Said(platform, "POST QrNetwork.OwnerAccessLog", "userId=123456")));
            }
        }

        private static List<VisitoCountRecord> Counts(SqlConfig sql) =>
            sql.GetInfoList<VisitoCountRecord>("select * from VisitoCountRecord where IPAddress='127.0.0.1'");

        private static string Frame(string mac, byte cmd, params byte[] data)
        {
            // The six header bytes are 55 AA, two zeros and 12 34; only the last of them enters
            // the checksum.
            var f = new List<byte> { 0x55, 0xAA, 0, 0, 0x12, 0x34 };
            f.AddRange(mac.Split(':').Select(h => Convert.ToByte(h, 16)));
            f.Add(cmd);
            f.Add((byte)data.Length);
            f.AddRange(data);
            // XOR of every byte from index 5 through the data; Read checks replies the same way.
            f.Add(f.Skip(5).Aggregate((a, b) => (byte)(a ^ b)));
            return string.Concat(f.Select(b => b.ToString("X2")));
        }

        private class Controller : IDisposable
        {
            /// <summary>
            /// Connects as soon as the object is built, to the port named in the application
            /// settings.
            /// </summary>
            private readonly TcpClient client = new TcpClient("127.0.0.1", int.Parse(ConfigurationManager.AppSettings["SocketServer.Port"]));
            private readonly StreamReader reader;

            public Controller()
            {
                // A read that gets no line fails after 10 seconds instead of blocking the run.
                client.ReceiveTimeout = 10000;
                reader = new StreamReader(client.GetStream(), Encoding.ASCII);
            }

            public void Send(string line)
            {
                byte[] bytes = Encoding.ASCII.GetBytes(line + "\r\n");
                client.GetStream().Write(bytes, 0, bytes.Length);
            }

            public byte[] Read()
            {
                string line = reader.ReadLine();
                // Each pair of hex digits becomes one byte, so a 30-character line gives 15 bytes.
                byte[] reply = Enumerable.Range(0, line.Length / 2).Select(i => Convert.ToByte(line.Substring(i * 2, 2), 16)).ToArray();
                // Every reply must carry an XOR checksum over index 5 up to the byte before it.
                Assert.Equal(reply.Skip(5).Take(reply.Length - 6).Aggregate((a, b) => (byte)(a ^ b)), reply.Last());
                return reply;
            }

            public byte[] Ask(string line)
            {
                Send(line);
                return Read();
            }

            // A heartbeat's reply is the next line only if nothing sent before it was answered.
            public byte[] Heartbeat() => Ask(Frame(Elevator, 0x61));

            public void Dispose() => client.Close();
        }
    }
}
