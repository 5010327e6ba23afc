/*
 * Runs an HttpListener that accepts device callbacks and turns each request into a dictionary
 * holding a "result" reply body and a "Msg" display line, while recording heartbeats and access
 * records in the database and sending records to a remote service. Start arms one asynchronous
 * accept. Each completed accept hands the context to ResponseEvent subscribers, which call
 * getData, and then re-arms the accept. getData routes POSTs by URL keyword: heart and record
 * requests carry their values in the query string, while captureinfo, keepalive and register
 * requests carry JSON bodies in a FaceAPI envelope. Log files go under per-day folders beside the
 * executable.
 */
using LibTools;
using Logical;
using Model;
using Model.db;
using Model.Face;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace Logical
{
    public class HttpListenerHelper
    {
        /// <summary>
        /// Shared by Start, Stop and the accept callback; the callback re-arms the listener through
        /// the cached ac delegate.
        /// </summary>
        HttpListener listener;
        public delegate void ResponseEventArges(HttpListenerContext ctx);
        /// <summary>
        /// Raised once per request from the accept callback. If nothing is subscribed, the request
        /// gets a fixed error text instead.
        /// </summary>
        public event ResponseEventArges ResponseEvent;
        AsyncCallback ac = null;//关闭回调
        /// <summary>
        /// Prefixes are only registered here; listening begins in Start. HttpListener requires
        /// every prefix to end with "/".
        /// </summary>
        public HttpListenerHelper(String[] prefixes,AuthenticationSchemes authent=AuthenticationSchemes.Anonymous)
        {
            listener = new HttpListener();
            listener.AuthenticationSchemes = authent;
            foreach (string s in prefixes)
            {
                listener.Prefixes.Add(s);
                Console.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " : HttpListener：" + s);
            }
        }

        public void Start()
        {
            // The IsListening guard makes repeated Start calls harmless: only the first one arms
            // an accept.
            if (!listener.IsListening)
            {
                listener.Start();
                ac = new AsyncCallback(GetContextAsyncCallback);
                listener.BeginGetContext(ac, null);
                Console.WriteLine(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " : Start");
            }
        }
        public void Stop()
        {
            // After Stop, IsListening is false, so the accept callback no longer re-arms the
            // listener.
            listener.Stop();
        }

        public void GetContextAsyncCallback(IAsyncResult ia)
        {
            try
            {
                if (ia.IsCompleted)
                {
                    // EndGetContext completes the accept started by BeginGetContext. Status 200 is
                    // set before any handler runs, so a handler only changes it on failure, as the
                    // 500 path in HttpListenerLogical does.
                    HttpListenerContext ctx = listener.EndGetContext(ia);
                    ctx.Response.StatusCode = 200;
                    if (ResponseEvent != null)
                    {
                        // BeginInvoke runs the handler asynchronously. The callback can therefore
                        // re-arm the listener at once, and several requests can be handled at the
                        // same time.
                        ResponseEvent.BeginInvoke(ctx, null, null);
                    }
                    else
                    {
                        // With no handler, the characters of a fixed error text are written as
                        // UTF-8 and the response is closed.
                        BinaryWriter writer = new BinaryWriter(ctx.Response.OutputStream, new System.Text.UTF8Encoding());
                        writer.Write("error: 服务器未处理".ToCharArray());
                        ctx.Response.Close();
                        writer.Close();
                        writer.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                //客户端中断请求或本次请求出错时,不影响下一次监听
            }
            // Re-arming happens outside the try block. A client abort or a failed request
            // therefore still leaves the listener accepting the next request, as long as it is
            // listening.
            if (listener.IsListening)
            {
                listener.BeginGetContext(ac, null);//进行下一步监听请求
            }
        }

        /// <summary>
        /// A GET goes to the query-string branch; every other verb goes to the POST branch, which
        /// returns an empty dictionary unless the verb is really POST.
        /// </summary>
        public Dictionary<string, string> getData(HttpListenerContext ctx)
        {
            HttpListenerRequest request = ctx.Request;
            if (request.HttpMethod == "GET")
            {
                return getData(ctx, DataType.Get);
            }
            else
            {
                return getData(ctx, DataType.Post);
            }
        }

        /// <summary>
        /// The POST branches normally set "result" (the reply body) and "Msg" (a display line); the
        /// GET branch copies the query-string pairs instead. Some paths set nothing, and a mismatch
        /// between type and verb returns an empty dictionary.
        /// </summary>
        public Dictionary<string, string> getData(HttpListenerContext ctx, DataType type)
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            HttpListenerRequest request = ctx.Request;
               switch (type)
            {
                case DataType.Post:
                    if (request.HttpMethod == "POST") //http要求post提交要大写
                    {
                        string url = request.RawUrl;
                        // URL tests use lowercase Contains and are checked in this order, so a
                        // path containing several keywords takes the first matching branch. For
                        // example, "/Heart/" is caught by "heart".
                        if (url.ToLower().Contains("heart")) //心跳
                        {
                            StringBuilder strSB = new StringBuilder();
                            strSB.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  接收到设备心跳\r\n");
                            // Device times are millisecond counts added to an epoch set at 08:00,
                            // so time=90000 becomes 08:01:30 on the epoch day. A missing or
                            // non-numeric time makes Convert.ToInt64 throw.
                            DateTime dtStart = new DateTime(1970, 1, 1, 8, 0, 0);

                            string deviceKey = ctx.Request.QueryString["deviceKey"];
                            string timestamp = ctx.Request.QueryString["time"];
                            // The heartbeat time stored is the device's time, not the server's,
                            // and no session is passed (an empty string).
                            EquipmentMessageLogical.UpdateHeartTime(deviceKey, "",dtStart.AddMilliseconds(Convert.ToInt64(timestamp)).ToString("yyyy-MM-dd HH:mm:ss"));
                            strSB.Append("设备:" + deviceKey + "\r\n");

                            //保存日志
                            string day = AppDomain.CurrentDomain.BaseDirectory + @"/HeartsCache/" + DateTime.Now.ToString("yyyyMMdd") + @"/";
                            if (!Directory.Exists(day))
                            {
                                Directory.CreateDirectory(day);
                            }
                            // Each heartbeat gets its own log file, named by server time down to
                            // ten-thousandths of a second.
                            StreamWriter writer = new StreamWriter(day + DateTime.Now.ToString("HHmmssffff") + ".log");
                            writer.WriteLine(strSB.ToString());
                            writer.Close();
                            writer.Dispose();
                            data["result"] = "{\"result\":1,\"success\":true}";
                            data["Msg"] = "接收------>心跳数据    IP:" + ctx.Request.QueryString["ip"] + "    " + dtStart.AddMilliseconds(Convert.ToInt64(timestamp)).ToString("yyyy-MM-dd HH:mm:ss");
                            // Runs after the reply is prepared, so every heartbeat also re-checks
                            // how stale the sender's sibling devices are.
                            CheckUnonline(deviceKey);
                        }
                        else if (url.ToLower().Contains("record")) //通行记录
                        {
                            string deviceKey = ctx.Request.QueryString["deviceKey"];
                            string personId = ctx.Request.QueryString["personId"];
                            string timestamp = ctx.Request.QueryString["time"];
                            DateTime dtStart = new DateTime(1970, 1, 1, 8, 0, 0);
                            
                            //保存日志
                            StringBuilder strSB = new StringBuilder();
                            strSB.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 接收到通行纪录\r\n");
                            strSB.Append("设备:" + deviceKey + " 用户:" + personId + " 通行时间:" + dtStart.AddMilliseconds(Convert.ToInt64(timestamp)).ToString("yyyy-MM-dd HH:mm:ss") + "\r\n");
                            // If deviceKey matches no equipment, neither "result" nor "Msg" is set
                            // and the dictionary stays empty.
                            EquipmentMessage equ = EquipmentMessageLogical.GetEquipment(deviceKey);                        
                            if (equ != null)
                            {
                                UnitMessage unit = UnitMessageLogical.GetUnit(equ.DtId);
                                // userinfo only feeds the Msg line through ?. , so a person with
                                // no matching user row is still recorded.
                                UserMessage userinfo = UserMessageLogical.GetUsers(personId, equ.DtId.ToString()).FirstOrDefault();
                                //数据库 
                                if (unit != null && RecordMessageLogical.CheckRecord(personId, equ.DtMacID.ToString(), dtStart.AddMilliseconds(Convert.ToInt64(timestamp)).ToString("yyyy-MM-dd HH:mm:ss")) == false) //比对是否存在或在规定时间内,此时才保存记录
                                {
                                    // A record is built only when the unit exists and CheckRecord
                                    // reports no match for this person, device and time. Otherwise
                                    // only the log file is written.
                                    RecordMessage record = new RecordMessage();
                                    record.DtmacId = equ.DtMacID;
                                    record.UserID = personId;
                                    record.MacCode = deviceKey;
                                    record.RecordTime = dtStart.AddMilliseconds(Convert.ToInt64(timestamp)).ToString("yyyy-MM-dd HH:mm:ss");
                                    // The local insert result only changes the log text; the
                                    // upload is attempted either way.
                                    bool rs = RecordMessageLogical.InsertRecordMessage(record);
                                    if (rs)
                                    {
                                        strSB.Append("本地通行纪录保存成功\r\n");
                                    }
                                    else
                                    {
                                        strSB.Append("本地通行纪录保存失败\r\n");
                                    }
                                    // The same six fields are sent both as headers and as the form
                                    // body of the AddAccessLog post.
                                    Dictionary<string, string> headerDic = new Dictionary<string, string>();
                                    headerDic.Add("xqId", unit.XqId.ToString());
                                    headerDic.Add("userId", personId);
                                    headerDic.Add("dtId", equ.DtId.ToString());
                                    headerDic.Add("dt_mac_id", equ.DtMacID.ToString());
                                    headerDic.Add("type", equ.UnitType.ToString());
                                    headerDic.Add("addtime", record.RecordTime);
                                String ret = NetWorkHelper.HttpPost("service=UFace.AddAccessLog", "xqId=" + unit.XqId.ToString() + "&userId=" + personId + "&dtId=" + equ.DtId.ToString() + "&dt_mac_id=" + equ.DtMacID.ToString() + "&type=" + equ.UnitType.ToString() + "&addtime=" + record.RecordTime, headerDic);
                                    // The reply is parsed as restModel. A result.code of 0 counts
                                    // as a successful upload, and UpdateRecordState then marks the
                                    // local row. Any other reply leaves the row unmarked and logs
                                    // the raw reply text.
                                    restModel<object>  userEntity = JsonNewtonsoft.FromJSON<restModel<object>>(ret);
                                    if (userEntity != null && userEntity.result.code == 0){
                                        RecordMessageLogical.UpdateRecordState(record);
                                        strSB.Append("上传通行纪录成功\r\n");
                                    }
                                    else
                                    {
                                        strSB.Append("上传通行纪录失败,原因：" + ret + "\r\n");
                                    }
                                }
                                //保存日志
                                string day = AppDomain.CurrentDomain.BaseDirectory + @"/RecordsCache/" + DateTime.Now.ToString("yyyyMMdd") + @"/";
                                if (!Directory.Exists(day))
                                {
                                    Directory.CreateDirectory(day);
                                }
                                StreamWriter writer = new StreamWriter(day + DateTime.Now.ToString("HHmmssffff") + ".log");
                                writer.WriteLine(strSB.ToString());
                                writer.Close();
                                writer.Dispose();
                                data["result"] = "{\"result\":1,\"success\":true}";
                                // Msg shows the name of the first matching user, or nothing if
                                // there was none.
                                data["Msg"] = "接受---->通行记录     姓名:" + userinfo?.True_Name + "  时间：" + dtStart.AddMilliseconds(Convert.ToInt64(timestamp));
                            }
                        }
                        else if (url.ToLower().Contains("captureinfo")) //face8 通行记录上传 /v1/face/captureinfo
                        {
                            // The whole body is read as text before being deserialized into
                            // FaceAPI<CaptureInfoRequest>.
                            Stream stream = request.InputStream;
                            StreamReader reader = new StreamReader(stream);
                            string catMsg = reader.ReadToEnd();
                            reader.Close();
                            FaceAPI<Model.Face.CaptureInfoRequest> faceAPI = Newtonsoft.Json.JsonConvert.DeserializeObject<FaceAPI<Model.Face.CaptureInfoRequest>>(catMsg);
                            if (faceAPI != null && faceAPI.Data != null && faceAPI.Data.DeviceInfo != null)
                            {
                                // The MAC is normalized to the stored form, e.g.
                                // "AA:BB:CC:DD:EE:FF" becomes "aa-bb-cc-dd-ee-ff".
                                EquipmentMessage equ = EquipmentMessageLogical.GetEquipment(faceAPI.Data.DeviceInfo.DeviceMac.Replace(':', '-').ToLower());

                                if (equ != null && faceAPI.Data.CompareInfo.PersonInfo != null)
                                {
                                    UnitMessage unit = UnitMessageLogical.GetUnit(equ.DtId);
                                    UserMessage userinfo = UserMessageLogical.GetUsers(faceAPI.Data.CompareInfo.PersonInfo.PersonId, equ.DtId.ToString()).FirstOrDefault();
                                    data["Msg"]="Face8通行记录----Unit:"+ JsonNewtonsoft.ToJSON(unit) + "\r\n User:" + JsonNewtonsoft.ToJSON(userinfo);
                                    //判断用户权限

                                    if (unit != null && userinfo != null && (DateTime.Compare(Convert.ToDateTime(userinfo.ActiveDate), Convert.ToDateTime(DateTime.Now.ToString("yyyy-MM-dd"))) >= 0 && DateTime.Compare(Convert.ToDateTime(userinfo.ActiveTime_Star), DateTime.Now) < 0 && DateTime.Compare(Convert.ToDateTime(userinfo.ActiveTime_End), DateTime.Now) > 0))
                                    {
                                        // Reached only when the unit and user exist, ActiveDate is
                                        // today or later, and now lies strictly between
                                        // ActiveTime_Star and ActiveTime_End. The record time
                                        // comes from the capture's SendTime, not from server time.
                                        string recordTime = Convert.ToDateTime(faceAPI.Data.CaptureInfo.SendTime).ToString("yyyy-MM-dd HH:mm:ss");
                                        //数据库记录
                                        if (RecordMessageLogical.CheckRecordForFace8(faceAPI.Data.CompareInfo.PersonInfo.PersonId, equ.DtMacID.ToString(), recordTime) == false)
                                        {
                                            // CheckRecordForFace8 returning false means no
                                            // matching record exists, so one is inserted and
                                            // uploaded. A repeat capture only extends Msg.
                                            RecordMessage record = new RecordMessage();
                                            record.DtmacId = equ.DtMacID;
                                            record.UserID = faceAPI.Data.CompareInfo.PersonInfo.PersonId;
                                            record.RecordTime = recordTime;
                                            record.MacCode = equ.MacCode;
                                            // The insert result is not checked; the upload goes
                                            // ahead regardless.
                                            RecordMessageLogical.InsertRecordMessage(record);
                                            //上传到存储服务器
                                            Dictionary<string, string> headerDic = new Dictionary<string, string>();
                                            headerDic.Add("xqId", unit.XqId.ToString());
                                            headerDic.Add("userId", faceAPI.Data.CompareInfo.PersonInfo.PersonId);
                                            headerDic.Add("dtId", equ.DtId.ToString());
                                            headerDic.Add("dt_mac_id", equ.DtMacID.ToString());
                                            headerDic.Add("type", equ.UnitType.ToString());
                                            headerDic.Add("addtime", recordTime);
                                            String ret = NetWorkHelper.HttpPost("service=UFace.AddAccessLog", "xqId=" + unit.XqId.ToString() + "&userId=" + faceAPI.Data.CompareInfo.PersonInfo.PersonId + "&dtId=" + equ.DtId.ToString() + "&dt_mac_id=" + equ.DtMacID.ToString() + "&type=" + equ.UnitType.ToString() + "&addtime=" + recordTime, headerDic);

                                            restModel<object> entity = JsonNewtonsoft.FromJSON<restModel<object>>(ret);
                                            // Uses the same success rule as the record branch:
                                            // code 0 marks the local row as uploaded.
                                            if (entity != null && entity.result.code == 0)
                                            {
                                                RecordMessageLogical.UpdateRecordState(record);
                                            }
                                        }
                                        data["Msg"] += "Face8--通行记录上传(" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ") " + faceAPI.Data.DeviceInfo.DeviceIP + "   " + faceAPI.Data.CompareInfo.PersonInfo.PersonName ;
                                    }
                                    else
                                    {
                                        data["Msg"] += "Face8--通行记录上传(" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ") " + faceAPI.Data.DeviceInfo.DeviceIP + "   " + faceAPI.Data.CompareInfo.PersonInfo.PersonName + " 本次提交无效";
                                    }
                                    // Permitted and rejected captures of a known person both get
                                    // Code 1, with the device's session echoed back.
                                    FaceAPI<object> faceResultAPI = new FaceAPI<object>();
                                    faceResultAPI.Code =1;
                                    faceResultAPI.Session = faceAPI.Session;
                                    faceResultAPI.Message = "";
                                    faceResultAPI.TimeStamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                                    faceResultAPI.Name = "captureInfoResponse";
                                    data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);                      
                                }
                                else
                                {
                                    //识别到陌生人
                                    FaceAPI<object> faceResultAPI = new FaceAPI<object>();
                                    // An unknown device or a capture without a matched person also
                                    // gets Code 1; only Msg tells the cases apart.
                                    faceResultAPI.Code = 1;
                                    faceResultAPI.Session = faceAPI.Session;
                                    faceResultAPI.Message = "";
                                    faceResultAPI.TimeStamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                                    faceResultAPI.Name = "captureInfoResponse";
                                    data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);
                                    data["Msg"]= "Face8--识别到陌生人 ";
                                }
                            }
                            else
                            {
                                // Code 0 answers a payload without device info. This path reads
                                // faceAPI.Session, so it assumes the envelope itself was parsed.
                                FaceAPI<object> faceResultAPI = new FaceAPI<object>();
                                faceResultAPI.Code = 0;
                                faceResultAPI.Session = faceAPI.Session;
                                faceResultAPI.Message = "";
                                faceResultAPI.TimeStamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                                faceResultAPI.Name = "captureInfoResponse";
                                data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);
                                data["Msg"] = "Face8--通信记录上传失败 ";
                            }
                        }
                        else if (url.ToLower().Contains("keepalive")) //face8 心跳上报 /v1/face8/keepalive
                        {
                            Stream stream = request.InputStream;
                            StreamReader reader = new StreamReader(stream);
                            string heartMsg = reader.ReadToEnd();
                            reader.Close();
                            Model.FaceAPI<HeartBeatModel> faceAPI = Newtonsoft.Json.JsonConvert.DeserializeObject<FaceAPI<HeartBeatModel>>(heartMsg);
                            bool rs = false;
                            if (faceAPI != null && faceAPI.Data?.DeviceInfo!=null)
                            {
                                // Updates the heartbeat by the normalized MAC and the session the
                                // device sent. rs stays false when the payload lacks device info.
                                rs = UpdateCFaceHeart(faceAPI.Data.DeviceInfo.DeviceMac.Replace(':', '-').ToLower(), faceAPI.Session);
                            }
                            if (rs)
                            {
                                // A successful heartbeat gets Code 1 under the name
                                // heartbeatResponse, echoing the session.
                                data["Msg"] = "Face8--心跳 " + faceAPI.Data.DeviceInfo.DeviceIP + " 心跳正常";
                                FaceAPI<object> faceResultAPI = new FaceAPI<object>();
                                faceResultAPI.Code = 1;
                                faceResultAPI.Data = null;
                                faceResultAPI.Message ="";
                                faceResultAPI.Name = "heartbeatResponse";
                                faceResultAPI.TimeStamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                                faceResultAPI.Session = faceAPI.Session;
                                data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);
                            }
                            else
                            {
                                // ?. is used here because this path is also reached when faceAPI
                                // or its device info is null.
                                data["Msg"] = "Face8--心跳 " + faceAPI?.Data?.DeviceInfo?.DeviceIP + " 心跳错误";
                                FaceAPI<object>  faceResultAPI = new FaceAPI<object>();
                                faceResultAPI.Code = 0;                               
                                faceResultAPI.Session = faceAPI?.Session;
                                faceResultAPI.Message = "";
                                faceResultAPI.TimeStamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                                faceResultAPI.Name = "heartbeatResponse";
                                data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);
                            }
                        }
                        else if (url.ToLower().Contains("register")) //face8 注册
                        {
                            Stream stream = request.InputStream;
                            StreamReader reader = new StreamReader(stream);
                            string registerJson = reader.ReadToEnd();
                            // The raw body is logged before parsing, so malformed registrations
                            // are still kept on disk.
                            SaveFaceLog("接收到Face8自动注册消息:" + registerJson);
                            reader.Close();
                            Model.FaceAPI<RegisterModel> faceAPI = Newtonsoft.Json.JsonConvert.DeserializeObject<FaceAPI<RegisterModel>>(registerJson);
                            bool rs = false;
                            data["Msg"] = "Face8--自动注册 " + faceAPI?.Data?.DeviceInfo?.DeviceIP + "(" + faceAPI?.Data?.DeviceInfo?.DeviceUUID + ")";
                            // The same timestamp is used for the stored session and the success
                            // reply so they match: UUID "d1" at 12345 gives session "d1_12345".
                            long timestamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                            if (faceAPI != null && faceAPI.Data?.DeviceInfo !=null)
                            {
                                // SaveCFaceMsg succeeds only for equipment already stored under
                                // this device IP.
                                rs = SaveCFaceMsg(faceAPI.Data.DeviceInfo,faceAPI.Data.DeviceInfo.DeviceUUID+"_"+ timestamp);
                            }
                            if (rs)
                            {
                                FaceAPI<RegisterReplay> faceResultAPI = new FaceAPI<RegisterReplay>();
                                faceResultAPI.Code = 1;
                                faceResultAPI.TimeStamp = timestamp;
                                faceResultAPI.Data = new RegisterReplay();
                                // The reply echoes the device's HTTPVersion as ServerVersion and
                                // hands back the session the device is to use.
                                faceResultAPI.Data.ServerVersion = faceAPI.Data.HTTPVersion;
                                faceResultAPI.Data.Session = faceAPI.Data.DeviceInfo.DeviceUUID + "_" + faceResultAPI.TimeStamp;
                                faceResultAPI.Message = "";
                                faceResultAPI.Name = "registerResponse";
                                data["Msg"] = "Face8--自动注册 " + faceAPI.Data.DeviceInfo.DeviceIP + "(" + faceAPI.Data.DeviceInfo.DeviceUUID+"_"+timestamp+ ") 注册成功";
                                data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);
                            }
                            else
                            {
                                FaceAPI<RegisterReplay> faceResultAPI = new FaceAPI<RegisterReplay>();
                                // Code 1001 tells the device that binding failed. The failure
                                // reply is also written to the FaceapiLog folder.
                                faceResultAPI.Code = 1001;
                                faceResultAPI.TimeStamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
                                faceResultAPI.Data = new RegisterReplay();
                                faceResultAPI.Data.ServerVersion = faceAPI?.Data?.HTTPVersion;
                                faceResultAPI.Data.Session = faceAPI?.Data?.DeviceInfo?.DeviceUUID + "_" + faceResultAPI.TimeStamp;
                                faceResultAPI.Message = "";
                                faceResultAPI.Name = "registerResponse";
                                data["Msg"] = "Face8--自动注册 " + faceAPI?.Data?.DeviceInfo?.DeviceIP + "(" + faceAPI?.Data?.DeviceInfo?.DeviceUUID + "_" + timestamp + ") 自动注册时绑定设备失败";
                                data["result"] = JsonNewtonsoft.ToJSON(faceResultAPI);
                                SaveFaceLog(faceAPI?.Data?.DeviceInfo?.DeviceIP+"自动注册失败:"+ JsonNewtonsoft.ToJSON(faceResultAPI));
                            }
                        }
                    }
                    break;
               
                case DataType.Get:
                    // Every query-string key is copied. A key given more than once yields its
                    // values joined with commas by the NameValueCollection indexer.
                    if (request.HttpMethod == "GET")
                    {
                        string[] keys = request.QueryString.AllKeys;
                        foreach (string key in keys) 
                        {
                            data[key] = request.QueryString[key];
                        }
                    }
                    break;
               
                default:
                    break;
            }
            return data;
        }

        /// <summary>
        /// Chooses which getData branch applies; the branch still checks the real HTTP verb.
        /// </summary>
        public enum DataType
        {
            Post,
            Get
        }
     
        /// <summary>
        /// Both values must be non-empty; otherwise false is returned without touching the
        /// database, which makes the keepalive reply Code 0.
        /// </summary>
        private bool UpdateCFaceHeart(string DeviceUUID, string Session)
        {
            bool rs = false;
            if (!string.IsNullOrEmpty(DeviceUUID) && !string.IsNullOrEmpty(Session))
            {
               rs= EquipmentMessageLogical.UpdateHeartTime(DeviceUUID, Session, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
            }
            return rs;
        }

        /// <summary>
        /// Finds equipment by the device IP (lookup argument 2), then stores the normalized MAC and
        /// the session on that row by Id. Returns false if no row is found or the update reports
        /// failure.
        /// </summary>
        private bool SaveCFaceMsg(DeviceInfo device, string Session)
        {
            bool isReg = false;
            Model.db.EquipmentMessage equ = EquipmentMessageLogical.GetEquipment(device.DeviceIP, 2);
            if (equ != null)
            {
                equ.MacCode = device.DeviceMac.Replace(':', '-').ToLower();
                isReg =EquipmentMessageLogical.UpdateEquipmentMacCode(equ.MacCode,Session, equ.Id);
            }
            return isReg;
        }

        /// <summary>
        /// Runs for each heart request. It loads the sender by key and, when DtId is above 0, loads
        /// every equipment row under that DtId (argument 1). It then flags the devices whose last
        /// heartbeat is older than two minutes.
        /// </summary>
        private void CheckUnonline(string DeviceKey)
        {
            EquipmentMessage equip= EquipmentMessageLogical.GetEquipment(DeviceKey);
            if (equip != null && equip.DtId > 0)
            {
                string equips = "";
                //获取该仕梯所有设备 更新心跳时间
                List<Model.db.EquipmentMessage> list = EquipmentMessageLogical.GetEquipments(equip.DtId.ToString(),1);
                foreach (Model.db.EquipmentMessage EquList in list)
                {
                    // A device with no UpdateTime is given the current time as its heartbeat, so
                    // it is judged only on later sweeps.
                    if (string.IsNullOrEmpty(EquList.UpdateTime))
                    {
                        EquipmentMessageLogical.UpdateHeartTime(EquList.MacCode, EquList.Session, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                    }
                    else
                    {
                      // Example: an UpdateTime 2 minutes 30 seconds ago gives TotalMinutes 2.5,
                      // which is above 2, so the device is flagged; exactly 2 minutes is not.
                      TimeSpan ts=  DateTime.Now - Convert.ToDateTime(EquList.UpdateTime);
                        if (ts.TotalMinutes > 2)
                        {
                            if (string.IsNullOrEmpty(equips))
                            {
                                equips = EquList.Id.ToString();
                            }
                            else
                            {
                                // Builds a comma-separated Id list such as "3,7" so that a single
                                // UpdateEquipmentOnlineStatus call covers every stale device.
                                equips += "," + EquList.Id.ToString();
                            }
                        }
                    }
                }
                if (!string.IsNullOrEmpty(equips))
                {
                    EquipmentMessageLogical.UpdateEquipmentOnlineStatus(equips);
                }
            }
        }

        /// <summary>
        /// Each call writes a new file named by minute plus a GUID, so concurrent calls do not
        /// share a file. Any exception is caught and reported as false.
        /// </summary>
        private bool SaveFaceLog(string msg)
        {
            try
            {
                string day = AppDomain.CurrentDomain.BaseDirectory + @"/FaceapiLog/" + DateTime.Now.ToString("yyyyMMdd") + @"/";
                if (!Directory.Exists(day))
                {
                    Directory.CreateDirectory(day);
                }
                StreamWriter writer = new StreamWriter(day + DateTime.Now.ToString("yyyyMMddHHmm") + "_" + Guid.NewGuid().ToString().Replace("-", "") + ".log");
                StringBuilder strSB = new StringBuilder();
                strSB.Append(msg);
                writer.WriteLine(strSB.ToString());
                writer.Close();
                writer.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
