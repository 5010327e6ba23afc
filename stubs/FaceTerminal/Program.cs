// 人脸识别终端(一台设备)的替身。不是终端本身,也不仿制它:只是一个简单的替身,让本项目的代码能在本机运行。
//
// 启动: mono FaceTerminal.exe IP DEVICEKEY [face8 SERVERIP]
//   IP        本终端的回环地址(127.0.0.2、127.0.0.3 ...),在 http://IP:8090/ 应答 DataFace.FaceHelper 与 CFaceHelper
//   DEVICEKEY 序列号,第8至11位为型号码(如 84E0F4200F01234 -> 00F0,带wifi);face8 模式下也作为 DeviceUUID/DeviceMac 上报,不可含 '_'
//   face8 SERVERIP  Face8 方式:向 http://SERVERIP:8011/register/ 注册,之后每30秒向 /keepalive/ 报心跳(注册失败则30秒后重试)
//             SERVERIP 为程序监听的地址:HttpListenerLogical 取 Dns.GetHostByName(主机名) 的第一个地址(不一定是 127.0.0.1)
// 密码: 起始没有密码,此时任何 pass 都接受;第一次 /setPassWord 设定密码(不校验旧密码),之后每次调用须带该密码,
//   改密码须旧密码正确;/reset 清空人员、识别记录、回调地址与密码。Face8 请求不校验 Sign/Session。
// 标准输入每行一个人员ID即一次识别:记入识别记录,并 POST 到 setIdentifyCallBack 设定的地址(?deviceKey=&personId=&time=);
//   face8 模式下以 captureinfo(FaceAPI<CaptureInfoRequest> JSON)上报到 http://SERVERIP:8011/captureinfo/。
//   非 face8 模式下每30秒 POST 心跳到 setDeviceHeartBeat 设定的地址(?deviceKey=&time=&ip=)。
// 时间 time: 自 1970-01-01 08:00 起到本机当前时刻的毫秒数(调用方按此换算;本机为东八区时即 Unix 毫秒)。
// 每人只存一张人脸。收到的每个请求都打印出来(长字段截断)。
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using DataFace.Model;
using DataFace.Model.NetModel;
using Model;
using Model.Face;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FaceInfo = DataFace.Model.FaceInfo;

namespace FaceTerminal
{
    /// <summary>
    /// 终端中保存的一个人员
    /// </summary>
    class Entry
    {
        public string Name, Lcqx, FaceId, Face, Time, PassTime;
    }

