using System;
using System.Collections.Generic;
using System.Text;

namespace LibTools
{
    /// <summary>
    /// 二维码梯控控制器的通讯帧
    /// 帧（解析后的字节）：0-5 帧头（应答原样沿用请求的帧头），6-11 控制器MAC，12 命令，13 数据长度，
    /// 14 起为数据，最后一个字节为第5字节至倒数第2字节的异或（PublicLibHelper.xorArray）。
    /// 控制器发送的是帧的十六进制文本（ASCII）并以 CR LF 结尾，所以应答也以同样的形式返回：
    /// 大写十六进制文本的 ASCII 字节加 CR LF，由 ReplyByte 原样写出。
    /// </summary>
    public static class CommDatas
    {
        /// <summary>
        /// 十六进制文本（ASCII 字节，无空格）转为字节
        /// </summary>
        /// <param name="ascii">一行十六进制文本</param>
        /// <returns>帧字节；含非十六进制字符时抛出 FormatException</returns>
        public static byte[] ASCIIToByte(byte[] ascii)
        {
            return PublicLibHelper.StringToByte(Encoding.ASCII.GetString(ascii));
        }

        /// <summary>
        /// 0x61 心跳应答（无数据）
        /// </summary>
        /// <param name="msg">收到的心跳帧</param>
        /// <returns>应答文本的 ASCII 字节（含 CR LF）</returns>
        public static byte[] Heartbeat(byte[] msg)
        {
            return Reply(msg, new byte[0]);
        }

        /// <summary>
        /// 0x60 设置应答
        /// 数据：梯号(1字节)、扇区(1字节)、设备类型(1字节)、卡密码(其余字节，ASCII，按平台给的原样)
        /// </summary>
        /// <param name="msg">收到的设置请求帧</param>
        /// <param name="cardPwd">卡密码</param>
        /// <param name="num">梯号</param>
        /// <param name="shanqu">扇区（十进制数字）</param>
        /// <param name="ltype">设备类型（1:电梯 2:门禁）</param>
        /// <returns>应答文本的 ASCII 字节（含 CR LF）</returns>
        public static byte[] Setting(byte[] msg, string cardPwd, int num, string shanqu, string ltype)
        {
            byte[] pwd = Encoding.ASCII.GetBytes(cardPwd ?? "");
            byte[] data = new byte[3 + pwd.Length];
            data[0] = Convert.ToByte(num);
            data[1] = Convert.ToByte(shanqu);
            data[2] = Convert.ToByte(ltype);
            Array.Copy(pwd, 0, data, 3, pwd.Length);
            return Reply(msg, data);
        }

        /// <summary>
        /// 0x6A 访客索引剩余次数应答
        /// 数据：条数(1字节)，每条 6 字节：访客编号(1字节)、访客索引(4字节，高位在前)、剩余次数(1字节)，与 0x65 上报的数据相同
        /// </summary>
        /// <param name="msg">收到的 0x6A 请求帧</param>
        /// <param name="list">该控制器的访客索引剩余次数</param>
        /// <returns>应答文本的 ASCII 字节（含 CR LF）</returns>
        public static byte[] Replay6A(byte[] msg, List<Model.db.VisitoCountRecord> list)
        {
            byte[] data = new byte[1 + list.Count * 6];
            data[0] = Convert.ToByte(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                int p = 1 + i * 6;
                data[p] = Convert.ToByte(list[i].Circle);
                data[p + 1] = (byte)(list[i].Indexs >> 24);
                data[p + 2] = (byte)(list[i].Indexs >> 16);
                data[p + 3] = (byte)(list[i].Indexs >> 8);
                data[p + 4] = (byte)list[i].Indexs;
                data[p + 5] = Convert.ToByte(list[i].CountNum);
            }
            return Reply(msg, data);
        }

        /// <summary>
        /// 组应答帧：沿用请求的帧头、MAC 和命令，写入数据长度、数据与异或校验，转为十六进制文本加 CR LF
        /// </summary>
        private static byte[] Reply(byte[] msg, byte[] data)
        {
            byte[] frame = new byte[15 + data.Length];
            Array.Copy(msg, frame, 13);
            frame[13] = Convert.ToByte(data.Length);
            Array.Copy(data, 0, frame, 14, data.Length);
            byte[] check = new byte[frame.Length - 6];
            Array.Copy(frame, 5, check, 0, check.Length);
            frame[frame.Length - 1] = PublicLibHelper.xorArray(check);
            return Encoding.ASCII.GetBytes(PublicLibHelper.byteTo16(frame).Replace(" ", "") + "\r\n");
        }
    }
}
