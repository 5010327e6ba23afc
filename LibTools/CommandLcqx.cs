/*
 * Encodes the control mode, call mode, unlock seconds and a 64-floor bit mask into 12 bytes,
 * closes them with the XOR of the first eleven, and returns them as hex text without spaces.
 */
using System;

namespace LibTools
{
    /// <summary>
    /// 楼层权限指令：人脸机识别到住户后输出给梯控的开门指令
    /// </summary>
    public static class CommandLcqx
    {
        /// <summary>
        /// 生成楼层权限指令
        /// 字节：控制方式、呼梯方式、开锁时间(秒)、8字节楼层掩码(第n层为第n-1位，首字节为1-8层)，最后为前面各字节的异或校验
        /// </summary>
        /// <param name="control">开锁时间(秒)，为空时按15秒</param>
        /// <param name="dtType">控制方式(0:韦根 1：RS485)</param>
        /// <param name="lcqx">楼层权限，逗号分隔的楼层号(1-64)</param>
        /// <param name="callMethod">呼梯方式(0:自动 1：手动)</param>
        /// <returns>十六进制指令(无空格)，楼层权限无法识别时抛出异常</returns>
        public static string GetCommand(string control, string dtType, string lcqx, int callMethod)
        {
            byte[] command = new byte[12];
            command[0] = byte.Parse(dtType);
            command[1] = (byte)callMethod;
            command[2] = byte.Parse(string.IsNullOrEmpty(control) ? "15" : control);
            foreach (string item in lcqx.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // Entries are trimmed, so "1, 2" is accepted. A non-number throws FormatException,
                // and a floor outside 1 to 64 throws ArgumentOutOfRangeException.
                int floor = int.Parse(item.Trim());
                if (floor < 1 || floor > 64)
                {
                    throw new ArgumentOutOfRangeException(nameof(lcqx), "楼层权限错误：" + item);
                }
                // For example, floor 10 sets bit (10-1)%8 = 1 of command[3 + 9/8] = command[4],
                // giving 0x02; a repeated floor only sets the same bit again.
                command[3 + (floor - 1) / 8] |= (byte)(1 << ((floor - 1) % 8));
            }
            byte[] data = new byte[11];
            Array.Copy(command, data, data.Length);
            command[11] = PublicLibHelper.xorArray(data);
            return PublicLibHelper.byteTo16(command).Replace(" ", "");
        }
    }
}
