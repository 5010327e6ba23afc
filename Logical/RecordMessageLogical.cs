/*
 * Stores access records read from face devices in the local RecordMessage table, drops duplicates
 * and forwards each record to the UFace.AddAccessLog service. The polling path reads each device's
 * records page by page through FaceRecords and skips any that CheckRecord finds within five
 * seconds of an existing row. It inserts the rest, posts them, and marks a row with
 * UpdateRecordState when the reply code is 0. Rows whose UploadState is still NULL are resent by
 * ReUploadRecord, which also purges rows older than 30 days. The manual overload does the same for
 * one device and one day, reporting progress through the UploadRecord event, while the count and
 * page queries read the V_User_Equ_RecordMessage view with the same optional filters.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SqlDBHelper;
using Model.db;
using DataFace;
using DataFace.Model;
using System.Threading;
using LibTools;
using static LibTools.JsonNewtonsoft;
using Model;
using static DataFace.FaceHelper;
using System;

namespace Logical
{
    public static class RecordMessageLogical
    {
        /// <summary>
        ///  通行记录(需实时推送)
        /// </summary>
        public static event OptionRecordCallBack OptionRecord;
        /// <summary>
        /// 手动提交通行记录进度
        /// </summary>
        public static event UploadRecordCallBack UploadRecord;
        /// <summary>
        /// 添加通行记录
        /// </summary>
        public static bool InsertRecordMessage(RecordMessage Record)
        {
            // DtmacId is written into the SQL text as a number, while UserID, RecordTime and
            // MacCode are bound from Record's properties of the same names.
            var sql = " insert into RecordMessage(UserID,RecordTime,DtmacId,MacCode) "
                    + "VALUES(@UserID"
                           + ",@RecordTime,"
                           + Record.DtmacId + ","
                           + "@MacCode) ";
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.UpdateSql(sql, Record);
        }
        /// <summary>
        /// 设置通行记录上传状态
        /// </summary>
        public static bool UpdateRecordState(RecordMessage Record)
        {
            // A row is flagged only when all four fields match. A row never flagged here keeps
            // UploadState NULL and is picked up again by ReUploadRecord.
            var sql = " Update RecordMessage set UploadState=1 where UserID=@UserID "
                      + "and RecordTime=@RecordTime "
                      + "and DtmacId=" + Record.DtmacId + " "
                      + "and MacCode=@MacCode";
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.UpdateSql(sql, Record);
        }
        /// <summary>
        /// 获取通行记录数
        /// </summary>
        public static int GetRecordCount(string RecordTimeStar = "", string RecordTimeEnd = "", string TrueName = "")
        {

            // The 1=1 seed lets each optional filter be appended with a leading and, so with all
            // three empty the count covers the whole view. Both time bounds are exclusive, and the
            // name filter is a substring match built with SQLite's || concatenation.
            string str = "1=1";
            if (!string.IsNullOrEmpty(RecordTimeStar))
            {
                str += " and RecordTime>@RecordTimeStar";
            }
            if (!string.IsNullOrEmpty(RecordTimeEnd))
            {
                str += " and RecordTime < @RecordTimeEnd";
            }
            if (!string.IsNullOrEmpty(TrueName))
            {
                str += " and True_Name like '%' || @TrueName || '%'";
            }
            string sql = " Select Count(id) from V_User_Equ_RecordMessage where " + str;
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.GetInfoCounts(sql, new { RecordTimeStar, RecordTimeEnd, TrueName });
        }
        /// <summary>
        /// 分页获取通行记录
        /// </summary>
        /// <param name="PageIndex">页码数</param>
        /// <param name="PageSize">页容量</param>
        public static List<V_User_Equ_RecordMessage> GetPage(int PageIndex, int PageSize, string RecordTimeStar = "", string RecordTimeEnd = "", string TrueName = "")
        {
            // Builds the same filter as GetRecordCount, so the count and the pages cover the same
            // rows.
            string str = "1=1";
            if (!string.IsNullOrEmpty(RecordTimeStar))
            {
                str += " and RecordTime>@RecordTimeStar";
            }
            if (!string.IsNullOrEmpty(RecordTimeEnd))
            {
                str += " and RecordTime < @RecordTimeEnd";
            }
            if (!string.IsNullOrEmpty(TrueName))
            {
                str += " and True_Name like '%' || @TrueName || '%'";
            }
            // PageIndex is one-based: page 3 with size 20 gives limit 40,20, which skips the 40
            // newest matching rows and returns the next 20.
            string sql = " select Id,True_Name,UnitName,MacCode,OnlineStatus,RecordTime from V_User_Equ_RecordMessage where " + str + " order by RecordTime desc limit " + (PageIndex - 1) * PageSize + "," + PageSize;
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.GetInfoList<V_User_Equ_RecordMessage>(sql, new { RecordTimeStar, RecordTimeEnd, TrueName });
        }
        /// <summary>
        /// 对接口上报的通行记录进行判断
        /// </summary>
        /// <param name="UserID">用户ID</param>
        /// <param name="DtMacID">设备ID</param>
        /// <param name="Time">时间</param>
        public static bool CheckRecord(string UserID, string DtMacID, string Time)
        {
            //检测表中是否存在重复数据（重复 1 不重复（5秒内的重复数据）0）
            //小于5s的重复数据
            var c = Convert.ToDateTime(Time);
            // The window runs from five seconds before Time up to Time, and Between includes both
            // ends. For a Time of 10:00:07, any row for the same user and device stamped 10:00:02
            // through 10:00:07 counts as a repeat. Time must parse with Convert.ToDateTime, or
            // this throws.
            c = c.AddSeconds(-5);
            var TXsj1 = c.ToString("yyyy-MM-dd HH:mm:ss");

            string sql = " select * from RecordMessage where UserID=@UserID and RecordTime Between @TXsj1 and @Time and DtmacId=@DtMacID";

            SqlConfig sqlBase = new SqlConfig();
            List<RecordMessage> RecordList = sqlBase.GetInfoList<RecordMessage>(sql, new { UserID, TXsj1, Time, DtMacID });
            // Any matching row means a duplicate; an empty or null list means the record is new.
            if (RecordList != null && RecordList.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 校验通行记录标记[针对硬件8]
        /// </summary>
        public static bool CheckRecordForFace8(string UserID, string DtMacID, string Time)
        {
            // Compares whole seconds through SQLite strftime('%s'): a row matches when Time minus
            // its RecordTime is under 5. For Time 10:00:07, a row at 10:00:03 (difference 4)
            // matches and one at 10:00:02 (difference 5) does not. Rows at or after Time also
            // match, since their difference is zero or negative.
            string sql = " select * from RecordMessage where UserID=@UserID and (strftime('%s',@Time)-strftime('%s',RecordTime))<5 and DtmacId=@DtMacID";
            SqlConfig sqlBase = new SqlConfig();
            List<RecordMessage> RecordList = sqlBase.GetInfoList<RecordMessage>(sql, new { UserID, Time, DtMacID });
            if (RecordList != null && RecordList.Count > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 重新提交通行记录
        /// </summary>
        public static bool ReUploadRecord()
        {
            // UploadState is NULL for every row UpdateRecordState has not flagged, so each pass
            // resends only those rows.
            string sql = " select * from RecordMessage where UploadState is NULL";
            SqlConfig sc = new SqlConfig();
            var records = sc.GetInfoList<RecordMessage>(sql);
            if (records != null && records.Count > 0)
            {
                foreach (var item in records)
                {

                    // The device is found by the stored MacCode, and its DtId narrows the user
                    // lookup. Only the first matching user's DtId is used to find the unit and its
                    // XqId.
                    var MacMsg = EquipmentMessageLogical.GetEquipment(item.MacCode);
                    var userMsg = UserMessageLogical.GetUsers(item.UserID, MacMsg.DtId.ToString());
                    if (userMsg != null && userMsg.Count > 0)
                    {
                        var eleMsg = UnitMessageLogical.GetUnit(userMsg[0].DtId);
                        var dic = new System.Collections.Generic.Dictionary<string, string>();
                        dic.Add("xqId", eleMsg.XqId.ToString());
                        dic.Add("userId", item.UserID);
                        dic.Add("dtId", userMsg[0].DtId.ToString());
                        dic.Add("dt_mac_id", item.DtmacId.ToString());
                        dic.Add("type", MacMsg.UnitType.ToString());
                        dic.Add("addtime", item.RecordTime);
                        // The form dictionary takes dt_mac_id from the stored row, while the query
                        // string takes it from the looked-up device.
                        var restr = NetWorkHelper.HttpPost("service=UFace.AddAccessLog", "xqId=" + eleMsg.XqId + "&userId=" + item.UserID + "&dtId=" + MacMsg.DtId + "&dt_mac_id=" + MacMsg.DtMacID + "&type=" + MacMsg.UnitType + "&addtime=" + item.RecordTime, dic);
                        var rs = FromJSON<restModel<object>>(restr);
                        // A row stays NULL unless the reply parses and its code is 0, so a failed
                        // post is tried again on the next call.
                        if (rs != null)
                        {
                            if (rs.result.code == 0)
                            {
                                //此处修改通行纪录上传状态
                                UpdateRecordState(item);
                            }
                        }
                        // The 500 ms pause follows each post and is skipped for rows whose user
                        // lookup found nothing.
                        Thread.Sleep(500);
                    }
                }
                //删除30天前的通行记录
                string sql1 = " select * from RecordMessage where RecordTime<'" + DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd 00:00:00") + "'";
                var oldRecords = sc.GetInfoList<RecordMessage>(sql1);
                if (oldRecords != null && oldRecords.Count > 0)
                {
                    // The old rows' Ids are joined into one in(...) list, so a single delete
                    // removes them all.
                    string sqld = " delete from RecordMessage where Id in(" + string.Join(",", oldRecords.Select(m => m.Id).ToArray()) + ")";
                    sc.UpdateSql(sqld);
                }
                // true only means pending rows existed, not that any of them uploaded.
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// 读取设备通行记录(工作时一直调用）
        /// </summary>
        public static bool GetEquipmentRecord(int xiaoqu_id)
        {
            //计算当前时间前12分钟
            var Time1 = DateTime.Now.AddMinutes(-12).ToString("yyyy-MM-dd HH:mm:ss");
            //当前时间
            var Time2 = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Each call covers the last 12 minutes, so successive calls overlap, and CheckRecord
            // keeps the overlap from adding duplicate rows. The community supplies the device
            // password passed to FaceRecords.
            var com = CommunityLogical.GetCommunity(xiaoqu_id);
            // Every device returned by GetAllEquipment(1) is visited; those with EquipmentType 2
            // are passed over below.
            var equs = EquipmentMessageLogical.GetAllEquipment(1);
            DateTime RecordTime = new DateTime(1970, 1, 1, 8, 0, 0);
            foreach (var equ in equs)
            {
                if (equ.EquipmentType == 2)
                {
                    //通讯机不获取记录
                }
                else
                {
                    // Requests page 0 with 20 records per page over the window. Later pages reuse
                    // the same arguments and change only the page index.
                    var results = FaceRecords(equ.IPAddress, com.XqPwd, "-1", 20, 0, Time1, Time2);
                    if (!results.success)
                    {
                        // A failing device or an empty window is skipped, and the devices after
                        // it are still polled in this call.
                        continue;
                    }
                    if (results.data.pageinfo == null || results.data.pageinfo.total == 0)
                    {
                        continue;
                    }
                    var Index = results.data.pageinfo.index;
                    var Size = results.data.pageinfo.size;
                    // Page 0 reuses the first response; later pages are fetched. size is the
                    // page count, so the loop stops at Index == Size.
                    do
                    {
                        if (Index > 0)
                        {
                            results = FaceRecords(equ.IPAddress, com.XqPwd, "-1", 20, Index, Time1, Time2);
                        }
                        if (!results.success)
                        {
                            break;
                        }
                        // An empty page ends this device's loop early, even when Size says more
                        // pages remain.
                        if (results.data == null || results.data.records.Count == 0)
                        {
                            break;
                        }
                        foreach (var item in results.data.records)
                        {
                            var userId = item.personId;
                            var dtMacId = equ.DtMacID.ToString();
                            // The device time is a millisecond count added to the fixed base
                            // DateTime. For item.time 1500 the result is the base plus 1.5 s, and
                            // formatting keeps whole seconds only, so the half second is dropped.
                            RecordTime = new DateTime(1970, 1, 1, 8, 0, 0);
                            RecordTime = RecordTime.AddMilliseconds(Convert.ToInt64(item.time));
                            var time = RecordTime.ToString("yyyy-MM-dd HH:mm:ss");
                            //将记录插入到表里
                            var check = CheckRecord(userId, dtMacId, time);
                            if (!check)
                            {
                                RecordMessage recordMessage = new RecordMessage()
                                {
                                    DtmacId = equ.DtMacID,
                                    UserID = item.personId,
                                    MacCode = equ.MacCode,
                                    RecordTime = (new DateTime(1970, 1, 1, 8, 0, 0)).AddMilliseconds(Convert.ToInt64(item.time)).ToString("yyyy-MM-dd HH:mm:ss")
                                };
                                // Only a successful insert is posted; a record whose insert fails
                                // is neither sent nor kept for ReUploadRecord.
                                var insert = InsertRecordMessage(recordMessage);
                                if (insert)
                                {
                                    //记录提交到服务器
                                    var dic = new System.Collections.Generic.Dictionary<string, string>();
                                    dic.Add("xqId", xiaoqu_id.ToString());
                                    dic.Add("userId", item.personId);
                                    dic.Add("dtId", equ.DtId.ToString());
                                    dic.Add("dt_mac_id", equ.DtMacID.ToString());
                                    dic.Add("type", equ.UnitType.ToString());
                                    dic.Add("addtime", recordMessage.RecordTime);
                                    var restr = NetWorkHelper.HttpPost("service=UFace.AddAccessLog", "xqId=" + xiaoqu_id + "&userId=" + item.personId + "&dtId=" + equ.DtId + "&dt_mac_id=" + equ.DtMacID + "&type=" + equ.UnitType + "&addtime=" + recordMessage.RecordTime, dic);
                                    var rs = FromJSON<restModel<object>>(restr);
                                    if (rs != null)
                                    {
                                        if (rs.result.code == 0)
                                        {
                                            // When the post fails, the inserted row keeps
                                            // UploadState NULL and ReUploadRecord resends it
                                            // later.
                                            UpdateRecordState(recordMessage);
                                        }
                                    }
                                }
                            };
                        }
                        Index++;
                    } while (Index < Size);
                }
            }
            // Returns true no matter how each device fared; failed posts show only as rows left
            // for ReUploadRecord.
            return true;
        }
        /// <summary>
        ///  读取设备通行记录(手动提交通行记录)
        /// </summary>
        public static bool GetEquipmentRecord(int xiaoqu_id, string equid, string CheckTime)
        {
            // The window is the whole calendar day of CheckTime, from 00:00:00 to 23:59:59.
            var Time1 = Convert.ToDateTime(CheckTime).ToString("yyyy-MM-dd 00:00:00");
            var Time2 = Convert.ToDateTime(CheckTime).ToString("yyyy-MM-dd 23:59:59");
            var com = CommunityLogical.GetCommunity(xiaoqu_id);
            // RecordTime is never reassigned here, because AddMilliseconds returns a new value, so
            // every record is offset from the same base.
            DateTime RecordTime = new DateTime(1970, 1, 1, 8, 0, 0);

            // equid must parse as an int; it selects exactly one device, and its type is not
            // checked.
            var equ = EquipmentMessageLogical.GetEquipment(Convert.ToInt32(equid));
            ResultRecordsInfo results = FaceRecords(equ.IPAddress, com.XqPwd, "-1", 20, 0, Time1, Time2);
            // UploadRecord is invoked directly, so a handler must be attached before this method
            // runs or this first call throws a NullReferenceException.
            UploadRecord("请求设备通行记录");
            if (!results.success)
            {
                UploadRecord("请求失败," + results.msg);
                // Returns false only for a failed or empty first page. Once paging starts, the
                // result is true even if a later page breaks the loop.
                return false;
            }
            if (results.data.pageinfo == null || results.data.pageinfo.total == 0)
            {
                UploadRecord("请求失败,未获取到有效数据");
                return false;
            }
            UploadRecord("查询到" + results.data.pageinfo.total + "条数据,共" + results.data.pageinfo.size + "页");
            // Sends the whole first-page response as JSON to the progress handler.
            UploadRecord(ToJSON(results));
            UploadRecord("开始分批次进行提交");
            var Index = results.data.pageinfo.index;
            var Size = results.data.pageinfo.size;
            do
            {
                if (Index > 0)
                {
                    results = FaceRecords(equ.IPAddress, com.XqPwd, "-1", 20, Index, Time1, Time2);
                }
                if (!results.success)
                {
                    UploadRecord("获取错误," + results.msg);
                    break;
                }
                if (results.data == null || results.data.records.Count == 0)
                {
                    UploadRecord("未获取到有效数据,");
                    break;
                }
                foreach (var item in results.data.records)
                {
                    UploadRecord("提交 " + item.personId + " " + RecordTime.AddMilliseconds(Convert.ToInt64(item.time)).ToString("yyyy-MM-dd HH:mm:ss"));
                    //将记录插入到表里
                    if (!CheckRecord(item.personId, equ.DtMacID.ToString(), RecordTime.AddMilliseconds(Convert.ToInt64(item.time)).ToString("yyyy-MM-dd HH:mm:ss")))
                    {
                        RecordMessage recordMessage = new RecordMessage()
                        {
                            DtmacId = equ.DtMacID,
                            UserID = item.personId,
                            MacCode = equ.MacCode,
                            RecordTime = RecordTime.AddMilliseconds(Convert.ToInt64(item.time)).ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        var insert = InsertRecordMessage(recordMessage);
                        if (insert)
                        {
                            UploadRecord("提交 " + item.personId + " " + RecordTime.AddMilliseconds(Convert.ToInt64(item.time)).ToString("yyyy-MM-dd HH:mm:ss") + " 提交完成");
                            //记录提交到服务器
                            var dic = new System.Collections.Generic.Dictionary<string, string>();
                            dic.Add("xqId", xiaoqu_id.ToString());
                            dic.Add("userId", item.personId);
                            dic.Add("dtId", equ.DtId.ToString());
                            dic.Add("dt_mac_id", equ.DtMacID.ToString());
                            dic.Add("type", equ.UnitType.ToString());
                            dic.Add("addtime", recordMessage.RecordTime);
                            var restr = NetWorkHelper.HttpPost("service=UFace.AddAccessLog", "xqId=" + xiaoqu_id + "&userId=" + item.personId + "&dtId=" + equ.DtId + "&dt_mac_id=" + equ.DtMacID + "&type=" + equ.UnitType + "&addtime=" + recordMessage.RecordTime, dic);
                            var rs = FromJSON<restModel<object>>(restr);
                            // Unlike the polling path, a failed or unparsed reply is echoed in
                            // full to the progress handler.
                            if (rs != null && rs.result.code == 0)
                            {
                                //此处修改通行纪录上传状态
                                UpdateRecordState(recordMessage);
                                UploadRecord("上传通行纪录成功\r\n");
                            }
                            else
                            {

                                UploadRecord("上传通行纪录失败,原因：" + restr + "\r\n");
                            }
                        }
                    };
                }
                // Reported for each page processed, including pages whose records were all
                // duplicates.
                UploadRecord("第" + (Index + 1) + "页提交完毕");
                Index++;
            } while (Index < Size);
            return true;
        }
        //通行纪录
        public delegate void OptionRecordCallBack(string Text);
        //读取设备通行记录
        public delegate void UploadRecordCallBack(string Text);
    }
}
