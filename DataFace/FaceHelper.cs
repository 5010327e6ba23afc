using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using DataFace.Model;
using DataFace.Model.NetModel;
using Newtonsoft.Json;

namespace DataFace
{
    /// <summary>
    /// 人脸终端(EquipmentType 1)的HTTP接口:每个方法向 http://{ip}:8090/路径 提交一次表单,
    /// pass 为小区密码,应答JSON解析为 ResultInfo。终端无应答时返回 success=false 的结果,不抛异常。
    /// </summary>
    public static class FaceHelper
    {
        /// <summary>
        /// 设置终端密码(终端尚无密码时不校验旧密码)
        /// </summary>
        public static ResultInfo<string> SetDevicePwd(string ip, string oldPass, string newPass)
        {
            // Unlike the other calls, this one sends no pass field; oldPass and newPass are its
            // only form fields.
            return Post<string>(ip, "/setPassWord", "oldPass", oldPass, "newPass", newPass);
        }

        /// <summary>
        /// 设置终端wifi(wifi为 Model.wifiMsg 的JSON)
        /// </summary>
        public static ResultInfo<string> setWIFI(string ip, string pass, string wifi)
        {
            return Post<string>(ip, "/setWifi", "pass", pass, "config", wifi);
        }

        /// <summary>
        /// 设置终端有线网络
        /// </summary>
        public static ResultInfo<DHCPMsg> setDHCP(string ip, string pass, DHCPMsg dhcp)
        {
            // dhcp must not be null, because its fields are read before Send's try block, so null
            // throws to the caller instead of becoming a failed result. isDHCPMod goes as decimal
            // text, so 1 becomes "1". The pass argument is sent, not dhcp.pass.
            return Post<DHCPMsg>(ip, "/setNetInfo", "pass", pass, "ip", dhcp.ip, "subnetMask", dhcp.subnetMask,
                "gateway", dhcp.gateway, "DNS", dhcp.DNS, "isDHCPMod", dhcp.isDHCPMod.ToString());
        }

        /// <summary>
        /// 重启终端
        /// </summary>
        public static ResultInfo<string> restartDevice(string ip, string pass)
        {
            return Post<string>(ip, "/restartDevice", "pass", pass);
        }

        /// <summary>
        /// 重置终端(清空人员、人脸、记录、回调与密码)
        /// </summary>
        public static ResultInfo<string> reSet(string ip, string pass)
        {
            return Post<string>(ip, "/reset", "pass", pass);
        }

        /// <summary>
        /// 设置终端参数(config为 Model.EquipmentCofing 的JSON)
        /// </summary>
        public static ResultInfo<DeviceConfig> setConfig(string ip, string pass, string config)
        {
            return Post<DeviceConfig>(ip, "/setConfig", "pass", pass, "config", config);
        }

        /// <summary>
        /// 读取终端序列号(第8至11位为型号码);终端无应答时返回空字符串
        /// </summary>
        public static string getDeviceKey(string ip)
        {
            // This call sends no fields at all. A failed request leaves data null, which ?? turns
            // into an empty string, so this value alone does not tell failure from an empty key.
            return Post<string>(ip, "/getDeviceKey").data ?? "";
        }

        /// <summary>
        /// 设置心跳回调地址
        /// </summary>
        public static bool setDeviceHeartBeat(string ip, string pass, string url)
        {
            // Only success is kept; the reason in msg is dropped, so callers see just false.
            return Post<string>(ip, "/setDeviceHeartBeat", "pass", pass, "url", url).success;
        }

        /// <summary>
        /// 设置识别记录回调地址
        /// </summary>
        public static bool setIdentifyCallBack(string ip, string pass, string url)
        {
            return Post<string>(ip, "/setIdentifyCallBack", "pass", pass, "url", url).success;
        }

        /// <summary>
        /// 添加人员(已存在时失败,msg含"personId已经添加")
        /// </summary>
        public static ResultInfo<Person> SetPerson(string ip, string pass, string personId, string lcqx, string name)
        {
            // A null lcqx or name is sent as an empty value, as in every call here (see Send).
            return Post<Person>(ip, "/person/create", "pass", pass, "personId", personId, "lcqx", lcqx, "name", name);
        }

        /// <summary>
        /// 更新人员
        /// </summary>
        public static ResultInfo<Person> UpdatePerson(string ip, string pass, string personId, string lcqx, string name)
        {
            return Post<Person>(ip, "/person/update", "pass", pass, "personId", personId, "lcqx", lcqx, "name", name);
        }

        /// <summary>
        /// 查询人员(不存在时失败)
        /// </summary>
        public static ResultInfo<List<Person>> FindPerson(string ip, string pass, string personId)
        {
            return Post<List<Person>>(ip, "/person/find", "pass", pass, "personId", personId);
        }

        /// <summary>
        /// 删除人员(多个ID以逗号分隔)
        /// </summary>
        public static ResultInfo<DeletePicResult> DeletePerson(string ip, string pass, string id)
        {
            return Post<DeletePicResult>(ip, "/person/delete", "pass", pass, "id", id);
        }

