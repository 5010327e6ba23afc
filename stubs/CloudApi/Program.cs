// Stand-in for the community platform's HTTP API (a server that can't be had here).
// Serves, on http://127.0.0.1:8080/?service=X.Y, the services the program posts, from the JSON data
// file named on the command line: mono CloudApi.exe DATAFILE
// Requests are form posts (gb2312) whose fields end with &token=..&timestamp=..; the token must be the
// upper-case hex MD5 of the other fields' values sorted by key (ordinal) + timestamp + secret.
// Replies have the restModel shape: {ret, result{code, info, msg}, msg}; code 0 = success.
// GET /photo/NAME serves a blank JPEG for every photo URL the data names.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using Model;
using Newtonsoft.Json;

namespace CloudApi
{
    class Account { public string userName; public string passWd; }

    class Data
    {
        public List<Account> accounts;
        public loginInfo community;                 // cardPwd: AES-128-ECB/PKCS7 base64 of the card password
        public List<ElevatorMessageAPI> units;
        public List<UserMessageAPI> users;
        public Device qr;                           // dtList (elevator controllers), doorList (door controllers)
    }

    static class Program
    {
        const string Secret = "YOUR_TOKEN_SECRET";
        static Data data;
        static byte[] photo;

        static void Main(string[] args)
        {
            data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(args[0]));
            using (var bmp = new Bitmap(200, 200))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                g.Clear(Color.White);
                bmp.Save(ms, ImageFormat.Jpeg);
                photo = ms.ToArray();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8080/");
            listener.Start();
            Console.WriteLine("platform stand-in listening on http://127.0.0.1:8080/");
            while (true)
            {
                var ctx = listener.GetContext();
                try { Handle(ctx); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
                ctx.Response.Close();
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            if (req.HttpMethod == "GET")
            {
                string url = "http://127.0.0.1:8080" + req.Url.AbsolutePath;
                bool named = data.users.Any(u => u.face_url == url);
                Console.WriteLine("GET " + req.Url.AbsolutePath + (named ? "" : " -> 404"));
                if (!named) { ctx.Response.StatusCode = 404; return; }
                ctx.Response.ContentType = "image/jpeg";
                ctx.Response.OutputStream.Write(photo, 0, photo.Length);
                return;
            }
            string service = req.QueryString["service"];
            string body = new StreamReader(req.InputStream, Encoding.GetEncoding("gb2312")).ReadToEnd();
            // Names and values are URL-decoded (gb2312) as a form server does; most fields come unencoded.
            var form = new Dictionary<string, string>();
            Func<string, string> decode = s => HttpUtility.UrlDecode(s, Encoding.GetEncoding("gb2312"));
            foreach (string pair in body.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                form[decode(i < 0 ? pair : pair.Substring(0, i))] = i < 0 ? "" : decode(pair.Substring(i + 1));
            }
            string token = Get(form, "token"), timestamp = Get(form, "timestamp");
            form.Remove("token");
            form.Remove("timestamp");
            Console.WriteLine("POST " + service + " " + string.Join("&", form.Select(p => p.Key + "=" + p.Value)));
            string values = string.Concat(form.Keys.OrderBy(k => k, StringComparer.Ordinal).Select(k => form[k]));
            if (token != Md5(values + timestamp + Secret))
            {
                Reply(ctx, "401", 401, null, "token error");
                return;
            }
            string xqId = Get(form, "xqId") ?? Get(form, "xqid");
            if (service != "UFace.Login" && xqId != data.community.xqId)
            {
                Reply(ctx, "200", 2, null, "unknown community " + xqId);
                return;
            }
            switch (service)
            {
                case "UFace.Login":
                    if (data.accounts.Any(a => Get(form, "userName") == a.userName && Get(form, "passWd") == a.passWd))
                        Reply(ctx, "200", 0, data.community, "ok");
                    else
                        Reply(ctx, "200", 1, null, "wrong user name or password");
                    break;
                case "UFace.GetUnitInfo":
                    Reply(ctx, "200", 0, data.units.Where(u => u.xiaoqu_id == xqId).ToList(), "ok");
                    break;
                case "UFace.GetAllUsers":
                    int page = int.Parse(Get(form, "nowPage") ?? "1"), size = int.Parse(Get(form, "perPage") ?? "20");
                    var users = data.users.Where(u => data.units.Any(n => n.id == u.dt_id && n.xiaoqu_id == xqId)).ToList();
                    Reply(ctx, "200", 0, new UserAPIData { total = users.Count, list = users.Skip((page - 1) * size).Take(size).ToList() }, "ok");
                    break;
                case "QrNetwork.GetDeviceList":
                    Reply(ctx, "200", 0, data.qr, "ok");
                    break;
                case "UFace.AddAccessLog":
                case "QrNetwork.OwnerAccessLog":
                case "QrNetwork.AccessLog":
                    Console.WriteLine("  ACCESS LOG " + service + ": " + string.Join(" ", form.Select(p => p.Key + "=" + p.Value)));
                    Reply(ctx, "200", 0, null, "ok");
                    break;
                case "NewControl.editFaceStateYptUface":
                    Console.WriteLine("  STATE CHANGE: users " + Get(form, "userId") + " at dtid " + Get(form, "dtid") + " dt_mc_id " + Get(form, "dt_mc_id") + " -> cardState " + Get(form, "cardState"));
                    Reply(ctx, "200", 0, null, "ok");
                    break;
                default:
                    Reply(ctx, "404", 404, null, "unknown service " + service);
                    break;
            }
        }

        static string Get(Dictionary<string, string> form, string key)
        {
            string v;
            return form.TryGetValue(key, out v) ? v : null;
        }

        static string Md5(string s)
        {
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }

        static void Reply(HttpListenerContext ctx, string ret, int code, object info, string msg)
        {
            if (code != 0) Console.WriteLine("  -> code " + code + ": " + msg);
            var reply = new restModel<object> { ret = ret, result = new resultModel<object> { code = code, info = info, msg = msg }, msg = msg };
            byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(reply));
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}
