using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace LibTools
{
    public static class PublicLibHelper
    {
        /// <summary>
        /// 获取当前Unix时间戳
        /// </summary>
        /// <returns></returns>
        public static long GetCurrentTimeUnix()
        {
            // Seconds from the Unix epoch, as converted to local time, up to local now; the cast
            // truncates fractions.
            TimeSpan cha = (DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)));
            return (long)cha.TotalSeconds;
        }


        /// <summary>
        /// 获取MD5加密
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string UserMd5(this string str)
        {
            string pwd = "";
            MD5 md5 = MD5.Create();//实例化一个md5对像
                                   // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择　
            byte[] s = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            for (int i = 0; i < s.Length; i++)
            {
                // 将得到的字符串使用十六进制类型格式。格式后的字符是小写的字母，如果使用大写（X）则格式后的字符是大写字符 
                pwd = pwd + s[i].ToString("x2");
            }

            // Each byte becomes two lowercase hex digits, then the whole string is uppercased,
            // giving 32 uppercase hex characters.
            return pwd.ToUpper();
        }


        /// <summary>
        /// 获取每次请求所附带的token(token有服务端提供定义规则)
        /// </summary>
        /// <param name="paramsMap"></param>
        /// <returns></returns>
       
        public static string getDictionary(Dictionary<string, string> paramsMap)
        {
            StringBuilder Stringbuilder = new StringBuilder();

            // 参数进行排序
            string[] keys = paramsMap.Keys.ToArray();

            // 排序
            Array.Sort(keys, string.CompareOrdinal);
            foreach (string key in keys)
            {
                Stringbuilder.Append(paramsMap[key]);
            }

            return Stringbuilder.ToString();
        }
        /// <summary>
        /// 解码\uxxxx的字符串为unicode编码
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        public static string Unicode2String(string source)
        {
            return new Regex(@"\\u([0-9A-F]{4})", RegexOptions.IgnoreCase | RegexOptions.Compiled).Replace(
                source, x => string.Empty + Convert.ToChar(Convert.ToUInt16(x.Result("$1"), 16)));
        }

        /// <summary>
        /// 返回校验和
        /// </summary>
        /// <param name="buffer">一维字节数组（不含最后两位）</param>
        /// <returns>截取十六进制和的第3、4位</returns>
        //校验合代码
        public static int jiaoyanhe(byte[] buffer)
        {
            int sum = 0;
            for (int i = 0; i < buffer.Length - 2; i++)
            {
                sum = sum + buffer[i];
            }

            string Str = sum.ToString("X4");//转化成16进制字符串，并补齐4位数
            return Convert.ToInt16(Str.Substring(2, 2), 16);
        }

        /// <summary>
        /// 异或运算：校验方式之一
        /// </summary>
        /// <param name="buffer">一维字节数组</param>
        /// <returns></returns>
        //异或 核对
        public static byte xorArray(byte[] buffer)
        {
            try
            {
                int ch = buffer[0];

                for (int i = 1; i < buffer.Length; i++)
                {
                    ch ^= buffer[i];
                }
                return BitConverter.GetBytes(ch)[0];
            }
            catch (Exception)
            {
                return 0;
            }
        }



        /// <summary>
        /// 16进制字符串转为字节数组，主要用于串口通信
        /// </summary>
        /// <param name="InString">一行不含空格的16进制字符串</param>
        /// <returns></returns>
        public static byte[] StringToByte(string InString)
        {
            byte[] returnByte = new byte[InString.Length / 2];

            //每两个字符转换为一个字节
            for (Int32 i = 0; i < returnByte.Length; i++)
            {
                Int32 b = System.Convert.ToInt32(InString.Substring(i * 2, 2), 16);
                returnByte[i] = (byte)b;
            }
            return returnByte;
        }

        /// <summary>
        /// 字节数组转为16进制显示字符串，主要用于显示串口通信数据
        /// </summary>
        /// <param name="MsgBuffer">一维字节数组</param>
        /// <returns>格式为仿16进制字符串，如F6 2B 50</returns>
        public static string byteTo16(byte[] MsgBuffer)
        {
            string str = "";
            for (int i = 0; i < MsgBuffer.Length; i++)
            {
                str = str + MsgBuffer[i].ToString("X2").ToUpper() + " ";
            }
            return str;
        }

    }
}
