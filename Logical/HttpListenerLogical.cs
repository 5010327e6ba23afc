/*
 * Starts HttpListenerHelper on five fixed prefixes bound to the host's first IP address, and
 * answers each request with the "result" entry that getData builds. Startup status goes to the
 * SetServiceMsg event. A request that throws is logged to a per-day Error folder and answered with
 * status 500.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
namespace Logical
{
    public class HttpListenerLogical
    {
        HttpListenerHelper _HttpListener;
        public delegate void EventSetServiceMsgHandle(string Msg);

        public event EventSetServiceMsgHandle SetServiceMsg;
        /// <summary>
        /// The optional callback is subscribed before startup so that it receives the
        /// listening-address or startup-error message.
        /// </summary>
        public HttpListenerLogical(EventSetServiceMsgHandle setServiceMsg = null)
        {
            SetServiceMsg += setServiceMsg;
            try
            {
                // Only AddressList[0] is used for all five prefixes: port 3300 serves Heart and
                // Record, and port 8011 serves the three JSON endpoints.
                IPAddress[] ipAddress = Dns.GetHostByName(Dns.GetHostName()).AddressList;
                string[] http = { "http://" + ipAddress[0] + ":3300/Heart/", "http://" + ipAddress[0] + ":3300/Record/", "http://" + ipAddress[0] + ":8011/captureinfo/", "http://" + ipAddress[0] + ":8011/keepalive/", "http://" + ipAddress[0] + ":8011/register/"};

                _HttpListener = new HttpListenerHelper(http);
                _HttpListener.ResponseEvent += _HttpListener_ResponseEvent;
                _HttpListener.Start();
                if (SetServiceMsg != null)
                {
                    SetServiceMsg("MSG---->>>>当前监听地址为：" + ipAddress[0]);
                }
                //当监听到的IP地址本地保存日志
                string day = AppDomain.CurrentDomain.BaseDirectory + @"/Listen/";
                if (!Directory.Exists(day))
                {
                    Directory.CreateDirectory(day);
                }
                // The file is overwritten on each start, so it holds only the latest address.
                StreamWriter writer = new StreamWriter(day + "FaceIPListen.log");
                StringBuilder strSB = new StringBuilder();
                strSB.Append(ipAddress[0]);
                writer.WriteLine(strSB.ToString());
                writer.Close();
                writer.Dispose();
            }
            catch (Exception ex)
            {
                if (SetServiceMsg != null)
                {
                    // A startup failure, such as a prefix that cannot be registered, is reported
                    // instead of thrown, which leaves the object without a running listener.
                    SetServiceMsg("MSG---->>>>监听启动失败：" + ex.Message);
                }
            }
        }

        void _HttpListener_ResponseEvent(HttpListenerContext ctx)
        {
            try
            {
                // Always requests the POST branch, so a GET yields an empty dictionary. A missing
                // "result" key throws KeyNotFoundException, which lands in the catch below and
                // produces a 500.
                Dictionary<string, string> data = _HttpListener.getData(ctx, HttpListenerHelper.DataType.Post);
                ResponseWrite("", data["result"], ctx.Response);
            }
            catch (Exception ex)
            {
                string day = AppDomain.CurrentDomain.BaseDirectory + @"/Error/" + DateTime.Now.ToString("yyyyMMdd") + @"/";
                if (!Directory.Exists(day))
                {
                    Directory.CreateDirectory(day);
                }
                StreamWriter writer = new StreamWriter(day + DateTime.Now.ToString("yyyyMMddHHmm") + "_" + Guid.NewGuid().ToString().Replace("-", "") + ".log");
                StringBuilder strSB = new StringBuilder();
                strSB.Append("服务执行中出现异常:" + ex.StackTrace + "\r\n");
                strSB.Append(ex.Message + "\r\n");
                strSB.Append("RawURL:" + ctx.Request.RawUrl);
                writer.WriteLine(strSB.ToString());
                writer.Close();
                writer.Dispose();
                // The status is set before Close because nothing has been written to the body yet.
                ctx.Response.StatusCode = 500;
                ctx.Response.Close();
            }
        }

        /// <summary>
        /// Writes msg plus a line break as UTF-8. ContentType is set before the first write because
        /// headers go out with the body, and closing the response ends the request.
        /// </summary>
        private static void ResponseWrite(string type, string msg, HttpListenerResponse response)
        {
            using (StreamWriter writer = new StreamWriter(response.OutputStream, new UTF8Encoding()))
            {
                response.ContentType = "application/text;charset=utf-8";
                writer.WriteLine(msg);
                writer.Close();
                response.Close();
            }
        }
      
    }

}