    static class Program
    {
        static string Ip, Key, ServerIp, Session, HeartUrl, IdentifyUrl, Pass = "";
        static readonly Dictionary<string, Entry> Persons = new Dictionary<string, Entry>();
        static readonly List<RecordInfo> Records = new List<RecordInfo>();
        static readonly object Lock = new object();
        static readonly DateTime Epoch8 = new DateTime(1970, 1, 1, 8, 0, 0);
        static Timer BeatTimer;

        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            Ip = args[0];
            Key = args[1];
            ServerIp = args.Length > 3 && args[2] == "face8" ? args[3] : null;
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://" + Ip + ":" + DeviceNet.Port + "/");
            listener.Start();
            Console.WriteLine("人脸终端替身 " + Ip + ":" + DeviceNet.Port + " 序列号 " + Key + (ServerIp != null ? " face8 -> " + ServerIp : ""));
            new Thread(() => { while (true) Serve(listener.GetContext()); }) { IsBackground = true }.Start();
            BeatTimer = new Timer(_ => Beat(), null, ServerIp != null ? 0 : 30000, 30000);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() != "") Recognise(line.Trim());
            }
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 应答一个请求:/face8/... 为 FaceAPI JSON,其余为表单
        /// </summary>
        static void Serve(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath, body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd(), reply;
            Dictionary<string, string> f = path.StartsWith("/face8/") ? null : Parse(body);
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " <- " + path + " " + (f == null ? Cut(body) : string.Join(" ", f.Select(x => x.Key + "=" + Cut(x.Value)))));
            try
            {
                lock (Lock)
                {
                    reply = f == null ? Face8(path, body) : JsonConvert.SerializeObject(Form(path, f));
                }
            }
            catch (Exception ex)
            {
                reply = JsonConvert.SerializeObject(Fail("请求有误:" + ex.Message));
            }
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " -> " + Cut(reply));
            byte[] bytes = Encoding.UTF8.GetBytes(reply);
            ctx.Response.ContentType = "application/json;charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// FaceHelper 的表单接口
        /// </summary>
        static object Form(string path, Dictionary<string, string> f)
        {
            Func<string, string> v = n => f.ContainsKey(n) ? f[n] : "";
            string id = v("personId");
            Entry p;
            Persons.TryGetValue(id, out p);
            if (path == "/getDeviceKey") return Ok(Key);
            if (path == "/setPassWord")
            {
                if (Pass != "" && v("oldPass") != Pass) return Fail("密码错误");
                Pass = v("newPass");
                return Ok("");
            }
            if (Pass != "" && v("pass") != Pass) return Fail("密码错误");
            switch (path)
            {
                case "/setWifi": return Ok("");
                case "/setNetInfo": return Ok(new DHCPMsg { ip = v("ip"), subnetMask = v("subnetMask"), gateway = v("gateway"), DNS = v("DNS"), isDHCPMod = int.Parse(v("isDHCPMod")) });
                case "/restartDevice": return Ok("");
                case "/reset":
                    Persons.Clear();
                    Records.Clear();
                    HeartUrl = IdentifyUrl = null;
                    Pass = "";
                    return Ok("");
                case "/setConfig": return Ok(JsonConvert.DeserializeObject<DeviceConfig>(v("config")));
                case "/setDeviceHeartBeat": HeartUrl = v("url"); return Ok("");
                case "/setIdentifyCallBack": IdentifyUrl = v("url"); return Ok("");
                case "/person/create":
                    if (p != null) return Fail("personId已经添加");
                    Persons[id] = new Entry { Name = v("name"), Lcqx = v("lcqx") };
                    return Ok(new Person { personId = id, name = v("name"), lcqx = v("lcqx") });
                case "/person/update":
                    if (p == null) return Fail("personId不存在");
                    p.Name = v("name");
                    p.Lcqx = v("lcqx");
                    return Ok(new Person { personId = id, name = p.Name, lcqx = p.Lcqx });
                case "/person/find":
                    if (p == null) return Fail("personId不存在");
                    return Ok(new List<Person> { new Person { personId = id, name = p.Name, lcqx = p.Lcqx } });
                case "/person/delete":
                    string[] ids = v("id").Split(',');
                    DeletePicResult del = new DeletePicResult
                    {
                        effective = string.Join(",", ids.Where(i => Persons.ContainsKey(i))),
                        invalid = string.Join(",", ids.Where(i => !Persons.ContainsKey(i)))
                    };
                    foreach (string i in ids) Persons.Remove(i);
                    return Ok(del);
                case "/face/find":
                    if (p == null || p.FaceId == null) return Fail("人脸不存在");
                    return Ok(new List<FaceInfo> { new FaceInfo { faceId = p.FaceId } });
                case "/face/create":
                    if (p == null) return Fail("personId不存在");
                    p.FaceId = v("faceId") != "" ? v("faceId") : Guid.NewGuid().ToString("N");
                    p.Face = v("imgBase64");
                    return Ok(p.FaceId);
                case "/face/update":
                    if (p == null || p.FaceId != v("faceId")) return Fail("faceId不存在");
                    p.Face = v("imgBase64");
                    return Ok(p.FaceId);
                case "/permissions/create":
                    if (p == null) return Fail("personId不存在");
                    if (p.Time != null) return Fail("重复设置");
                    p.Time = v("time");
                    return Ok("");
                case "/permissions/update":
                case "/permissions/delete":
                    if (p == null) return Fail("personId不存在");
                    p.Time = path == "/permissions/update" ? v("time") : null;
                    return Ok("");
                case "/permissions/passtime":
                    JObject pt = JObject.Parse(v("passtime"));
                    if (!Persons.TryGetValue((string)pt["personId"] ?? "", out p)) return Fail("personId不存在");
                    p.PassTime = (string)pt["passtime"];
                    return Ok("");
                case "/findRecords":
                    int length = int.Parse(v("length")), index = int.Parse(v("index"));
                    long from = v("startTime") == "" ? 0 : Ms(DateTime.Parse(v("startTime")));
                    long to = v("endTime") == "" ? long.MaxValue : Ms(DateTime.Parse(v("endTime")));
                    List<RecordInfo> hits = Records.Where(r => (id == "-1" || r.personId == id) && r.time >= from && r.time <= to).ToList();
                    return new ResultRecordsInfo
                    {
                        success = true,
                        msg = "",
                        data = new RecordsPage
                        {
                            pageinfo = new PageInfo { index = index, size = (hits.Count + length - 1) / length, total = hits.Count },
                            records = hits.Skip(index * length).Take(length).ToList()
                        }
                    };
                default: return Fail("未知接口");
            }
        }

        /// <summary>
        /// CFaceHelper 的 FaceAPI 接口(Code 1 成功,0 失败)
        /// </summary>
        static string Face8(string path, string body)
        {
            FaceAPI<JToken> req = JsonConvert.DeserializeObject<FaceAPI<JToken>>(body);
            FaceAPI<object> rep = new FaceAPI<object> { Name = (req.Name ?? "").Replace("Request", "Response"), UUID = req.UUID, Session = req.Session, TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Code = 1, Message = "" };
            switch (path)
            {
                case "/face8/deviceInfo": rep.Data = Device(); break;
                case "/face8/ioControl": Console.WriteLine("开门 " + req.Data["ContinueSeconds"] + " 秒"); break;
                case "/face8/restart": Console.WriteLine("重启"); break;
                case "/face8/person":
                    CFaceRequest d = req.Data.ToObject<CFaceRequest>();
                    PersonInfo info = d.PersonInfo;
                    string id = info != null ? info.PersonId : d.PersonId;
                    Entry p;
                    Persons.TryGetValue(id ?? "", out p);
                    if (d.Action == "getPerson" && p != null)
                    {
                        rep.Data = new CFaceRequest { Action = d.Action, PersonType = d.PersonType, PersonId = id, PersonInfo = new PersonInfo { PersonId = id, PersonName = p.Name, EndTime = p.Time, PersonExtension = new PersonExtension { PersonData1 = p.PassTime, PersonData5 = p.Lcqx } } };
                    }
                    else if ((d.Action == "addPerson" && p == null && info != null) || (d.Action == "editPerson" && p != null))
                    {
                        Persons[id] = p = p ?? new Entry();
                        p.Name = info.PersonName;
                        p.Time = info.EndTime;
                        p.Lcqx = info.PersonExtension != null ? info.PersonExtension.PersonData5 : null;
                        p.PassTime = info.PersonExtension != null ? info.PersonExtension.PersonData1 : null;
                        if (!string.IsNullOrEmpty(info.PersonPhoto))
                        {
                            p.Face = info.PersonPhoto;
                            p.FaceId = p.FaceId ?? Guid.NewGuid().ToString("N");
                        }
                    }
                    else if (d.Action == "deletePerson")
                    {
                        Persons.Remove(id ?? "");
                    }
                    else
                    {
                        rep.Code = 0;
                        rep.Message = p == null ? "人员不存在" : "人员已存在";
                    }
                    break;
                default: rep.Code = 0; rep.Message = "未知接口"; break;
            }
            return JsonConvert.SerializeObject(rep);
        }

        /// <summary>
        /// 一次识别:记入记录并上报
        /// </summary>
        static void Recognise(string id)
        {
            RecordInfo record = new RecordInfo { personId = id, time = Ms(DateTime.Now) };
            Entry p;
            lock (Lock)
            {
                Records.Add(record);
                Persons.TryGetValue(id, out p);
            }
            Console.WriteLine("识别 " + id + (p != null ? " " + p.Name : " (终端中无此人)") + " time=" + record.time);
            if (ServerIp != null)
            {
                CaptureInfoRequest data = new CaptureInfoRequest
                {
                    DeviceInfo = Device(),
                    CaptureInfo = new CaptureInfo { SendTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), CaptureTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), CaptureCount = 1 },
                    CompareInfo = new CompareInfo { CompareTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), PersonInfo = new PersonInfo { PersonId = id, PersonName = p != null ? p.Name : "" } }
                };
                Send("http://" + ServerIp + ":8011/captureinfo/", JsonConvert.SerializeObject(new FaceAPI<CaptureInfoRequest> { Name = "captureInfoRequest", UUID = Key, Session = Session, TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Data = data }));
            }
            else if (IdentifyUrl != null)
            {
                Send(IdentifyUrl + "?deviceKey=" + Uri.EscapeDataString(Key) + "&personId=" + Uri.EscapeDataString(id) + "&time=" + record.time, "");
            }
        }

        /// <summary>
        /// 每30秒:心跳,或 face8 的注册/keepalive
        /// </summary>
        static void Beat()
        {
            try
            {
                if (ServerIp == null)
                {
                    if (HeartUrl != null) Send(HeartUrl + "?deviceKey=" + Uri.EscapeDataString(Key) + "&time=" + Ms(DateTime.Now) + "&ip=" + Ip, "");
                }
                else if (Session == null)
                {
                    RegisterModel data = new RegisterModel { DeviceInfo = Device(), HTTPVersion = "1.0", HTTPDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                    string reply = Send("http://" + ServerIp + ":8011/register/", JsonConvert.SerializeObject(new FaceAPI<RegisterModel> { Name = "registerRequest", UUID = Key, TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Data = data }));
                    FaceAPI<RegisterReplay> rep = reply == null ? null : JsonConvert.DeserializeObject<FaceAPI<RegisterReplay>>(reply);
                    if (rep != null && rep.Code == 1) Session = rep.Data.Session;
                }
                else
                {
                    HeartBeatModel data = new HeartBeatModel { DeviceInfo = Device(), HTTPVersion = "1.0", HTTPDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") };
                    string reply = Send("http://" + ServerIp + ":8011/keepalive/", JsonConvert.SerializeObject(new FaceAPI<HeartBeatModel> { Name = "heartbeatRequest", UUID = Key, Session = Session, TimeStamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Data = data }));
                    FaceAPI<object> rep = reply == null ? null : JsonConvert.DeserializeObject<FaceAPI<object>>(reply);
                    if (rep == null || rep.Code != 1) Session = null;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("心跳出错:" + ex.Message);
            }
        }

        /// <summary>
        /// POST 并打印应答;失败返回 null
        /// </summary>
        static string Send(string url, string body)
        {
            Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " => " + url + " " + Cut(body));
            try
            {
                using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
                {
                    string reply = client.UploadString(url, body);
                    Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " <= " + Cut(reply));
                    return reply;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " <= 失败:" + ex.Message);
                return null;
            }
        }

        static DeviceInfo Device()
        {
            return new DeviceInfo { DeviceId = Key, DeviceUUID = Key, DeviceMac = Key, DeviceIP = Ip };
        }

        static ResultInfo<object> Ok(object data)
        {
            return new ResultInfo<object> { success = true, msg = "", data = data };
        }

        static ResultInfo<object> Fail(string msg)
        {
            return new ResultInfo<object> { success = false, msg = msg };
        }

        static long Ms(DateTime time)
        {
            return (long)(time - Epoch8).TotalMilliseconds;
        }

        static Dictionary<string, string> Parse(string body)
        {
            Dictionary<string, string> f = new Dictionary<string, string>();
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                f[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return f;
        }

        static string Cut(string s)
        {
            return s.Length > 300 ? s.Substring(0, 300) + "...(" + s.Length + "字)" : s;
        }
    }
}
