using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Logical;
using Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Joins the program as its start does: a new Information.db from the schema, the events subscribed,
    /// the platform stand-in and three terminal stand-ins (127.0.0.2 and .3 of the first kind, .4 Face8)
    /// running, logged in with the data's account and the community stored.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        public const string Key2 = "84E0F4200F00002", Key3 = "84E0F4200F20003", Key4 = "84E0F4200F40004";
        public static readonly string Root = FindRoot();
        public static readonly string Base = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// The address HttpListenerLogical binds (this host's first address, as the program takes it).
        /// </summary>
        public static readonly string HostIp = Dns.GetHostByName(Dns.GetHostName()).AddressList[0].ToString();
        public readonly loginInfo XqInfo;
        public readonly Dictionary<string, Terminal> Terminals = new Dictionary<string, Terminal>();
        public readonly Process Cloud;
        private readonly Lazy<HttpListenerLogical> listener = new Lazy<HttpListenerLogical>(() => new HttpListenerLogical());
        private readonly Lazy<bool> service = new Lazy<bool>(() => { MyService.Star(); return true; });

        public ProgramFixture()
        {
            File.Delete(Base + "Information.db");
            FaceService.Program.PrepareDatabase();
            log4net.Config.XmlConfigurator.Configure();
            FaceService.Program.Subscribe();
            Cloud = Start("stubs/CloudApi/bin/Debug/net48/CloudApi.exe", Root + "stubs/CloudApi/data.json");
            WaitPort("127.0.0.1", 8080);
            Terminals["127.0.0.2"] = new Terminal("127.0.0.2", Key2);
            Terminals["127.0.0.3"] = new Terminal("127.0.0.3", Key3);
            Terminals["127.0.0.4"] = new Terminal("127.0.0.4", Key4, "face8 " + HostIp);
            XqInfo = LoginLogical.LoginApi("admin", "admin123").result.info;
            CommunityLogical.AddCommunity(XqInfo);
            MyService._XqInfo = XqInfo;
        }

        public int XqId => Convert.ToInt32(XqInfo.xqId);

        /// <summary>
        /// The terminal callbacks' listener (ports 3300 and 8011), started once when a test first needs it.
        /// </summary>
        public HttpListenerLogical Listener => listener.Value;

        /// <summary>
        /// Starts the QR controllers' socket service once (port in App.config).
        /// </summary>
        public void StartService() => _ = service.Value;

        public static Process Start(string exe, string args, bool input = false)
        {
            var info = new ProcessStartInfo("mono", Root + exe + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardInput = input,
                RedirectStandardOutput = true
            };
            var p = Process.Start(info);
            p.OutputDataReceived += (s, e) => { };
            p.BeginOutputReadLine();
            return p;
        }

        public static void WaitPort(string host, int port)
        {
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient(host, port)) return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new TimeoutException(host + ":" + port);
        }

        /// <summary>
        /// Waits until the condition holds (work done on other threads), at most 10 s.
        /// </summary>
        public static bool Eventually(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(100);
            return condition();
        }

        public void Dispose()
        {
            foreach (var t in Terminals.Values) t.Process.Kill();
            Cloud.Kill();
        }

        private static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "FaceService.sln"))) dir = dir.Parent;
            return dir.FullName + "/";
        }
    }

    /// <summary>
    /// One running terminal stand-in; Recognise types a person id into it.
    /// </summary>
    public class Terminal
    {
        public readonly Process Process;

        public Terminal(string ip, string key, string extra = "")
        {
            Process = ProgramFixture.Start("stubs/FaceTerminal/bin/Debug/net48/FaceTerminal.exe", ip + " " + key + " " + extra, true);
            ProgramFixture.WaitPort(ip, 8090);
        }

        public void Recognise(string personId)
        {
            Process.StandardInput.WriteLine(personId);
            Process.StandardInput.Flush();
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
