/*
 * Posts form-encoded data to the server whose base address is the HttpUrl connection string,
 * signing each request. The values of dic in key order, the current Unix timestamp and a fixed
 * secret are hashed to an uppercase MD5 token through PublicLibHelper.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Configuration;

namespace LibTools
{
    public class NetWorkHelper
    {

        /// <summary>
        /// 与服务器接口进行交互
        /// </summary>
        /// <param name="Url">请求方法名</param>
        /// <param name="postDataStr">请求内容</param>
        /// <returns></returns>
        public static string HttpPost(string Url, string postDataStr, System.Collections.Generic.Dictionary<string, string> dic)
        {
            try
            {
                // The same timestamp goes into both the hash and the body; dic feeds only the
                // hash, while the body sent is postDataStr.
                string timestamp = PublicLibHelper.GetCurrentTimeUnix().ToString();
                string tokenStr = PublicLibHelper.UserMd5(PublicLibHelper.getDictionary(dic) + timestamp + "YOUR_TOKEN_SECRET");
                String strUrl = ConfigurationManager.ConnectionStrings["HttpUrl"].ConnectionString.ToString() + Url;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // The timeout is 2000 ms, applied to the whole request.
                request.Timeout = 2000;


                // Appended with a leading &, so postDataStr is expected to be key=value pairs
                // already.
                postDataStr += "&token=" + tokenStr;
                postDataStr += "&timestamp=" + timestamp;


                Stream myRequestStream = request.GetRequestStream();
                StreamWriter myStreamWriter = new StreamWriter(myRequestStream, Encoding.GetEncoding("gb2312"));
                myStreamWriter.Write(postDataStr);
                myStreamWriter.Close();

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();
                StreamReader myStreamReader = new StreamReader(myResponseStream, Encoding.GetEncoding("utf-8"));
                string retString = myStreamReader.ReadToEnd();
                myStreamReader.Close();
                myResponseStream.Close();
                return PublicLibHelper.Unicode2String(retString);
            }
            catch (Exception e)
            {
                if (e is WebException we && we.Response != null)
                {
                    we.Response.Close();
                }
                // Failures return the exception text instead of throwing, so callers get a string
                // in both cases.
                return e.ToString();
            }
        }



    }
}