        /// <summary>
        /// 查询人员的人脸(没有人脸时失败)
        /// </summary>
        public static ResultInfo<List<FaceInfo>> FindFace(string ip, string pass, string personId)
        {
            return Post<List<FaceInfo>>(ip, "/face/find", "pass", pass, "personId", personId);
        }

        /// <summary>
        /// 注册人脸(faceId为空时由终端生成),data为人脸ID
        /// </summary>
        public static ResultInfo<string> SetPic(string ip, string pass, string personId, string faceId, string imgBase64)
        {
            return Post<string>(ip, "/face/create", "pass", pass, "personId", personId, "faceId", faceId, "imgBase64", imgBase64);
        }

        /// <summary>
        /// 更新人脸,data为人脸ID
        /// </summary>
        public static ResultInfo<string> UpdatePic(string ip, string pass, string personId, string faceId, string imgBase64)
        {
            return Post<string>(ip, "/face/update", "pass", pass, "personId", personId, "faceId", faceId, "imgBase64", imgBase64);
        }

        /// <summary>
        /// 设置人员有效期(已设置时失败,msg含"重复设置")
        /// </summary>
        public static ResultInfo<string> Setpermissions(string ip, string pass, string personId, string time)
        {
            return Post<string>(ip, "/permissions/create", "pass", pass, "personId", personId, "time", time);
        }

        /// <summary>
        /// 更新人员有效期
        /// </summary>
        public static ResultInfo<string> UpdatePermissions(string ip, string pass, string personId, string time)
        {
            return Post<string>(ip, "/permissions/update", "pass", pass, "personId", personId, "time", time);
        }

        /// <summary>
        /// 删除人员有效期
        /// </summary>
        public static ResultInfo<string> Deletepermissions(string ip, string pass, string personId)
        {
            return Post<string>(ip, "/permissions/delete", "pass", pass, "personId", personId);
        }

        /// <summary>
        /// 设置每日通行时段,passTime 如 {"personId":"123","passtime":"08:00,20:00"}
        /// </summary>
        public static ResultInfo<string> SetPassTime(string ip, string pass, string passTime)
        {
            // passTime is passed whole as one passtime field; it is neither parsed nor split here.
            return Post<string>(ip, "/permissions/passtime", "pass", pass, "passtime", passTime);
        }

        /// <summary>
        /// 分页查询识别记录
        /// </summary>
        /// <param name="personId">人员ID,"-1"为全部</param>
        /// <param name="length">每页条数</param>
        /// <param name="index">页码(从0开始)</param>
        /// <param name="startTime">开始时间 yyyy-MM-dd HH:mm:ss</param>
        /// <param name="endTime">结束时间 yyyy-MM-dd HH:mm:ss</param>
        public static ResultRecordsInfo FaceRecords(string ip, string pass, string personId, int length, int index, string startTime, string endTime)
        {
            // This calls Send directly because ResultRecordsInfo is its own class derived from
            // ResultInfo<RecordsPage>, and the lambda builds a failure of that type. The numbers
            // go as decimal text, so length 20 and index 0 become "20" and "0".
            return Send(ip, "/findRecords", m => new ResultRecordsInfo { success = false, msg = m },
                "pass", pass, "personId", personId, "length", length.ToString(), "index", index.ToString(),
                "startTime", startTime, "endTime", endTime);
        }

        /// <summary>
        /// Fixes the reply type to ResultInfo&lt;T&gt; and supplies the matching failure factory.
        /// </summary>
        private static ResultInfo<T> Post<T>(string ip, string path, params string[] fields)
        {
            return Send(ip, path, m => new ResultInfo<T> { success = false, msg = m }, fields);
        }

        /// <summary>
        /// 提交表单(fields为 名,值,名,值...)并解析应答;失败时返回 fail(原因)
        /// </summary>
        private static R Send<R>(string ip, string path, Func<string, R> fail, params string[] fields) where R : class
        {
            try
            {
                NameValueCollection form = new NameValueCollection();
                // Fields are read in pairs, and the i + 1 < Length test drops an unpaired trailing
                // name, so 5 strings give 2 form fields. A repeated name overwrites its earlier
                // value.
                for (int i = 0; i + 1 < fields.Length; i += 2)
                {
                    // Null values are replaced by empty strings, so each named field goes out with
                    // a value.
                    form[fields[i]] = fields[i + 1] ?? "";
                }
                using (WebClient client = new WebClient())
                {
                    // UploadValues posts URL-encoded form data. An HTTP error status or a
                    // connection failure throws WebException, which is caught below.
                    byte[] reply = client.UploadValues("http://" + ip + ":" + DeviceNet.Port + path, form);
                    // The reply is decoded as UTF-8 whatever its header says. An empty or "null"
                    // body deserializes to null and becomes the empty-reply failure.
                    return JsonConvert.DeserializeObject<R>(Encoding.UTF8.GetString(reply)) ?? fail("设备应答为空");
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON and network errors both arrive here, so callers get a failure
                // result with the exception message appended.
                return fail("设备请求失败:" + ex.Message);
            }
        }
    }
}
