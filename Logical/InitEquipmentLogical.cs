/*
 * Wraps DataFace.FaceHelper calls that act on one device, reached by its IP. The calls set the
 * device password, Wi-Fi and static network settings, restart the device, read its key string,
 * push its configuration, add or update person records and register callback URLs. Most methods
 * fill a model object or JSON string, send it with the device password, and reduce the ResultInfo
 * reply to a bool, treating a null reply as failure. No state is kept between calls, so each call
 * must be given the target IP and password again.
 */
using DataFace;
using DataFace.Model;
using DataFace.Model.NetModel;
using FaceEnum;
using LibTools;
using Model.db;
using System;
using Model;

namespace Logical
{
    public static class InitEquipmentLogical
    {
        /// <summary>
        /// 设置设备的密码
        /// </summary>
        public static ResultInfo<string> SetPassWord(string Ip, string cardPwd)
        {
            // The same cardPwd value fills both of the last two arguments. The reply comes back
            // unchanged, without the null check the other wrappers apply, so callers must handle a
            // null or failed result.
            return DataFace.FaceHelper.SetDevicePwd(Ip, cardPwd, cardPwd);
        }

        /// <summary>
        /// 设置设备wifi
        /// </summary>
        public static bool SetWifi(string IP,string XqPwd,string WifiIP, string gateway, string DNS, string pwd, string ssid)
        {
            Model.wifiMsg wifiM = new Model.wifiMsg();

            wifiM.dns = DNS;
            wifiM.gateway = gateway;
            wifiM.ip = WifiIP;
            wifiM.isDHCPMod = false;
            wifiM.pwd = pwd;
            wifiM.ssId = ssid;

            // The Wi-Fi model is serialized to JSON and sent as a string, and a null reply is
            // reported as false, just like an explicit failure.
            ResultInfo<string> Msg = DataFace.FaceHelper.setWIFI(IP, XqPwd, JsonNewtonsoft.ToJSON(wifiM));
            return Msg == null ? false : Msg.success;
        }


        /// <summary>
        /// 设置静态IP
        /// </summary>
        public static bool setNetInfo(string IP, string XqPwd, string StaticIP, string subnetMask, string gateway, string DNS)
        {
            DataFace.Model.DHCPMsg dhcpModel = new DataFace.Model.DHCPMsg();

            dhcpModel.DNS = DNS;
            dhcpModel.gateway = gateway;
            dhcpModel.ip = StaticIP;
            // This model's isDHCPMod is an integer set to 2, while the Wi-Fi model uses a bool
            // field of the same name; the two are separate types.
            dhcpModel.isDHCPMod = 2;
            // The device password travels twice: inside the model and as the call's own password
            // argument.
            dhcpModel.pass = XqPwd;
            dhcpModel.subnetMask = subnetMask;
            // Unlike SetWifi, the model object is passed directly rather than as a JSON string.
            ResultInfo<DataFace.Model.DHCPMsg> Msg = DataFace.FaceHelper.setDHCP(IP, XqPwd, dhcpModel);

            return Msg == null ? false : Msg.success;
        }

        public static bool ReStarEqu(string IP, string XqPwd)
        {
            ResultInfo<string> info = DataFace.FaceHelper.restartDevice(IP, XqPwd);
            return info == null ? false : info.success;
        }

        /// <summary>
        /// 查询设备支持的模块
        /// </summary>
        public static bool CheckEquipmentWifiMod(string Ip)
        {
            String ModStr = DataFace.FaceHelper.getDeviceKey(Ip);
            Boolean WifiOk;
            // Takes the 4 characters starting at index 7 of the key; for a key "ABCDEFG1234XYZ"
            // this gives "1234". A key shorter than 11 characters makes Substring throw, and a
            // null key throws before that; neither is caught here.
            switch(ModStr.Substring(7,4))
            {
                // These three codes share one branch and give true; any other code falls to
                // default and gives false.
                case WifiModelCodeEnum.Uface_M5201_ID_W:
                case WifiModelCodeEnum.Uface_M5201_IR_W:
                case WifiModelCodeEnum.Uface_M5201_W:
                    WifiOk = true;
                    break;
                default:
                    WifiOk = false;
                    break;
            }
            return WifiOk;
        }

        /// <summary>
        /// 获取设备的SN码
        /// </summary>
        public static string GetDeviceSNCode(string Ip)
        {
            // Returns the whole key string, the same one CheckEquipmentWifiMod cuts a 4-character
            // code from.
            return DataFace.FaceHelper.getDeviceKey(Ip);
        }
        /// <summary>
        /// 设置设备参数
        /// </summary>
        public static Boolean SetConfig(string IP, string Pwd,Model.EquipmentCofing ConfigMsg)
        {
            // Success needs both a non-null reply and success set to true on it.
            ResultInfo<DeviceConfig> info = DataFace.FaceHelper.setConfig(IP, Pwd, JsonNewtonsoft.ToJSON(ConfigMsg));
            return info != null && info.success;
        }
        /// <summary>
        /// 设置单个用户权限
        /// </summary>
        public static Boolean AddUsers(string IP, string Pwd,string Userid, String LcqxCommand,string TrueName)
        {
            // Same call as AddUser, but the reply is reduced to a bool, with null counting as
            // failure.
            ResultInfo<Person> info = DataFace.FaceHelper.SetPerson(IP, Pwd, Userid, LcqxCommand, TrueName);
            return info == null ? false : info.success;
        }


        /// <summary>
        /// 设置单个用户权限
        /// </summary>
        public static ResultInfo<Person> AddUser(string IP, string Pwd, string Userid, String LcqxCommand, string TrueName)
        {
            // Returns the raw reply, so the caller can read the Person data or message, and can
            // receive null.
            return DataFace.FaceHelper.SetPerson(IP, Pwd, Userid, LcqxCommand, TrueName);
        }

        /// <summary>
        /// 更新单个用户权限
        /// </summary>
        public static ResultInfo<Person> UpdateUsers(string IP, string Pwd, string Userid, String LcqxCommand, string TrueName)
        {
            return DataFace.FaceHelper.UpdatePerson(IP, Pwd, Userid, LcqxCommand, TrueName);
        }

        public static bool SetHeart(string IP,string Pwd, string LocalIP, ListenerTypeEnum listenerType)
        {
            string Api = "http://"+LocalIP+":3300";
            bool result = false;
            // Any listener type other than the two handled cases makes no device call and returns
            // false.
            switch(listenerType)
            {
                case ListenerTypeEnum.设备心跳:
                    Api += "/Heart";
                    result = DataFace.FaceHelper.setDeviceHeartBeat(IP, Pwd, Api);
                    break;
                case ListenerTypeEnum.通行记录:
                    Api += "/Record";
                    result = DataFace.FaceHelper.setIdentifyCallBack(IP, Pwd,Api);
                    break;
            }
            return result;
        }
    }
}
