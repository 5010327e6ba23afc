/*
 * Sends the user name and password to the UFace.Login service as both HTTP headers and a form
 * body, then parses the JSON reply into restModel<loginInfo>. Only a reply whose result code is 0
 * is returned to the caller. The form values are encoded as gb2312 bytes before percent-encoding.
 */
using System.Collections.Generic;
using System.Net;
using System.Text;
using Model;
using Model.db;
using LibTools;

namespace Logical
{
    public static class LoginLogical
    {
        /// <summary>
        /// 发起登录请求
        /// </summary>
        /// <param name="UserName">用户名</param>
        /// <param name="UserPwd">密码</param>
        public static restModel<loginInfo> LoginApi(string UserName,string UserPwd)
        {
            //生成HTTP请求的header
            Dictionary<string, string> HttpHeader = new Dictionary<string, string>();
            // The raw credentials also go into the headers, unencoded, next to the encoded form
            // body.
            HttpHeader.Add("userName", UserName);
            HttpHeader.Add("passWd", UserPwd);
            //发起登录请求
            string LoginBack = NetWorkHelper.HttpPost("service=UFace.Login", "userName=" + UrlEncode(UserName) + "&passWd=" + UrlEncode(UserPwd), HttpHeader);
            restModel<loginInfo> msg = JsonNewtonsoft.FromJSON<restModel<loginInfo>>(LoginBack);
            // Returns null when the reply cannot be parsed, has no result object or result.code is not 0.
            if(msg != null && msg.result != null && msg.result.code == 0)
            {
                return msg;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 表单字段按请求体的gb2312编码做URL编码
        /// </summary>
        private static string UrlEncode(string value)
        {
            byte[] bytes = Encoding.GetEncoding("gb2312").GetBytes(value);
            // UrlEncodeToBytes percent-encodes the gb2312 bytes and turns a space into "+". Each
            // Chinese character becomes two %XX groups, and the output is pure ASCII, so reading
            // it back as ASCII loses nothing.
            return Encoding.ASCII.GetString(WebUtility.UrlEncodeToBytes(bytes, 0, bytes.Length));
        }
    }
}
