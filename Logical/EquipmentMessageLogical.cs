/*
 * Keeps a local EquipmentMessage table of face devices in step with a remote unit service, and
 * sends commands to the devices. GetEquipmentMessage rebuilds everything. It reads the service
 * through GetElevatorAPI, wipes the unit and device tables, then reinserts each unit with its
 * devices, reporting a total, per-unit steps and completion through the three bind events.
 * GetSyncData only adds what is missing, then pages through users twenty at a time, storing and
 * pushing them while logging through SyncDataCallBack. CheckUnonline marks devices offline when
 * their UpdateTime, written by UpdateHeartTime, is over two minutes old. Each event a method
 * raises must have a subscriber before the call, since they are invoked without a subscriber
 * check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LibTools;
using DataFace;
using System.Data;

namespace Logical
{
    /// <summary>
    /// Holds no state besides the static events. All data lives in database tables, and each method
    /// creates its own SqlDBHelper.SqlConfig for its statements.
    /// </summary>
    public static class EquipmentMessageLogical
    {
        /// <summary>
        /// 绑定后回调设备数
        /// </summary>
        /// <param name="MacCount"></param>
        public delegate void EquipmentMsgCallBack(int MacCount);
        /// <summary>
        /// 绑定后回调步长
        /// </summary>
        /// <param name="StepNum"></param>
        public delegate void EquipmentProssBarCallBack(int StepNum);
        /// <summary>
        /// 绑定结束
        /// </summary>
        public delegate void EquipmentFinishCallBack();



        /// <summary>
        /// Raised once by GetEquipmentMessage with the number of device IPs to bind, counting each
        /// non-empty UFaceIP and CFaceIP separately. On a failed fetch it receives 10.
        /// </summary>
        public static event EquipmentMsgCallBack EquipMentCallBack;
        /// <summary>
        /// Raised with the row count of each unit batch that was inserted. Skipped IPs and failed
        /// inserts add nothing, so the steps can sum to less than the EquipMentCallBack total.
        /// </summary>
        public static event EquipmentProssBarCallBack EquipMentProssBar;
        /// <summary>
        /// Raised at the end of GetEquipmentMessage on both the success and the failure path.
        /// </summary>
        public static event EquipmentFinishCallBack EquipmentFinish;
        public static event EventSyncDataCallBackHandler SyncDataCallBack;//用于实时显示同步数据日志
        /// <summary>
        /// Raised after the user paging loop, even when the unit fetch failed or no users came
        /// back.
        /// </summary>
        public static event EventSyncDataFinishedHandler SyncDataFinished;//同步数据完成后触发事件

        public delegate void EventSyncDataCallBackHandler(string Msg);
        public delegate void EventSyncDataFinishedHandler();

        public delegate void CheckHeartHandler(string Msg);
        /// <summary>
        /// Besides heartbeat warnings, it also receives the full outgoing request JSON from
        /// GetDeviceInfo.
        /// </summary>
        public static event CheckHeartHandler CheckHeartMsg;//心跳检测

        /// <summary>
        /// 心跳检测，自检在线状态
        /// </summary>
        /// <returns></returns>
        public static bool CheckUnonline(string xiaoquid)
        {
              
            // The rows from GetUnit(xiaoquid) supply BuildingNum values, and each is expanded with
            // a second GetUnit call into that building's units. The ?. makes allUnitdb null when
            // the first call returns null, and the next check treats that like an empty list.
            List<Model.db.UnitMessage> allUnitdb = UnitMessageLogical.GetUnit(xiaoquid)?.SelectMany(b => UnitMessageLogical.GetUnit(xiaoquid, b.BuildingNum)).ToList();
            if (allUnitdb != null && allUnitdb.Count > 0)
            {
                // Distinct keeps each DtId once, so a unit id repeated by the expansion is checked
                // only once.
                int[] dtids = (from m in allUnitdb select m.DtId).Distinct().ToArray();
                if (dtids != null&& dtids.Length>0)
                {
                     
                    foreach (var item in dtids)
                    {
                        // Comma-separated Ids of stale devices for the current DtId. It is reset
                        // for every DtId, so UpdateEquipmentOnlineStatus runs at most once per
                        // unit.
                        string ids = "";
                        // isOnline 1 returns only rows with OnlineStatus=1 whose DtId matches or
                        // is 0. Devices already marked offline are not reported again. A row with
                        // DtId 0 is fetched for every DtId, so it can be reported once per unit.
                        List<Model.db.EquipmentMessage> all = GetEquipments(item.ToString(), 1);
                        foreach (var equs in all)
                        {
                            //心跳时间为空
                            if (string.IsNullOrEmpty(equs.UpdateTime))
                            {
                                // A device without a heartbeat gets the current time as its
                                // starting point, so it can only be judged stale two minutes from
                                // now.
                                UpdateHeartTime(equs.MacCode, equs.Session, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            }
                            else
                            {
                                //计算心跳，超过2分钟则算为异常
                                TimeSpan interval = (DateTime.Now - Convert.ToDateTime(equs.UpdateTime));
                                // TotalMinutes is fractional: a gap of 2 minutes 1 second (about
                                // 2.017) counts as stale, while exactly 2:00 does not. An
                                // UpdateTime that Convert.ToDateTime cannot parse throws here.
                                if (interval.TotalMinutes > 2)
                                {
                                    // Each stale device gives two log lines: a timestamp, then its
                                    // IP.
                                    CheckHeartMsg(">>>>" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                    CheckHeartMsg(">>>>设备(" + equs.IPAddress + ")心跳异常");
                                    // Ids 4 and then 9 build "4,9", the form
                                    // UpdateEquipmentOnlineStatus filters and splits.
                                    if (string.IsNullOrEmpty(ids))
                                        ids = equs.Id.ToString();
                                    else
                                        ids += "," + equs.Id.ToString();
                                }
                            }
                        }
                        if (!string.IsNullOrEmpty(ids))
                        {
                            // Sets OnlineStatus=0 for the collected Ids. They then drop out of the
                            // isOnline=1 query on later checks until UpdateHeartTime sets them
                            // back to 1.
                            UpdateEquipmentOnlineStatus(ids);
                        }
                    }
                }
            }
            // Returns true whatever was found. Stale devices are reported only through
            // CheckHeartMsg and the status update.
            return true;
        }


        /// <summary>
        /// Full rebuild. It announces the device count, deletes all units and all devices, then
        /// reinserts each unit and, if that insert succeeds, its devices in one batch. The argument
        /// is only used through ToString, so any value whose text is the community id works.
        /// </summary>
        public static void GetEquipmentMessage(object xiaoqu_id)
        {
            // A null result covers both an unparseable reply and a non-zero result code, as
            // GetElevatorAPI returns null for either.
            Model.restModel<List<Model.ElevatorMessageAPI>> result = GetElevatorAPI(xiaoqu_id.ToString());
            if (result != null)
            {
                //获取到的设备总数
                List<Model.ElevatorMessageAPI> data = result.result.info;
                // Each device entry can carry both IPs, and every non-empty one counts once. For
                // example, entries {UFaceIP, CFaceIP} and {UFaceIP only} give 1 + 2 = 3. The count
                // is taken before any duplicate IP is skipped, so it can exceed the rows inserted.
                int eqcount = data.Sum(m => m.deviceList.Where(n => !string.IsNullOrEmpty(n.CFaceIP)).Count());
                eqcount += data.Sum(m => m.deviceList.Where(n => !string.IsNullOrEmpty(n.UFaceIP)).Count());
                // Raised before the tables are cleared, so the subscriber has the total before the
                // first progress step.
                EquipMentCallBack(eqcount);
                //清除单元表
                UnitMessageLogical.ClearElevator();
                //清除设备表
                ClearEquipmentData();
                // ClearEquipmentData has already emptied EquipmentMessage, so CheckEquipment below
                // only finds rows batch-inserted for earlier units in this same run.
                foreach (Model.ElevatorMessageAPI item in data)
                {
                    Model.db.UnitMessage unit = new Model.db.UnitMessage();
                    unit.DtId = item.id;
                    // item.unit must contain a '-'. The text before it becomes BuildingNum and the
                    // text after it UnitNum, so "3-2" gives 3 and 2. Without a dash, the [1] index
                    // throws; any text after a second dash is dropped.
                    unit.BuildingNum = item.unit.Split('-')[0];
                    unit.UnitNum = item.unit.Split('-')[1];
                    unit.Control = item.cm;
                    // The reply carries xiaoqu_id as text, and it must parse as an int.
                    unit.XqId = Convert.ToInt32(item.xiaoqu_id);
                    unit.DtType = item.lx;
                    // Devices are added only when the unit row was inserted. A failed unit also
                    // skips its devices and its progress step.
                    bool isInsert = UnitMessageLogical.InsertElevator(unit);
                    if (isInsert)
                    {
                        //插入单元成功，设备表插入对应设备
                        List<Model.db.EquipmentMessage> list = new List<Model.db.EquipmentMessage>();
                        foreach (var equ in item.deviceList)
                        {
                            if (!string.IsNullOrEmpty(equ.UFaceIP))
                            {
                                // CheckEquipment here ignores the type, so an IP that already
                                // exists as either device type is skipped; the CFaceIP of the same
                                // entry is still checked. Rows added to list earlier in this unit
                                // are not in the database yet, so repeats within one unit are not
                                // caught.
                                if (CheckEquipment(equ.UFaceIP))
                                {
                                    //已存在则不插入
                                }
                                else
                                {
                                    Model.db.EquipmentMessage Face = new Model.db.EquipmentMessage();
                                    Face.DtId = equ.dtid;
                                    Face.DtMacID = equ.dt_mac_id;
                                    Face.InitStatus = 0;
                                    Face.IPAddress = equ.UFaceIP;
                                    Face.MacCode = "";
                                    // New rows start with an empty MacCode and OnlineStatus "0".
                                    // UpdateEquipmentMac or UpdateEquipmentMacCode later fill
                                    // MacCode and set OnlineStatus to 1.
                                    Face.OnlineStatus = "0";
                                    Face.Status = 1;
                                    // UFaceIP devices are stored as EquipmentType 1 and CFaceIP
                                    // devices as type 2. CheckEquipment, GetEquipmentType and
                                    // UpdateEquipments all rely on this split.
                                    Face.EquipmentType = 1;
                                    Face.UnitType = equ.type;
                                    list.Add(Face);
                                }
                            }
                            if (!string.IsNullOrEmpty(equ.CFaceIP))
                            {
                                if (CheckEquipment(equ.CFaceIP))
                                {
                                    // continue only skips what remains of this device entry, and
                                    // the CFaceIP block is its last step, so it acts like the
                                    // empty branch used for UFaceIP.
                                    continue;
                                }
                                else
                                {
                                    Model.db.EquipmentMessage Face = new Model.db.EquipmentMessage();
                                    Face.DtId = equ.dtid;
                                    Face.DtMacID = equ.dt_mac_id;
                                    Face.InitStatus = 0;
                                    Face.IPAddress = equ.CFaceIP;
                                    Face.MacCode = "";
                                    Face.OnlineStatus = "0";
                                    Face.Status = 1;
                                    Face.EquipmentType = 2;
                                    Face.UnitType = equ.type;
                                    list.Add(Face);
                                }
                            }
                        }
                        // One batch insert per unit. On success, the batch size is reported as
                        // progress: a unit adding one type 1 and one type 2 device steps the bar
                        // by 2.
                        bool isEquipmentInsert = InsertEquipmentMsgBatch(list);
                        if (isEquipmentInsert) { EquipMentProssBar(list.Count); }
                    }
                }
                // Completion is raised after the last unit whether or not individual inserts
                // failed.
                EquipmentFinish();
            }
            else
            {
                //回调错误的数据
                EquipMentCallBack(10);
                // The failure path keeps the same event order (total, progress, finish), with the
                // total and the single step both 10, so the total is reached at once.
                EquipMentProssBar(10);
                EquipmentFinish();
            }
        }

        /// <summary>
        /// Incremental sync. Unlike GetEquipmentMessage, nothing is deleted: missing units and
        /// devices are added, then users are fetched page by page, stored and pushed to the
        /// devices.
        /// </summary>
        public static void GetSyncData(object xiaoqu_id)
        {
            //这里两步指单元和设备
            SyncDataCallBack("获取单元信息以及单元设备信息");
            //首次用户登录直接获取设备数据
            Model.restModel<List<Model.ElevatorMessageAPI>> result = GetElevatorAPI(xiaoqu_id.ToString());
            // result.result.info is read only after the null check. An empty info list is handled
            // like a failed fetch, but the user phase below still runs in both cases.
            if (result != null && result.result.info.Count > 0)
            {
                SyncDataCallBack("单元信息以及单元设备信息获取成功....");
                SyncDataCallBack("比对单元信息以及单元设备信息....");
                foreach (Model.ElevatorMessageAPI item in result.result.info)
                {
                    //首先检查单元有没有缺失
                    bool isUnitExists = UnitMessageLogical.CheckUnit(item.id, item.unit.Split('-')[0], item.unit.Split('-')[1], item.lx);
                    if (isUnitExists)
                    {
                        //如果单元存在，则执行对比设备的逻辑
                        foreach (var equ in item.deviceList.Where(m => !string.IsNullOrEmpty(m.UFaceIP) || !string.IsNullOrEmpty(m.CFaceIP)))
                        {
                            //Face3设备
                            if (!string.IsNullOrEmpty(equ.UFaceIP))
                            {
                                // Here CheckEquipment is given the type, so an IP stored only as
                                // the other type does not block the insert, unlike the untyped
                                // check in GetEquipmentMessage.
                                bool isEquipmentExists = CheckEquipment(equ.UFaceIP.ToString(), 1);
                                if (!isEquipmentExists)
                                {
                                    SyncDataCallBack("新增Face3设备绑定信息,IP:" + equ.UFaceIP);
                                    Model.db.EquipmentMessage Face = new Model.db.EquipmentMessage();
                                    Face.DtId = equ.dtid;
                                    Face.DtMacID = equ.dt_mac_id;
                                    Face.InitStatus = 0;
                                    Face.IPAddress = equ.UFaceIP;
                                    Face.MacCode = "";
                                    Face.OnlineStatus = "0";
                                    Face.Status = 1;
                                    Face.EquipmentType = 1;
                                    Face.UnitType = equ.type;
                                    // Devices of an existing unit are inserted one row at a time.
                                    // InsertEquipmentMsg's column list leaves out UserName,
                                    // PassWord and Session.
                                    InsertEquipmentMsg(Face);
                                }
                            }
                            //Face8设备
                            if (!string.IsNullOrEmpty(equ.CFaceIP))
                            {
                                bool isEquipmentExists = CheckEquipment(equ.CFaceIP.ToString(), 2);
                                if (!isEquipmentExists)
                                {
                                    SyncDataCallBack("新增Face8设备绑定信息,IP:" + equ.CFaceIP);
                                    Model.db.EquipmentMessage Face = new Model.db.EquipmentMessage();
                                    Face.DtId = equ.dtid;
                                    Face.DtMacID = equ.dt_mac_id;
                                    Face.InitStatus = 0;
                                    Face.IPAddress = equ.CFaceIP;
                                    Face.MacCode = "";
                                    Face.OnlineStatus = "0";
                                    Face.Status = 1;
                                    Face.EquipmentType = 2;
                                    Face.UnitType = equ.type;
                                    InsertEquipmentMsg(Face);
                                }
                            }
                        }
                    }
                    else
                    {
                        //如果单元不存在，则新增
                        SyncDataCallBack("新增单元信息：" + item.unit);
                        Model.db.UnitMessage unit = new Model.db.UnitMessage();
                        unit.DtId = item.id;
                        unit.BuildingNum = item.unit.Split('-')[0];
                        unit.UnitNum = item.unit.Split('-')[1];
                        unit.Control = item.cm;
                        unit.XqId = Convert.ToInt32(item.xiaoqu_id);
                        unit.DtType = item.lx;
                        bool isInsert = UnitMessageLogical.InsertElevator(unit);
                        if (isInsert)
                        {
                            //插入单元成功，设备表插入对应设备
                            List<Model.db.EquipmentMessage> list = new List<Model.db.EquipmentMessage>();
                            // For a newly inserted unit, every listed IP is added without a
                            // CheckEquipment lookup.
                            foreach (var equ in item.deviceList)
                            {
                                if (!string.IsNullOrEmpty(equ.UFaceIP))
                                {
                                    SyncDataCallBack("新增Face3设备绑定信息,IP:" + equ.UFaceIP);
                                    Model.db.EquipmentMessage Face = new Model.db.EquipmentMessage();
                                    Face.DtId = equ.dtid;
                                    Face.DtMacID = equ.dt_mac_id;
                                    Face.InitStatus = 0;
                                    Face.IPAddress = equ.UFaceIP;
                                    Face.MacCode = "";
                                    Face.OnlineStatus = "0";
                                    Face.Status = 1;
                                    Face.EquipmentType = 1;
                                    Face.UnitType = equ.type;
                                    list.Add(Face);
                                }
                                if (!string.IsNullOrEmpty(equ.CFaceIP))
                                {
                                    SyncDataCallBack("新增Face8设备绑定信息,IP:" + equ.CFaceIP);
                                    Model.db.EquipmentMessage Face = new Model.db.EquipmentMessage();
                                    Face.DtId = equ.dtid;
                                    Face.DtMacID = equ.dt_mac_id;
                                    Face.InitStatus = 0;
                                    Face.IPAddress = equ.CFaceIP;
                                    Face.MacCode = "";
                                    Face.OnlineStatus = "0";
                                    Face.Status = 1;
                                    Face.EquipmentType = 2;
                                    Face.UnitType = equ.type;
                                    list.Add(Face);
                                }
                            }
                           // The batch result is not checked and no progress event is raised; only
                           // the log lines above show what was added.
                           InsertEquipmentMsgBatch(list);
                        }
                    }
                }
            }
            else
            {
                SyncDataCallBack("单元信息以及单元设备信息获取失败....");
            }
            //开始下一步，获取用户列表
            Model.UserAPIData userNet = UserMessageLogical.GetUserApi(xiaoqu_id.ToString(), "1", "20");
            // userCount sums the rows received so far, and num is the next page to fetch. The loop
            // ends once userCount reaches the total of the latest page, or when a page comes back
            // null or empty.
            int userCount = 0;
            int num = 1;
            do
            {
                if (num > 1)
                {
                    userNet = UserMessageLogical.GetUserApi(xiaoqu_id.ToString(), num.ToString(), "20");
                }
                // A null or empty page, including page 1, ends the loop through break. The while
                // condition is therefore never evaluated with a null userNet.
                if (userNet != null && userNet.list.Count > 0)
                {
                    // Shows the rows processed before this page, for example 0/45 on page 1 and
                    // 20/45 on page 2.
                    SyncDataCallBack("获取到用户信息,开始与本地数据比对(" + userCount + "/" + userNet.total + ")....");
                    List<Model.db.UserMessage> list = new List<Model.db.UserMessage>();
                    List<Model.db.UserMessage> Updatelist = new List<Model.db.UserMessage>();
                    foreach (Model.UserMessageAPI data in userNet.list)
                    {
                        // The lookup receives UserId, XqId and DtId together for each row of the
                        // page.
                        bool isExists = UserMessageLogical.CheckUserMsg(new Model.db.UserMessage { UserId = data.user_id, XqId = Convert.ToInt32(xiaoqu_id), DtId = data.dt_id });
                        if (!isExists)
                        {
                            SyncDataCallBack("新用户:" + data.true_name + " 准备添加到本地数据");
                            Model.db.UserMessage user = new Model.db.UserMessage();
                            // yxq_end is reformatted to the same yyyy-MM-dd HH:mm:ss text used for
                            // heartbeat times. This line is outside the try below, so a value that
                            // does not parse throws out of GetSyncData before SyncDataFinished.
                            user.ActiveDate = Convert.ToDateTime(data.yxq_end).ToString("yyyy-MM-dd HH:mm:ss");
                            user.DtId = data.dt_id;
                            user.FaceUrl = data.face_url;
                            user.Lcqx = data.lcqx;
                            user.True_Name = data.true_name;
                            user.UserId = data.user_id;
                            user.XqId = Convert.ToInt32(xiaoqu_id);
                            user.ActiveTime_Star = data.start_time;
                            user.ActiveTime_End = data.end_time;
                            // PassTime joins the two times with a dash: start 08:00 and end 18:00
                            // give "08:00-18:00".
                            user.PassTime = data.start_time + "-" + data.end_time;
                            user.IsVisit = 0;
                            user.State = 0;
                            list.Add(user);
                            // Updatelist collects both new and changed users; all of them are
                            // pushed to the devices once the new ones in list are inserted.
                            Updatelist.Add(user);

                        }
                        else
                        {
                            //已存在则更新
                            Model.db.UserMessage user = new Model.db.UserMessage();
                            user.UserId = data.user_id;
                            user.True_Name = data.true_name;
                            user.Lcqx = data.lcqx;
                            user.DtId = data.dt_id;
                            user.ActiveDate = Convert.ToDateTime(data.yxq_end).ToString("yyyy-MM-dd HH:mm:ss");
                            user.FaceUrl = data.face_url;
                            user.XqId = Convert.ToInt32(xiaoqu_id);
                            user.ActiveTime_Star = data.start_time;
                            user.ActiveTime_End = data.end_time;
                            user.PassTime = data.start_time + "-" + data.end_time;
                            user.IsVisit = 0;
                            user.State = 0;
                            // Existing users are updated right away, one call each, while new ones
                            // wait for the batch insert below. These updates stay in place even if
                            // the later device push fails.
                            UserMessageLogical.UpdateUserMsg(user);
                            Updatelist.Add(user);
                        }
                    }
                    //数据比对完，开始下发至设备
                    if (Updatelist.Count > 0)
                    {
                        try
                        {
                            // list is empty when the page held only existing users;
                            // InsertUserBatch is still called before the push.
                            UserMessageLogical.InsertUserBatch(list);
                            SyncDataCallBack("准备下发用户基本信息至设备");
                            SyncDataCallBack("开始下发用户信息...过程可能需要等待几分钟,请勿终止或关闭程序.");
                            // The push runs after the local insert, so a failure here leaves the
                            // users stored locally. The catch only logs the message, and the loop
                            // goes on to the next page.
                            UserMessageLogical.SyncUser(Updatelist);
                            SyncDataCallBack("用户数据下发完成");
                        }
                        catch(Exception ex)
                        {
                            SyncDataCallBack("用户数据下发时出现异常,信息："+ex.Message);
                        }
                      
                    }
                    // Counted whether or not the push succeeded, so a failed page is not fetched
                    // again.
                    userCount += userNet.list.Count;
                    num++;
                }
                else
                {
                    SyncDataCallBack("未获取到用户信息，本次同步数据结束.");
                    break;
                }
            } while (userCount < userNet.total);

            SyncDataCallBack("本次同步数据结束");
            // Raised on every path that leaves the loop normally, including a failed unit fetch
            // and an empty first user page.
            SyncDataFinished();
            return;
        }



        /// <summary>
        /// 公用部分
        /// </summary>

        #region 接口

        /// <summary>
        /// 接口 设备获取
        /// </summary>
        /// <param name="xiaoqu_id"></param>
        private static Model.restModel<List<Model.ElevatorMessageAPI>> GetElevatorAPI(string xiaoqu_id)
        {
            // The community id is sent twice: as an xqId header and in the form body as xqId=....
            Dictionary<string, string> head = new Dictionary<string, string>();
            head.Add("xqId", xiaoqu_id);
            string Data = "xqId=" + xiaoqu_id;
            string result = NetWorkHelper.HttpPost("service=UFace.GetUnitInfo",Data, head);
            // A failed parse and a non-zero code both give null, so callers never see the error
            // code.
            Model.restModel<List<Model.ElevatorMessageAPI>> _result = JsonNewtonsoft.FromJSON<Model.restModel<List<Model.ElevatorMessageAPI>>>(result);
            if (_result != null && _result.result.code == 0)
            {
                return _result;
            }
            else
            {
                return null;
            }

        }

        #endregion


        #region 数据库操作


        #region 清除设备绑定数据

        /// <summary>
        /// Deletes the device rows of every unit. This private overload is called only by
        /// GetEquipmentMessage's full rebuild.
        /// </summary>
        private static void ClearEquipmentData()
        {
            string SQlStr = " delete from EquipmentMessage ";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            config.UpdateSql(SQlStr);
        }

        /// <summary>
        /// Deletes one unit's devices. UpdateEquipments and DeleteEquipment call it after reading
        /// that unit's rows.
        /// </summary>
        private static void ClearEquipmentData(string Dtid)
        {
            string SQlStr = " delete from EquipmentMessage where dtid=@Dtid";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            config.UpdateSql(SQlStr, new { Dtid });
        }
        #endregion

        #region 插入绑定列表
        /// <summary>
        /// 批量插入[推荐使用]
        /// </summary>
        /// <param name="Equipment"></param>
        public static bool InsertEquipmentMsgBatch(List<Model.db.EquipmentMessage> Equipment)
        {
          
            // Also writes UserName, PassWord and Session, so rows carried over by UpdateEquipments
            // keep their stored credentials and session.
            string SqlStr = " Insert into EquipmentMessage(DtId,DtMacID,UnitType,IPAddress,MacCode,OnlineStatus,InitStatus,Status,UserName,PassWord,Session,EquipmentType) Values(@DtId,@DtMacID,@UnitType,@IPAddress,@MacCode,@OnlineStatus,@InitStatus,@Status,@UserName,@PassWord,@Session,@EquipmentType)";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
           return  config.InsertBatch<Model.db.EquipmentMessage>(SqlStr, Equipment);
        }
        /// <summary>
        /// 插入单条设备
        /// </summary>
        /// <param name="Equipment"></param>
        public static bool InsertEquipmentMsg(Model.db.EquipmentMessage Equipment)
        {

            // The same insert without UserName, PassWord and Session, which this statement does
            // not set. It returns UpdateSql's result.
            string SqlStr = "Insert into EquipmentMessage(DtId,DtMacID,UnitType,IPAddress,MacCode,OnlineStatus,InitStatus,Status,EquipmentType) Values(@DtId,@DtMacID,@UnitType,@IPAddress,@MacCode,@OnlineStatus,@InitStatus,@Status,@EquipmentType)";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr, Equipment);
        }


        #endregion






        #region 获取设备列表


        /// <summary>
        /// 根据小区获取指定设备
        /// </summary>
        /// <param name="dtid"></param>
        public static List<Model.db.EquipmentMessage> GetEquipments(string dtid,int isOnline=0)
        {
            // isOnline 0 adds no status filter, 1 keeps OnlineStatus=1, and any other positive
            // value keeps OnlineStatus=0. Rows with DtId 0 match every dtid, and rows with an
            // empty IPAddress are excluded.
            string SqlStr = " select * from EquipmentMessage where IPAddress<>'' and  (DtId=@dtid or DtId=0)" + (isOnline>0 ? (isOnline==1?" and OnlineStatus=1":" and OnlineStatus=0") :"");
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfoList<Model.db.EquipmentMessage>(SqlStr, new { dtid });
        }
        /// <summary>
        /// 根据设备MAC信息获取设备信息
        /// </summary>
        /// <param name="MacCode"></param>
        public static Model.db.EquipmentMessage GetEquipment(string MacCode)
        {
            string SqlStr = " select * from EquipmentMessage where MacCode=@MacCode ";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfo<Model.db.EquipmentMessage>(SqlStr, new { MacCode });
        }
        /// <summary>
        /// 根据设备ID获取设备信息
        /// </summary>
        /// <param name="Equipmentid"></param>
        /// <returns></returns>
        public static Model.db.EquipmentMessage GetEquipment(int Equipmentid)
        {
            // Looks up a single row by id; SetFaceIO and ReStarFace8 build their requests from it.
            string SqlStr = " select * from EquipmentMessage where id='" + Equipmentid + "' ";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfo<Model.db.EquipmentMessage>(SqlStr);
        }
        /// <summary>
        /// 根据设备IP获取设备信息
        /// </summary>
        /// <param name="IPAddress"></param>
        /// <param name="EquipmentType"></param>
        /// <returns></returns>
        public static Model.db.EquipmentMessage GetEquipment(string IPAddress,int EquipmentType)
        {
            // Matches one IP with one exact type. Unlike CheckEquipment, there is no
            // zero-means-any case.
            string SqlStr = " select * from EquipmentMessage where IPAddress=@IPAddress and EquipmentType=" + EquipmentType;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfo<Model.db.EquipmentMessage>(SqlStr, new { IPAddress });
        }

        /// <summary>
        /// 检测是否已存在
        /// </summary>
        /// <returns></returns>
        public static bool CheckEquipment(string IPAddress,int EquipmentType=0)
        {
            // Only id is selected, so the returned object is used just for its Id.
            string SqlStr = " select id from EquipmentMessage where IPAddress=@IPAddress";
            // EquipmentType 0, the default, checks the IP across both types; 1 or 2 narrows the
            // check to that type.
            if (EquipmentType > 0)
            {
                SqlStr += " and EquipmentType=" + EquipmentType;
            }
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            Model.db.EquipmentMessage data = config.GetInfo<Model.db.EquipmentMessage>(SqlStr, new { IPAddress });
            // A row counts as existing only when its id is positive.
            if (data != null && data.Id > 0)
            {
                return true;
            }
            return false;
        }

        #endregion
        #region 修改设备MAC地址
        /// <summary>
        /// 修改设备的MAC地址
        /// </summary>
        /// <param name="IP"></param>
        /// <param name="Id"></param>
        public static bool UpdateEquipmentMac(string IP, int Id)
        {

            // The MAC code is read from the device at IP through FaceHelper before any database
            // change.
            string MacCode = FaceHelper.getDeviceKey(IP);
            string SqlStr = " update EquipmentMessage set MacCode=@MacCode,OnlineStatus=1  where id=" + Id;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();

            // InitStatus is set to 2 before the MacCode update and regardless of its result, so
            // the step can read 2 even if the second update fails.
            UpdateInitStep(Id, 2);

            return config.UpdateSql(SqlStr, new { MacCode });
        }
        /// <summary>
        /// 修改设备的MAC地址
        /// </summary>
        /// <param name="MacCode"></param>
        public static bool UpdateEquipmentMacCode(string MacCode, string Session, int Id)
        {

            // Besides MacCode, stores the Session that GetDeviceInfo, SetFaceIO and ReStarFace8
            // split on '_' to get their UUID.
            string SqlStr = " update EquipmentMessage set MacCode=@MacCode,Session=@Session,OnlineStatus=1  where id=" + Id;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr, new { MacCode, Session });
        }
        #endregion

        #region 修改Face8设备的wifi信息
        /// <summary>
        /// 修改设备的wifi信息
        /// </summary>
        /// <param name="id"></param>
        public static bool UpdateEquipmentWifi(int id, string DNS, string Gateway, string Pwd, string SSID)
        {

            // Changes only the four network fields; MacCode and the status columns are untouched.
            string SqlStr = " update EquipmentMessage set DNS=@DNS,Gateway=@Gateway,Pwd=@Pwd,SSID=@SSID where id=" + id + " ";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr, new { DNS, Gateway, Pwd, SSID });
        }
        #endregion

        #region 设备绑定步骤
        /// <summary>
        /// 修改设备绑定的状态
        /// </summary>
        public static bool UpdateInitStep(int Id, int StepNum)
        {
            // StepNum is written as given. The only value this file passes is 2, from
            // UpdateEquipmentMac.
            string SqlStr = " update EquipmentMessage set InitStatus=" + StepNum + " where id=" + Id;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr);
        }
        #endregion

        #region 记录心跳时间
        /// <summary>
        /// 记录心跳
        /// </summary>
        public static bool UpdateHeartTime(string DeviceKey, string Session,string time)
        {
            // Matches by MacCode, not by id, so every row with that MacCode gets the time and
            // session and is marked online again. CheckUnonline compares this UpdateTime against
            // the current time.
            string SqlStr = " update EquipmentMessage set UpdateTime=@time,Session=@Session,OnlineStatus=1 where MacCode=@DeviceKey";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr, new { time, Session, DeviceKey });
        }
        #endregion

        #region 删除设备
        /// <summary>
        /// 删除设备
        /// IDs传入格式：1,2,2
        /// </summary>
        public static bool DeleteEquipments(string EquipmentID)
        {
            // Keeps only the comma parts that parse as int after trimming, so " 3, x,5 " becomes
            // "3,5"; null is treated as empty. If nothing survives, the IN () list is left empty.
            string SafeIds = string.Join(",", (EquipmentID ?? "").Split(',').Select(s => s.Trim()).Where(s => { int v; return int.TryParse(s, out v); }));
            string SqlStr = " delete from EquipmentMessage where id in (" + SafeIds + ")";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr);
        }
        #endregion

        #region 删除所有设备并更新设备MAC[分页更新时]
        /// <summary>
        /// 删除设备并更新设备MAC[分页更新时]
        /// </summary>
        public static void UpdateEquipments(List<Model.db.EquipmentMessage> equ)
        {
            //先获取所有单元设备信息数据
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();

            // equ must be non-empty, and all its items are taken to belong to the first item's
            // DtId. FirstOrDefault on an empty list gives null, and the DtId access throws.
            string SqlStr = "select * from EquipmentMessage where dtid=" + equ.FirstOrDefault().DtId;
            List<Model.db.EquipmentMessage> ListEquipment = config.GetInfoList<Model.db.EquipmentMessage>(SqlStr);


            //记录备用的插入数据
            List<Model.db.EquipmentMessage> CopyListEquipment = new List<Model.db.EquipmentMessage>();

            //比对
            foreach (var item in equ)
            {
                // Devices are matched on IP plus type, so one IP stored as type 1 and as type 2
                // forms two separate rows.
                Model.db.EquipmentMessage db = ListEquipment.Where(m => m.IPAddress == item.IPAddress && m.EquipmentType == item.EquipmentType).FirstOrDefault();
                // An existing row is reused, keeping its Id-independent fields, only when its
                // DtMacID is greater than 0. The matched row is removed from ListEquipment either
                // way, so what remains in that list are the devices that are no longer wanted.
                ListEquipment.Remove(db);
                // A stored row with DtMacID 7 is kept with its other columns and takes the new
                // DtMacID, MacCode, UserName and PassWord. A stored row with DtMacID 0, or no
                // stored row, is replaced by the incoming item.
                if (db != null&&db.DtMacID>0)
                {
                    db.DtMacID = item.DtMacID;
                    db.MacCode = item.MacCode;
                    db.UserName = item.UserName;
                    db.PassWord = item.PassWord;
                    CopyListEquipment.Add(db);
                }
                else
                {
                    CopyListEquipment.Add(item);
                }
            }
            //清除当前单元数据
            ClearEquipmentData(equ.FirstOrDefault().DtId.ToString());

            //插入信息
            InsertEquipmentMsgBatch(CopyListEquipment);



            //查询需要同步的Face3设备
            string SqlStr2 = "select CommunityMessage.XqPwd from UnitMessage left join CommunityMessage on UnitMessage.Xqid = CommunityMessage.XqId where UnitMessage.Dtid = " + equ.FirstOrDefault().DtId;
            // community is dereferenced without a null check. A unit with no matching row throws
            // as soon as a leftover device needs a reset.
            Model.db.CommunityMessage community = config.GetInfo<Model.db.CommunityMessage>(SqlStr2);
            //同步需要线下的设备
            foreach (Model.db.EquipmentMessage delitem in ListEquipment.Where(m => !string.IsNullOrEmpty(m.IPAddress)))
            {
                // Only type 1 leftovers are reset on the device; type 2 leftovers are just dropped
                // from the table. The resets run after the delete and reinsert, so a throw here
                // leaves the table already rewritten.
                if (delitem.EquipmentType == 1)
                {
                    //脱离联网(库中密码为密文,设备用解密后的密码,同 CommunityLogical.GetCommunity)
                    FaceHelper.reSet(delitem.IPAddress, DataFace.Bean.AESCrypt.Decrypt(community.XqPwd).Replace(" ", ""));
                }
            }

        }
        #endregion

        #region 根据DNs查询用户信息
        public static List<Model.db.UserMessage> SelectUserMessage(int userid,int dtid)
        {
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            // Returns every UserMessage row for one UserId within one DtId, as a list, since
            // nothing here limits the result to one row.
            string sql = "select * from UserMessage where UserId=" + userid+ " and DtId=" +dtid;
            return config.GetInfoList<Model.db.UserMessage>(sql);
        }
        #endregion



        #region 删除单条绑定设备数据 只支持单个删除
        public static void DeleteEquipment(Model.db.EquipmentMessage equ)
        {
            //先获取所有单元设备信息数据
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();

            // Only equ.DtId is used. Every device row of that unit is read here, reset below and
            // then deleted, so the call clears the whole unit.
            string SqlStr = "select * from EquipmentMessage where dtid=" + equ.DtId;
            List<Model.db.EquipmentMessage> ListEquipment = config.GetInfoList<Model.db.EquipmentMessage>(SqlStr);





            //查询需要同步的Face3设备
            string SqlStr2 = "select CommunityMessage.XqPwd from UnitMessage left join CommunityMessage on UnitMessage.Xqid = CommunityMessage.XqId where UnitMessage.Dtid = " + equ.DtId;
            Model.db.CommunityMessage community = config.GetInfo<Model.db.CommunityMessage>(SqlStr2);
            //同步需要线下的设备
            foreach (Model.db.EquipmentMessage delitem in ListEquipment.Where(m => !string.IsNullOrEmpty(m.IPAddress)))
            {

                // Devices of both types are reset with the community password, decrypted and with
                // spaces removed. Rows are deleted only after all resets, so an exception from a
                // reset leaves them in place.
                FaceHelper.reSet(delitem.IPAddress, DataFace.Bean.AESCrypt.Decrypt(community.XqPwd).Replace(" ", ""));
            }

            //清除当前单元数据
            ClearEquipmentData(equ.DtId.ToString());
        }
        #endregion
        /// <summary>
        /// 获取绑定的设备
        /// </summary>
        /// <param name="OnlineState">-1||0为查询全部||1在线||2离线</param>
        /// <returns></returns>
        public static List<Model.db.V_Equipmentmessage> GetEquipments(int PageIndex, int PageSize, string Dtid = "", string IPAddress = "", string OnlineState = "", int EquipmentType = 0)
        {
            // A filter is added only for a non-empty argument, while all three values are always
            // passed as parameters. OnlineState is compared with OnlineStatus exactly as given.
            string SqlWhere = " IPAddress!='' ";
            if (!string.IsNullOrEmpty(Dtid)) SqlWhere += " and DtId=@Dtid";
            if (!string.IsNullOrEmpty(IPAddress)) SqlWhere += " and IPAddress=@IPAddress";
            if (!string.IsNullOrEmpty(OnlineState)) SqlWhere += " and OnlineStatus=@OnlineState";
            if (EquipmentType > 0) SqlWhere += " and EquipmentType=" + EquipmentType;
            // PageIndex counts from 1: page 3 with size 20 gives limit 40,20, that is rows 41 to
            // 60 in UnitName order.
            string SqlStr = " select * from V_Equipmentmessage where " + SqlWhere + " order by UnitName limit " + (PageIndex - 1) * PageSize + "," + PageSize;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfoList<Model.db.V_Equipmentmessage>(SqlStr, new { Dtid, IPAddress, OnlineState });
        }

        /// <summary>
        /// Builds the same WHERE clause in the same way as the paged query, so the count matches
        /// the rows those pages cover.
        /// </summary>
        public static int GetEquipmentsCount(string Dtid = "", string IPAddress = "", string OnlineState = "", int EquipmentType = 0)
        {
            string SqlWhere = " IPAddress!='' ";
            if (!string.IsNullOrEmpty(Dtid)) SqlWhere += " and DtId=@Dtid";
            if (!string.IsNullOrEmpty(IPAddress)) SqlWhere += " and IPAddress=@IPAddress";
            if (!string.IsNullOrEmpty(OnlineState)) SqlWhere += " and OnlineStatus=@OnlineState";
            if (EquipmentType > 0) SqlWhere += " and EquipmentType=" + EquipmentType;
            string SqlStr = " select Count(id) from V_Equipmentmessage where " + SqlWhere;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfoCounts(SqlStr, new { Dtid, IPAddress, OnlineState });
        }

        #region 保存设备重置
        public static void ResetEquipment(string IPAddress, string Pwd)
        {
            // Talks only to the device; the database row is left as is, unlike the int overload.
            FaceHelper.reSet(IPAddress, Pwd);
        }
        #endregion


        public static void ResetEquipment(int EquipmentID)
        {
            // Clears MacCode and marks one row offline. UpdateHeartTime matches by MacCode, so
            // heartbeats no longer reach this row until MacCode is set again.
            string SqlStr = " Update EquipmentMessage set MacCode='',OnlineStatus=0 where Id=" + EquipmentID;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            config.UpdateSql(SqlStr);
        }


        #region 批量修改设备在线状态
        public static bool UpdateEquipmentOnlineStatus(string IDs)
        {
            // Uses the same id filtering as DeleteEquipments. CheckUnonline passes lists such as
            // "4,9".
            string SafeIds = string.Join(",", (IDs ?? "").Split(',').Select(s => s.Trim()).Where(s => { int v; return int.TryParse(s, out v); }));
            string SqlStr = "Update EquipmentMessage set OnlineStatus=0 where id in (" + SafeIds + ")";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.UpdateSql(SqlStr);
        }
        #endregion

        /// <summary>
        /// 查询库中设备接口类型
        /// </summary>
        /// <returns></returns>
        public static string GetEquipmentType()
        {
            string SqlStr = " select * from EquipmentMessage where EquipmentType=1 limit 1";
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            Model.db.EquipmentMessage data = config.GetInfo<Model.db.EquipmentMessage>(SqlStr);

            string SqlStr2 = "select * from EquipmentMessage where EquipmentType=2 limit 1 ";
            Model.db.EquipmentMessage data2 = config.GetInfo<Model.db.EquipmentMessage>(SqlStr2);
            // Returns "B" when both a type 1 and a type 2 row exist, "3" when only type 1 exists,
            // and "8" otherwise, including for an empty table.
            if (data != null && data2 != null) return "B";
            if (data != null) return "3";
            return "8";
        }


        /// <summary>
        /// 查询设备基本信息
        /// </summary>
        /// <param name="Equipment"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static Model.FaceAPI<object> GetDeviceInfo(Model.db.EquipmentMessage Equipment, string UserName, string Password)
        {
            // Builds the request envelope sent through CFaceHelper: name, UUID, session, timestamp
            // and sign.
            Model.FaceAPI<object> data = new Model.FaceAPI<object>();
            data.Name = "deviceInfoRequest";
            // The part of Session before the first '_' becomes UUID. A Session without '_' is used
            // whole, and a null Session throws.
            data.UUID = Equipment.Session.Split('_')[0];
            data.Session = Equipment.Session;
            long timestamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
            data.TimeStamp = timestamp;
            // The sign is the lower-case MD5 of MacCode:UserName:Password:timestamp; for example
            // MacCode AB, user u, password p and time 100 hash "AB:u:p:100". Here the credentials
            // come from the arguments, not from the row.
            data.Sign = LibTools.PublicLibHelper.UserMd5("" + Equipment.MacCode + ":" + UserName + ":" + Password + ":" + timestamp + "").ToLower();
            // The full request, sign included, is logged through CheckHeartMsg before it is sent.
            CheckHeartMsg("MSG--->查询设备信息:" + JsonNewtonsoft.ToJSON(data));
            
            return CFaceHelper.GetDeviceInfo(Equipment.IPAddress, data);
        }


        #region 修改Face8的设备账户信息
        /// <summary>
        /// 修改Face8的设备账户信息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="UserName"></param>
        /// <param name="Password"></param>
        /// <returns></returns>
        public static bool SaveEquipmentUserName(int id, string UserName, string Password)
        {
          
            // Stores the credentials that SetFaceIO and ReStarFace8 later read back from the row
            // to sign their requests.
            string SqlStr = "update EquipmentMessage set UserName=@UserName,PassWord=@Password where id=" + id;
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
          return config.UpdateSql(SqlStr, new { UserName, Password });
        }
        #endregion


        public  static Model.FaceAPI<object> SetFaceIO(int EquipmentID,int ContinueSeconds)
        {
            // The row's Session, MacCode, UserName and PassWord must already be set, through
            // UpdateEquipmentMacCode and SaveEquipmentUserName, for the signed request to be
            // built.
            Model.db.EquipmentMessage Equipment = Logical.EquipmentMessageLogical.GetEquipment(EquipmentID);
            //登录步骤
            Model.FaceAPI<Model.FaceIO> data = new Model.FaceAPI<Model.FaceIO>();
            data.Name = "IOControlRequest";
            data.UUID = Equipment.Session.Split('_')[0];
            data.Session = Equipment.Session;
            long timestamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
            data.TimeStamp = timestamp;
            // The timestamp is computed once and used both in TimeStamp and in the sign, so the
            // two always agree.
            data.Sign = LibTools.PublicLibHelper.UserMd5("" + Equipment.MacCode + ":" + Equipment.UserName + ":" + Equipment.PassWord + ":" + timestamp + "").ToLower();

            data.Data = new Model.FaceIO();
            // ContinueSeconds is passed unchanged in the FaceIO payload.
            data.Data.ContinueSeconds = ContinueSeconds;
            return DataFace.CFaceHelper.SetFaceIO(Equipment.IPAddress, data);
        }


        /// <summary>
        /// 重启Face8
        /// </summary>
        /// <param name="EquipmentID"></param>
        /// <returns></returns>
        public static Model.FaceAPI<object> ReStarFace8(int EquipmentID)
        {
            // Uses the same envelope and signing as SetFaceIO, but sends no payload.
            Model.db.EquipmentMessage Equipment = Logical.EquipmentMessageLogical.GetEquipment(EquipmentID);
            //登录步骤
            Model.FaceAPI<object> data = new Model.FaceAPI<object>();
            data.Name = "restartRequest";
            data.UUID = Equipment.Session.Split('_')[0];
            data.Session = Equipment.Session;
            long timestamp = LibTools.PublicLibHelper.GetCurrentTimeUnix();
            data.TimeStamp = timestamp;
            data.Sign = LibTools.PublicLibHelper.UserMd5("" + Equipment.MacCode + ":" + Equipment.UserName + ":" + Equipment.PassWord + ":" + timestamp + "").ToLower();
            return DataFace.CFaceHelper.ReStar(Equipment.IPAddress, data);
        }

        /// <summary>
        /// 获取设备信息
        /// </summary>
        /// <param name="OnlineStatus"></param>
        /// <returns></returns>
        public static List<Model.db.EquipmentMessage> GetAllEquipment(int OnlineStatus =0)
        {
            // Any OnlineStatus above 0 returns only online rows; 0 or less returns all rows.
            // Unlike GetEquipments, rows with an empty IP are not excluded.
            string SqlStr = " select * from EquipmentMessage  "+ (OnlineStatus>0?" where OnlineStatus=1":"");
            SqlDBHelper.SqlConfig config = new SqlDBHelper.SqlConfig();
            return config.GetInfoList<Model.db.EquipmentMessage>(SqlStr);
        }
        #endregion
    }
}
