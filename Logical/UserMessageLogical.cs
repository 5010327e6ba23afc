using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Model;
using Model.db;
using LibTools;
using Face = Model.Face;

namespace Logical
{
    /// <summary>
    /// 用户信息处理
    /// </summary>
    public static class UserMessageLogical
    {
        /// <summary>
        /// 日志输出
        /// </summary>
        /// <param name="Text"></param>
        public delegate void OptionRecordCallBack(string Text);


        /// <summary>
        /// 获取用户数目
        /// </summary>
        /// <param name="Count"></param>
        public delegate void UserCountCallBack(int Count);

        /// <summary>
        /// 获取用户用户数目后进度
        /// </summary>
        /// <param name="StepNum"></param>
        public delegate void UserStepCallBack(int StepNum);

        /// <summary>
        /// 用户同步完成
        /// </summary>
        public delegate void UserFinishCallBack();

        /// <summary>
        /// 照片下发总量
        /// </summary>
        /// <param name="Count"></param>
        public delegate void UserFaceCountCallBack(int Count);

        /// <summary>
        /// 照片下发进度
        /// </summary>
        /// <param name="StepNum"></param>
        public delegate void UserFaceStepCallBack(int StepNum);

        /// <summary>
        /// 照片下发完成
        /// </summary>
        public delegate void UserFaceFinishCallBack();

        /// <summary>
        /// 通行时间下发总量
        /// </summary>
        /// <param name="Count"></param>
        public delegate void UserOptionCountCallBack(int Count);

        /// <summary>
        /// 通行时间下发进度
        /// </summary>
        /// <param name="StepNum"></param>
        public delegate void UserOptionStepCallBack(int StepNum);

        /// <summary>
        /// 通行时间下发完成
        /// </summary>
        public delegate void UserOptionFinishCallBack();

        /// <summary>
        /// Face8同步人脸总量
        /// </summary>
        /// <param name="MaxNum"></param>
        public delegate void PullFace8UserCountCallBack(int MaxNum);

        /// <summary>
        /// Face8同步人脸进度
        /// </summary>
        public delegate void PullFace8UserStepCallBack();


        /// <summary>
        /// Face8同步人脸完成
        /// </summary>
        public delegate void PullFace8UserFinishCallBack();

        /// <summary>
        /// 输出日志
        /// </summary>
        public static event OptionRecordCallBack OptionRecord;

        /// <summary>
        /// 拉取人脸8用户数量
        /// </summary>
        public static event PullFace8UserCountCallBack PullFace8UserCount;

        /// <summary>
        /// 拉取人脸8用户进度
        /// </summary>
        public static event PullFace8UserStepCallBack PullFace8UserStep;

        /// <summary>
        /// 拉取人脸8用户完成
        /// </summary>
        public static event PullFace8UserFinishCallBack PullFace8UserFinish;

        /// <summary>
        /// 获取用户信息总数
        /// </summary>
        public static event UserCountCallBack UserCount;

        /// <summary>
        /// 获取用户信息分页进度
        /// </summary>
        public static event UserStepCallBack UserStep;

        /// <summary>
        /// 获取用户信息完成
        /// </summary>
        public static event UserFinishCallBack UserFinish;

        /// <summary>
        /// 获取用户照片总数
        /// </summary>
        public static event UserFaceCountCallBack UserFaceCount;

        /// <summary>
        /// 获取人脸照片进度
        /// </summary>
        public static event UserFaceStepCallBack UserFaceStep;

        /// <summary>
        /// 获取人脸照片接口完成
        /// </summary>
        public static event UserFaceFinishCallBack UserFaceFinsh;

        /// <summary>
        /// 下发人脸照片
        /// </summary>
        public static event UserOptionCountCallBack UserOptionCount;

        /// <summary>
        /// 下发进度
        /// </summary>
        public static event UserOptionStepCallBack UserOptionStep;

        /// <summary>
        /// 下发完成
        /// </summary>
        public static event UserOptionFinishCallBack UserOptionFinish;
        /// <summary>
        /// 根据小区ID拉取用户信息
        /// </summary>
        /// <param name="xiaoqu_id"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public static UserAPIData GetUserApi(string xiaoqu_id, string pageIndex="1",string pageSize="20")
        {
            // The form fields use the platform's names xqId, nowPage and perPage. pageIndex and
            // pageSize default to "1" and "20", so a call that passes only the community id asks
            // for the first 20 residents. Both values travel as strings and are sent exactly as
            // given, with no range check, so the caller chooses which page to read.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("xqId", xiaoqu_id);
            param.Add("nowPage", pageIndex);
            param.Add("perPage", pageSize);
            // The same three values are sent twice: once as a query string and once as form
            // parameters.
            string result = NetWorkHelper.HttpPost("service=UFace.GetAllUsers", "xqId="+xiaoqu_id+"&nowPage="+pageIndex+"&perPage="+pageSize, param);
            // The reply is deserialised as restModel<UserAPIData>. Only result.code and
            // result.info are read, so the payload is expected inside a result object with a
            // numeric code next to it.
            var model = JsonNewtonsoft.FromJSON<restModel<UserAPIData>>(result);
            // Returns null both when the JSON cannot be parsed and when the platform reports a
            // non-zero code.
            if (model != null && model.result.code==0)
            {
                return model.result.info;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 读取线上用户信息并录入到本地
        /// </summary>
        /// <param name="xiaoqu_id"></param>
        public static void GetUserMsg(object xiaoqu_id)
        {
            // The first page is fetched with the default paging: page 1, 20 per page. Its total
            // field drives both the UserCount event and the loop bound below, so the count comes
            // from this single first reply, even if the platform's total changes while later pages
            // are read.
            UserAPIData userApi = GetUserApi(xiaoqu_id.ToString());
            if (userApi!=null && userApi.total>0)
            {
                // UserCount gets the platform total, not the number of rows that will be inserted.
                // UserStep later reports only the new rows of each page, so a listener that adds
                // up the steps ends below this value whenever residents already existed locally
                // and were only updated.
                UserCount(userApi.total);
                // i counts residents seen across all pages. num is the page number of the page
                // currently held in userApi. With a total of 45 and the default page size of 20,
                // the loop reads pages 1, 2 and 3 (20 + 20 + 5 residents) and stops once i reaches
                // 45.
                int i = 0;//摄入记录
                int num = 1;
                // Paging starts at page 1, which was already fetched above. Every resident of a
                // fetched page adds to i, stored or not, and the page number advances after each
                // page. The loop runs until i reaches the platform's total, or a later page fails
                // or comes back empty.
                do
                {
                    // Page 1 is reused from the call above, so it is not fetched twice. From the
                    // second pass on, each pass fetches page num with the default page size. A
                    // page size other than 20 is never used here, because the pageSize argument is
                    // left at its default.
                    if (num > 1)
                    {
                        userApi = GetUserApi(xiaoqu_id.ToString(), num.ToString());
                        //失败或空页结束下载,如同步时一样
                        if (userApi == null || userApi.list.Count == 0)
                        {
                            break;
                        }
                    }
                    // users collects only the residents of this page who are new locally, so they
                    // can be written in one batch. Residents who already exist are updated one at
                    // a time inside the loop and never enter this list.
                    List<UserMessage> users = new List<UserMessage>();
                    foreach (var item in userApi.list)
                    {
                        //获取本地数据库中用户信息，
                        bool IsExist = CheckUserMsg(new UserMessage() { UserId=item.user_id,XqId=Convert.ToInt32(xiaoqu_id),DtId=item.dt_id});
                        // The key checked is XqId, DtId and UserId. VisiterGuid is left null on
                        // the probe object, so CheckUserMsg takes its UserId branch, and a
                        // resident who appears in two units gets one row per unit.
                        if (!IsExist)
                        {
                            //如果不存在则添加用户信息
                            UserMessage msg = new UserMessage();
                            // yxq_end is normalised to "yyyy-MM-dd HH:mm:ss". The text comparisons
                            // on ActiveDate elsewhere depend on this fixed format. A value that
                            // does not parse throws here.
                            msg.ActiveDate = Convert.ToDateTime(item.yxq_end).ToString("yyyy-MM-dd HH:mm:ss");
                            msg.DtId = item.dt_id;
                            msg.FaceUrl = item.face_url;
                            msg.Lcqx = item.lcqx;
                            msg.True_Name = item.true_name;
                            msg.UserId = item.user_id;
                            // xiaoqu_id arrives as object because this method is a thread entry
                            // point. Its ToString must parse as an integer.
                            msg.XqId = Convert.ToInt32(xiaoqu_id);
                            // start_time and end_time are stored as given. They become the daily
                            // pass hours that the Face3 pass-time calls and the Face8 PersonData1
                            // window are built from later.
                            msg.ActiveTime_Star = item.start_time;
                            msg.ActiveTime_End = item.end_time;
                            users.Add(msg);
                        }
                        else
                        {
                            //如果存在则更新用户信息
                            UserMessage msg = new UserMessage();
                            // The update copy carries neither XqId nor VisiterGuid. UpdateUserMsg
                            // matches on UserId and DtId, and because VisiterGuid is empty it also
                            // requires the stored VisiterGuid to be null or empty, so only
                            // resident rows can change through this sync.
                            msg.UserId = item.user_id;
                            msg.True_Name = item.true_name;
                            msg.Lcqx = item.lcqx;
                            msg.DtId = item.dt_id;
                            msg.ActiveDate = Convert.ToDateTime(item.yxq_end).ToString("yyyy-MM-dd HH:mm:ss");
                            msg.FaceUrl = item.face_url;
                            msg.ActiveTime_Star = item.start_time;
                            msg.ActiveTime_End = item.end_time;
                            // Each existing resident is written immediately, one statement per
                            // resident. These updates are not counted in UserStep and are not part
                            // of the batch insert below.
                            UpdateUserMsg(msg);
                        }
                    }
                    // Existence is re-checked just before the batch insert, so a row written after
                    // the per-item check is not inserted again.
                    bool isInsert=InsertUserBatch(users.ToList().Where(m=>CheckUserMsg(m)==false).ToList());
                    // The step size is the length of this page's new-row list. When
                    // InsertUserBatch reports failure, no step is raised for the page, but i still
                    // advances, so the loop moves on to the next page.
                    if (isInsert)
                    {
                        UserStep(users.Count);
                    }
                    i += userApi.list.Count;
                    num++;
                    
                } while (i < userApi.total);
                     
                // UserFinish fires once after the loop ends, whether it stopped on the total, on a
                // failed page or on an empty page.
                UserFinish();
            }
            else
            {
                // When there are no remote users or the request fails, the progress events still
                // fire with 1/1. Listeners always receive a finish.
                UserCount(1);
                UserStep(1);
                UserFinish();
            }
        }

        /// <summary>
        /// 本地批量写入用户
        /// </summary>
        /// <param name="Users"></param>
        /// <returns></returns>
        public static bool InsertUserBatch(List<UserMessage> Users)
        {
            // The column list leaves out IsVisit, VisiterGuid and State. Rows inserted here
            // therefore take whatever the table defines for those columns, unlike InsertUserMsg,
            // which writes IsVisit and VisiterGuid explicitly.
            string strSql = " insert into UserMessage(UserId,True_name,FaceUrl,XqId,DtId,Lcqx,ActiveDate,Call_Method,ActiveTime_Star,ActiveTime_End)"
                         + " Values(@UserId,@True_Name,@FaceUrl,@XqId,@DtId,@Lcqx,@ActiveDate,@Call_Method,@ActiveTime_Star,@ActiveTime_End) ";

            // Every data method in this class creates its own SqlConfig, so no connection or
            // parameter state carries over from one call to the next.
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // The whole list is handed over as the parameter source, so the @ names in strSql must
            // match UserMessage property names. Call_Method and the ActiveTime fields go in as
            // they are on each object, without the null-to-empty replacement that InsertUserMsg
            // applies.
            return sqlconfig.InsertBatch(strSql, Users);
        }

        /// <summary>
        /// 本地插入单个用户
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static bool InsertUserMsg(UserMessage User)
        {
            // Unlike InsertUserBatch, this insert includes IsVisit and VisiterGuid, which is why
            // PullVisiter and the realtime PullUser use it for single rows, visitors included.
            string strSql = " insert into UserMessage(UserId,True_name,FaceUrl,XqId,DtId,Lcqx,ActiveDate,Call_Method,ActiveTime_Star"
                            + ",ActiveTime_End,IsVisit,VisiterGuid)"
                         + " Values(@UserId,@True_Name,@FaceUrl,@XqId,@DtId,@Lcqx,@ActiveDate,@Call_Method,@ActiveTime_Star,@ActiveTime_End,@IsVisit,@VisiterGuid)";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // Null strings are stored as '' rather than NULL. The empty-guid filters elsewhere
            // rely on this.
            return sqlconfig.UpdateSql(strSql, new
            {
                User.UserId,
                True_Name = User.True_Name ?? "",
                FaceUrl = User.FaceUrl ?? "",
                User.XqId,
                User.DtId,
                Lcqx = User.Lcqx ?? "",
                ActiveDate = User.ActiveDate ?? "",
                User.Call_Method,
                ActiveTime_Star = User.ActiveTime_Star ?? "",
                ActiveTime_End = User.ActiveTime_End ?? "",
                User.IsVisit,
                VisiterGuid = User.VisiterGuid ?? ""
            });
        }

        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static bool UpdateUserMsg(UserMessage User)
        {
            // DtId appears in both SET and WHERE with the same value, so the unit of an existing
            // row never changes through this update.
            string strSql = " update UserMessage set True_name=@True_Name,Lcqx=@Lcqx,DtId=@DtId,ActiveDate=@ActiveDate" +
                            ",FaceUrl=@FaceUrl,ActiveTime_Star=@ActiveTime_Star,ActiveTime_End=@ActiveTime_End" +
                            " where UserId=@UserId and "+(string.IsNullOrEmpty(User.VisiterGuid)?" (VisiterGuid is null or VisiterGuid ='') ":"VisiterGuid=@VisiterGuid") +
                            " and DtId=@DtId";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // VisiterGuid is passed as is, without ?? "". When it is empty, the WHERE text uses
            // the null-or-empty test instead of @VisiterGuid, so the bound value is never
            // compared. XqId, Call_Method, IsVisit, VisiterGuid and State are not in the SET list
            // and keep their stored values.
            return sqlconfig.UpdateSql(strSql, new
            {
                True_Name = User.True_Name ?? "",
                Lcqx = User.Lcqx ?? "",
                User.DtId,
                ActiveDate = User.ActiveDate ?? "",
                FaceUrl = User.FaceUrl ?? "",
                ActiveTime_Star = User.ActiveTime_Star ?? "",
                ActiveTime_End = User.ActiveTime_End ?? "",
                User.UserId,
                User.VisiterGuid
            });
        }

        /// <summary>
        /// 只更新照片
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static bool UpdateUserFace(UserMessage User)
        {
            // Only FaceUrl changes here. Floor permission, validity date, pass hours and State
            // stay as stored. PULLFace calls this so the table keeps the new photo URL before the
            // in-memory copy is turned into base64.
            string strSql = " update UserMessage set FaceUrl=@FaceUrl";
            // A VisiterGuid longer than 10 characters selects the visitor row. Otherwise the row
            // is found by UserId alone, with no DtId, so every unit row of that user gets the new
            // photo.
            if (User.VisiterGuid != null && User.VisiterGuid.Length > 10)
            {
                strSql += " where VisiterGuid=@VisiterGuid";
            }
            else
            {
                // The integer UserId is written straight into the SQL text. The parameter object
                // below still carries VisiterGuid, but this branch does not use it.
                strSql+= " where UserId="+User.UserId;
            }
            
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // A null FaceUrl is stored as an empty string. A later push then sees no photo for
            // that user and skips the Face8 terminals.
            return sqlconfig.UpdateSql(strSql, new { FaceUrl = User.FaceUrl ?? "", User.VisiterGuid });
        }

        /// <summary>
        ///更新用户通行时间 
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static bool UpdateUserPassTime(UserMessage User)
        {
            // Only the daily pass hours change. The row is found by UserId plus DtId, both written
            // into the text as numbers, so each unit row of a resident is updated on its own.
            string strSql = " Update UserMessage set ActiveTime_Star=@ActiveTime_Star,ActiveTime_End=@ActiveTime_End"
                           + " where UserId=" + User.UserId + " and DtId=" + User.DtId;
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.UpdateSql(strSql, new { ActiveTime_Star = User.ActiveTime_Star ?? "", ActiveTime_End = User.ActiveTime_End ?? "" });
        }
        /// <summary>
        /// 更新用户通行权限
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static bool UpdateUserPermission(UserMessage User)
        {
            // Only ActiveDate, the validity end taken from yxq_end or the incoming message,
            // changes. SetUserPermissions calls this before reading the row back, so the terminal
            // pushes that follow already see the new date.
            string strSql = " Update UserMessage set ActiveDate=@ActiveDate"
                           + " where UserId=" + User.UserId + " and DtId=" + User.DtId;
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.UpdateSql(strSql, new { ActiveDate = User.ActiveDate ?? "" });
        }

        /// <summary>
        /// Marks the row of this UserId and DtId with State=1. The two-argument GetUsers and the
        /// paging queries filter that value out, and GetDeleteUsers picks it up so CheckDeleteUser
        /// can retry the terminal delete.
        /// </summary>
        public static bool UpdateUserState(UserMessage User)
        {
            string strSql = " Update UserMessage Set State=1 where UserId="+User.UserId+" and DtId="+User.DtId;
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // No parameter object is needed, because both key values are already in the SQL text.
            return sqlconfig.UpdateSql(strSql);
        }
        /// <summary>
        /// 删除用户信息 并不删除记录
        /// </summary>
        /// <param name="UserId"></param>
        /// <param name="dtid"></param>
        /// <returns></returns>
        public static bool DeleteUserMsg(int UserId,string dtid)
        {
            // Only the UserMessage row is removed. DeleteUser and DeleteLocalUser clear the
            // matching EquipmentSyncMessage rows themselves. dtid is bound as a parameter, while
            // UserId is written into the text as an integer.
            string strSql = " Delete from UserMessage  where UserId=" + UserId+" and DtId=@DtId";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.UpdateSql(strSql, new { DtId = dtid });
        }

        /// <summary>
        /// 删除访客信息
        /// </summary>
        /// <param name="VisitGuid"></param>
        /// <returns></returns>
        public static bool DeleteUserMsg(string VisitGuid)
        {
            // Every row with this VisiterGuid is removed, whatever its unit. A caller must pass a
            // non-empty guid: a null becomes '', which matches every row stored with an empty
            // VisiterGuid, as InsertUserMsg writes for residents.
            string strSql = " Delete from UserMessage  where VisiterGuid=@VisitGuid";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.UpdateSql(strSql, new { VisitGuid = VisitGuid ?? "" });
        }

        /// <summary>
        /// 删除用户信息并不删除本地记录
        /// </summary>
        /// <param name="Userids"></param>
        /// <param name="dtid"></param>
        /// <returns></returns>
        public static bool DeleteUsers(string Userids, string dtid)
        {
            // Userids is split on commas and the array fills the IN list. "12,15" with dtid "3"
            // removes the rows of users 12 and 15 in unit 3 only. A null Userids becomes a
            // one-element array holding an empty string.
            string strSql = " Delete from UserMessage  where UserId in @Userids and DtId=@DtId";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.UpdateSql(strSql, new { Userids = (Userids ?? "").Split(','), DtId = dtid });
        }

        /// <summary>
        /// 检查用户信息是否存在
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        public static bool CheckUserMsg(UserMessage User)
        {
            // XqId and DtId are integers concatenated into the text. Both must match, so the same
            // UserId under another unit or community counts as absent and gets its own row.
            string strSql = " select id from UserMessage where  XqId=" + User.XqId + " and DtId=" + User.DtId;
            // Same rule as the other lookups: a VisiterGuid over 10 characters identifies a
            // visitor, otherwise UserId does. XqId and DtId are always part of the key.
            if (User.VisiterGuid != null && User.VisiterGuid.Length > 10)
            {
                strSql += " and VisiterGuid=@VisiterGuid ";
            } 
            else
            {
                strSql += " and UserId=" + User.UserId + " ";
            }
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            
            
            // Only VisiterGuid is bound. Every other value is already in the text. The single id
            // column is mapped onto a UserMessage, so any non-null object means "found".
            var result = sqlconfig.GetInfo<UserMessage>(strSql, new { User.VisiterGuid });
            // True when any matching row exists. The selected id itself is not used.
            return result != null;
        }

        /// <summary>
        /// 获取小区所有用户
        /// </summary>
        /// <param name="xiaoqu_id"></param>
        /// <param name="dtid"></param>
        public static List<UserMessage> GetUsers(int xiaoqu_id, int dtid = 0)
        {
            // Rows with State=1 are left out. UpdateUserState uses State=1 to mark users waiting
            // for deletion from the terminals. A dtid of 0 or less means every unit in the
            // community.
            string strSql = " select * from UserMessage where xqid=" + xiaoqu_id + " and (State<>1 or State is NULL) " + (dtid > 0 ? " and dtid=" + dtid : "");
            // PullUsers uses this list to push every current user of a unit. Pending-delete rows
            // are left out, so a user waiting for deletion is not written back to the terminal.
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.GetInfoList<UserMessage>(strSql);
        }

        /// <summary>
        /// Unlike the two-argument overload, pending-delete rows are returned here as well.
        /// PULLFaces and PullUserOption therefore also push photos and permissions to users marked
        /// State=1.
        /// </summary>
        public static List<UserMessage> GetUsers(int xiaoqu_id, int dtid, int EquipmentId, FaceEnum.UserSyncStatusEnum SyncStatus)
        {
            // The equipment id and sync status arguments do not narrow this query. It returns
            // every user of the community, and of the unit when dtid > 0, including rows with
            // State=1.
            string strSql = " select UserMessage.* from UserMessage "+
                        " where UserMessage.xqid=" + xiaoqu_id + 
                        (dtid > 0 ? " and UserMessage.dtid=" + dtid : "")+" "; 
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.GetInfoList<UserMessage>(strSql);
        }


        #region 从服务器下载人脸照片到本地下发
        /// <summary>
        /// 下载用户人脸
        /// </summary>
        /// <param name="Users"></param>
        public static void PullUsers(object Users)
        {
            // Users must be a PullUserMessge carrying the target terminal's IP, password and id.
            PullUserMessge models = Users as PullUserMessge;
         
            // models.User supplies only the community and unit ids. A DtId of 0 or less widens the
            // list to the whole community, while the unit read below still comes from that DtId.
            List<UserMessage> unitUsers = GetUsers(models.User.XqId, models.User.DtId);

            if (unitUsers != null && unitUsers.Count>0)
            {
                UserCount(unitUsers.Count);
                // The unit is read once, because every listed user shares models.User.DtId. Its
                // Control and DtType feed CommandLcqx.GetCommand for each user's floor command.
                UnitMessage unit = UnitMessageLogical.GetUnit(models.User.DtId);
                foreach (var item in unitUsers)
                {
                    string lcqx = "";
                    ///根据门口机权限重新计算楼层权限
                    try {
                         // A floor permission that CommandLcqx cannot convert skips only that
                         // user.
                         lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, item.Lcqx, item.Call_Method);
                    }
                    catch(Exception)
                    {
                        OptionRecord("下发用户----计算通行权限出现错误，请检查用户的楼层权限是否正确");
                        continue;
                       
                    }
                 
                    OptionRecord("开门指令------> " + item.True_Name + " " + lcqx);
                    // Only the name and floor command are written here. No photo or pass hours are
                    // sent. The person id is the VisiterGuid when present, else the UserId, and
                    // the command is sent upper-cased.
                    bool result = InitEquipmentLogical.AddUsers(models.IP, models.Pwd
                                       , !string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString()
                                       , lcqx.ToUpper(), item.True_Name);
                    if (result)
                    {
                        // The sync record is keyed by models.EquipmentID, the terminal id carried
                        // in the message, not by an id read from the equipment table.
                        EquipmentSyncMessageLogical.UserSyncRecord(models.EquipmentID,
                                       !string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString()
                                       , FaceEnum.UserSyncStatusEnum.用户写入成功);
                        // A step fires only for users written successfully, so the count can end
                        // below the total.
                        UserStep(1);
                    }
                }
                
                // UserFinish fires only when the unit has users. An empty unit or a failed query
                // raises no count, step or finish event at all.
                UserFinish();
            }

        }

        /// <summary>
        /// 数据库实时同步下发用户信息
        /// </summary>
        /// <param name="User"></param>
        public static void PullUser(object User)
        {
            // The whole incoming payload is serialised into the log before any work starts. The
            // catch at the end logs it again when a user fails.
            OptionRecord("MQTT网络下发用户----->"+JsonNewtonsoft.ToJSON(User));
            try
            {
                // User must be a List<UserMessage>. The try wraps the whole loop, so an exception
                // for one user, including a wrong argument type, ends the remaining users of the
                // list at the catch.
                List<Model.db.UserMessage> models = User as List<Model.db.UserMessage>;
                foreach (Model.db.UserMessage item in models)
                {
                    // Both caches start empty for each user, so a photo URL or floor command never
                    // carries from one user to the next.
                    string FaceUrl = "";//人脸照片地址
                    string Lcqx = "";//楼层权限

                    // VisiterGuid is passed in the key, so a visitor is looked up by guid and a
                    // resident by UserId. XqId and DtId must match in both cases.
                    bool CheckExits = UserMessageLogical.CheckUserMsg(new UserMessage() { UserId = item.UserId, XqId = item.XqId, DtId = item.DtId, VisiterGuid = item.VisiterGuid });
                    //返回用户信息如果不存在则添加
                    if (!CheckExits)
                    {
                        ///下发用户信息 本地不存在
                        item.ActiveTime_Star = item.PassTime.Split(',')[0];
                        // PassTime is expected as "start,end". "08:00,20:00" stores 08:00 and
                        // 20:00. A value without a comma throws at the [1] index, and the catch
                        // then ends the batch.
                        item.ActiveTime_End = item.PassTime.Split(',')[1];
                        // The new row carries State 2. The two-argument GetUsers still returns it,
                        // because it leaves out only State 1, while the paging queries show only
                        // rows below 1.
                        item.State = 2;
                        // IsVisit and VisiterGuid are stored exactly as the message sent them. The
                        // device push below then picks its person id from that VisiterGuid.
                        InsertUserMsg(item);

                    }
                    else
                    {
                        ///如果本地存在 更新人脸照片
                        Model.db.UserMessage T_user = GetUserByUid(!string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), item.DtId.ToString());
                        // For a user who already exists locally, the stored validity date, pass
                        // hours, photo and name are kept. Only the unit and floor permissions from
                        // the message are written.
                        item.ActiveDate = T_user.ActiveDate;
                        item.ActiveTime_Star = T_user.ActiveTime_Star;
                        item.ActiveTime_End = T_user.ActiveTime_End;
                        item.FaceUrl = T_user.FaceUrl;
                        string[] lc1 = T_user.Lcqx.Split(',');        //原权限
                        string[] lc2 = item.Lcqx.Split(',');          //新权限
                        string[] lc3 = lc1.Union<string>(lc2).ToArray();//并集
                        item.True_Name = T_user.True_Name;
                        item.State = 2;
                        // UpdateUserMsg finds the row by UserId, DtId and the VisiterGuid rule, so
                        // the DtId in the message selects which unit row changes. State 2 on item
                        // is not written, because State is not in that update's SET list.
                        UserMessageLogical.UpdateUserMsg(item);
                        //更新本地数据库信息同时更新图片地址
                    }
                    #region 同步设备
                    // The row is re-read after the insert or update, so the device push uses what
                    // was actually stored.
                    Model.db.UserMessage user = GetUserByUid(!string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), item.DtId.ToString());
                    // user is the stored row after the insert or update. Unit and community come
                    // from its DtId and XqId. If GetUserByUid finds nothing, the next line throws
                    // and the catch ends the batch.
                    UnitMessage unit = UnitMessageLogical.GetUnit(user.DtId);//单元门
                    // The community supplies XqPwd, the password that every Face3 call for this
                    // user passes to the terminal.
                    CommunityMessage xiaoqu = CommunityLogical.GetCommunity(user.XqId);//小区
                    // Status 1 returns only online terminals. Terminals without an IP are dropped
                    // next.
                    List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(user.DtId.ToString(), 1);
                    OptionRecord("用户信息下发----->用户:"+user.True_Name+" 检测在线设备 当前在线："+(equipments!=null?equipments.Count:0));
                    if (equipments != null && equipments.Count > 0)//在线状态属性是1
                    {

                        // The list is copied and then filtered. Terminals without an IP address
                        // are dropped here without a log line, while the count logged above still
                        // includes them.
                        List<EquipmentMessage> equipmentsWithIP = equipments.ToList().Where(m=>!string.IsNullOrEmpty(m.IPAddress)).ToList() ;//批量获取ip地址
                        foreach (var tequipment in equipmentsWithIP)//遍历每台设备
                        {
                            // The photo URL and floor command are resolved once per user and
                            // reused for every terminal.
                            if (string.IsNullOrEmpty(FaceUrl))
                            {
                                FaceUrl = user.FaceUrl;
                            }
                            // EquipmentType 2 is the Face8 protocol. Every other type takes the
                            // Face3 path.
                            if (tequipment.EquipmentType == 2)//人脸8
                            {
                                // A Face8 terminal is contacted only when the user has a photo
                                // URL. Without one, only the log line in the else branch is
                                // written and the terminal gets nothing.
                                if (!string.IsNullOrEmpty(FaceUrl))
                                {
                                    if (string.IsNullOrEmpty(Lcqx))
                                    {
                                        // The command comes from the stored user.Lcqx, computed on
                                        // the first terminal that needs it. A conversion error
                                        // throws into the outer catch and ends the whole batch.
                                        Lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                    }
                                    OptionRecord("Face8下发用户---" + user.True_Name + " " + user.Lcqx);
                                    // Only the URL is cached, not the image. Each Face8 terminal
                                    // triggers a new download, passing its own terminal id to
                                    // ImgSave.
                                    Image img = ImageDownload.ImgSave(FaceUrl, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.DtId, tequipment.Id);
                                    if (img == null)
                                    {
                                        OptionRecord("Face8下发用户---" + user.True_Name + " 人脸照片下载失败");
                                    }
                                    else
                                    {
                                        string userimg = ImageDownload.ImgToBase64String(img);
                                        // FaceUrl on the in-memory row is replaced by base64 for
                                        // the push. The database keeps the URL.
                                        user.FaceUrl = userimg;
                                        // PullUser_Face8 sends User.Lcqx as PersonData5, so the
                                        // command replaces the raw floor list on this in-memory
                                        // copy. The row in the table keeps the raw value.
                                        user.Lcqx = Lcqx;
                                        if (!string.IsNullOrEmpty(user.FaceUrl))
                                        {
                                            FaceAPI<Face.CFaceRequest> temp = PullUser_Face8(tequipment, user);
                                            // Code 1 in the Face8 reply is read as success. Every
                                            // Face8 result in this class is judged the same way.
                                            if (temp != null && temp.Code == 1)
                                            {
                                                OptionRecord(  "人脸下发---->更新成功");
                                            }
                                            else
                                            {

                                                OptionRecord("Face8人脸下发---->人脸照片实时同步出现问题," + temp.Message);
                                            }
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    OptionRecord("Face8用户添加---用户信息更新成功，由于不存在人脸照片，未同步设备信息");
                                }
                            }
                            else//人脸3
                            {
                                // A null or failed FindPerson reply is read as "not on this
                                // terminal", which sends the user down the AddUser path. A
                                // successful reply selects UpdateUsers.
                                DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                DataFace.Model.ResultInfo<DataFace.Model.Person> UResult = null;
                                //判断用户是否存在 .不存在则添加反之更新
                                if (UserResult == null || !UserResult.success)
                                {
                                    OptionRecord("用户信息下发----->用户:"+user.True_Name+" 准备下发");

                                    if (string.IsNullOrEmpty(Lcqx))
                                    {
                                        Lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                    }
                                    
                                    OptionRecord("用户信息下发----->用户:" + user.True_Name + " 楼层权限计算完成"+Lcqx.ToUpper());
                                    //不存在添加用户
                                    UResult = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                                         , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                         ,Lcqx.ToUpper(), user.True_Name);
                                }
                                else
                                {
                                    OptionRecord("用户信息下发----->用户:" + user.True_Name + " 准备更新");
                                    if (string.IsNullOrEmpty(Lcqx))
                                    {
                                        Lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                    }
                                    //存在则更新
                                    UResult = InitEquipmentLogical.UpdateUsers(tequipment.IPAddress, xiaoqu.XqPwd
                                         , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                         ,Lcqx.ToUpper(), user.True_Name);
                                    // Only the update path records 用户写入成功 at this point. The add
                                    // path records it further down, and only once a photo has been
                                    // downloaded.
                                    if (UResult != null && UResult.success)
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 更新成功");
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString()
                                      , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                      , FaceEnum.UserSyncStatusEnum.用户写入成功);
                                    
                                    }
                                    else
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name +" 更新失败,原因："+UResult.msg);
                                    }
                                }
                                // The add and update paths join here. If either failed, this
                                // terminal gets no photo, permission or pass hours, and the loop
                                // moves on to the next terminal.
                                if (UResult != null && UResult.success)
                                {
                                    // item, not user, takes the command here and the base64 photo
                                    // below. The Face3 photo calls that follow read item.FaceUrl.
                                    item.Lcqx = Lcqx;
                                    //上传照片
                                    if (!string.IsNullOrEmpty(FaceUrl))
                                    {
                                        //保存图片到本地
                                        Image Face = ImageDownload.ImgSave(FaceUrl, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.DtId, tequipment.Id);
                                        if (Face == null)
                                        {
                                            OptionRecord("下发用户---" + user.True_Name + " 人脸照片下载失败");
                                            // A failed photo download skips the face and pass-rule
                                            // steps for this terminal only.
                                            continue;
                                        }
                                        //图片地址转换base64
                                        string result_string = ImageDownload.ImgToBase64String(Face);
                                        item.FaceUrl = result_string;
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 信息下发成功");
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString()
                                                               , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                                               , FaceEnum.UserSyncStatusEnum.用户写入成功);
                                        
                                        // The terminal's faces are looked up by UserId. The first
                                        // face id it returns decides between adding a new face and
                                        // replacing that one.
                                        DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                        if (CheckResult != null && CheckResult.success)
                                        {
                                            DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                            // An empty face id on the first returned face means
                                            // the photo is set as new. Otherwise the existing face
                                            // is replaced.
                                            if (string.IsNullOrEmpty(CheckResult.data.FirstOrDefault()?.faceId))
                                            {
                                                PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault()?.faceId, item.FaceUrl);
                                            }
                                            else
                                            {
                                                PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, item.FaceUrl);
                                            }
                                            if (PicResult != null && PicResult.success)
                                            {
                                                OptionRecord("人脸下发---->更新成功");
                                                // PicResult.data is the face id the terminal
                                                // returned. It is stored against this user and
                                                // terminal so a later replace can address the same
                                                // face.
                                                EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString()
                                            , PicResult.data, tequipment.Id.ToString());
                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                // The unit controller MAC and unit id come from the
                                                // terminal row, not from the user. With several
                                                // terminals in a unit, the platform gets one report
                                                // per terminal that accepted the face.
                                                UserMessageLogical.SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", item.UserId.ToString());

                                            }
                                            else
                                            {
                                                OptionRecord( "人脸下发---->更新失败 "+(PicResult != null?"原因："+PicResult.msg??"":""));
                                            }





                                        }
                                        else
                                        {
                                            // When the face lookup itself fails, the photo is set
                                            // as a new face with an empty face id.
                                            DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), "", item.FaceUrl);
                                            if (PicResult != null && PicResult.success)
                                            {
                                                OptionRecord("人脸下发---->下发成功");
                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString(), PicResult.data, tequipment.Id.ToString());
                                              
                                            }
                                            else
                                            {
                                                OptionRecord("人脸下发---->更新失败 "+ (PicResult != null ? "原因：" + PicResult.msg ?? "" : ""));
                                            }

                                        }

                                    }
                                    // Validity date and daily pass hours are sent only after the
                                    // person was added or updated on this terminal.
                                    DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.ActiveDate.ToString());
                                    // Setpermissions sends ActiveDate as the validity end. The
                                    // daily hours are sent only after it succeeds, or after the
                                    // 重复设置 reply has been handled below.
                                    if (passResult != null && passResult.success)
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发成功");

                                        // The pass rule body is built by hand. For personId 123
                                        // with hours 08:00 and 20:00 it is
                                        // {"personId":"123","passtime":"08:00,20:00"}.
                                        string passTimData = "{\"personId\":\"" + (!string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()) + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                        DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);
                                       
                                    }
                                    else if (passResult != null && passResult.msg.Contains("重复设置"))
                                    {
                                        // A 重复设置 reply means the terminal already holds a
                                        // permission for this person. It is replaced through
                                        // UpdatePermissions and the hours are sent again. No sync
                                        // record is written on this branch, and the results of
                                        // both calls are not checked.
                                        passResult = DataFace.FaceHelper.UpdatePermissions(tequipment.IPAddress, xiaoqu.XqPwd,
                                            !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.ActiveDate.ToString());
                                        string passTimData = "{\"personId\":\"" + (!string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()) + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                        DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发成功");
                                    }
                                    else
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发失败");
                                    }

                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Users handled before the failure keep everything already written locally and on
                // the terminals. Nothing is undone, and the log carries the full payload so the
                // batch can be traced.
                OptionRecord("下发用户信息--->下发用户信息出现异常"+e.Message+" "+JsonNewtonsoft.ToJSON(User));
            }

        }

        /// <summary>
        /// 从数据库同步数据下发人脸3
        /// </summary>
        /// <param name="User"></param>
        public static void SyncUser(object User)
        {

            // Unlike PullUser, nothing is written locally here. Rows must already exist, because
            // GetUserByUid must find them.
            List<Model.db.UserMessage> models = User as List<Model.db.UserMessage>;
            // Each item acts only as a key: UserId or VisiterGuid plus DtId. Everything pushed
            // comes from the stored row, except item.FaceUrl and item.Lcqx, which are overwritten
            // for the Face3 photo calls. This method has no try/catch, so any exception leaves it
            // and stops the remaining items.
            foreach (Model.db.UserMessage item in models)
            {

                string FaceUrl = "";//人脸照片地址
                string Lcqx = "";//楼层权限

                #region 同步设备
                // GetUserByUid picks its column by the length of the id, so a visitor's guid and a
                // resident's UserId each reach the right column.
                Model.db.UserMessage user = GetUserByUid(!string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), item.DtId.ToString());
                UnitMessage unit = UnitMessageLogical.GetUnit(user.DtId);//单元门
                CommunityMessage xiaoqu = CommunityLogical.GetCommunity(user.XqId);//小区
                List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(user.DtId.ToString(), 1);
                OptionRecord("用户信息下发----->用户:" + user.True_Name + " 检测在线设备 当前在线：" + (equipments != null ? equipments.Count : 0));
                if (equipments != null && equipments.Count > 0)//在线状态属性是1
                {

                    List<EquipmentMessage> equipmentsWithIP = equipments.ToList().Where(m => !string.IsNullOrEmpty(m.IPAddress)).ToList();//批量获取ip地址
                    foreach (var tequipment in equipmentsWithIP)//遍历每台设备
                    {
                        if (string.IsNullOrEmpty(FaceUrl))
                        {
                            FaceUrl = user.FaceUrl;
                        }
                        // The Face8 branch works as in PullUser. The photo is downloaded for each
                        // terminal, while the command is built once per user and reused.
                        if (tequipment.EquipmentType == 2)//人脸8
                        {
                            if (!string.IsNullOrEmpty(FaceUrl))
                            {
                                if (string.IsNullOrEmpty(Lcqx))
                                {
                                    Lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                }
                                OptionRecord("Face8下发用户---" + user.True_Name + " " + user.Lcqx);
                                Image img = ImageDownload.ImgSave(FaceUrl, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.DtId, tequipment.Id);
                                if (img == null)
                                {
                                    OptionRecord("Face8下发用户---" + user.True_Name + " 人脸照片下载失败");
                                }
                                else
                                {
                                    string userimg = ImageDownload.ImgToBase64String(img);
                                    // Only user.FaceUrl turns into base64. The local FaceUrl keeps
                                    // the URL, so the next Face8 terminal downloads the photo
                                    // again.
                                    user.FaceUrl = userimg;
                                    user.Lcqx = Lcqx;
                                    if (!string.IsNullOrEmpty(user.FaceUrl))
                                    {
                                        FaceAPI<Face.CFaceRequest> temp = PullUser_Face8(tequipment, user);
                                        if (temp != null && temp.Code == 1)
                                        {
                                            OptionRecord("人脸下发---->更新成功");
                                        }
                                        else
                                        {

                                            OptionRecord("Face8人脸下发---->人脸照片实时同步出现问题," + temp.Message);
                                        }
                                    }
                                }

                            }
                            else
                            {
                                OptionRecord("Face8用户添加---用户信息更新成功，由于不存在人脸照片，未同步设备信息");
                            }
                        }
                        else//人脸3
                        {
                            // As in PullUser, a null or failed lookup by UserId selects AddUser,
                            // and a successful one selects UpdateUsers.
                            DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                            DataFace.Model.ResultInfo<DataFace.Model.Person> UResult = null;
                            //判断用户是否存在 .不存在则添加反之更新
                            if (UserResult == null || !UserResult.success)
                            {
                                OptionRecord("用户信息下发----->用户:" + user.True_Name + " 准备下发");

                                if (string.IsNullOrEmpty(Lcqx))
                                {
                                    Lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                }

                                OptionRecord("用户信息下发----->用户:" + user.True_Name + " 楼层权限计算完成" + Lcqx.ToUpper());
                                //不存在添加用户
                                UResult = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                                     , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                     , Lcqx.ToUpper(), user.True_Name);
                            }
                            else
                            {
                                OptionRecord("用户信息下发----->用户:" + user.True_Name + " 准备更新");
                                if (string.IsNullOrEmpty(Lcqx))
                                {
                                    Lcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                }
                                //存在则更新
                                UResult = InitEquipmentLogical.UpdateUsers(tequipment.IPAddress, xiaoqu.XqPwd
                                     , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                     , Lcqx.ToUpper(), user.True_Name);
                                if (UResult != null && UResult.success)
                                {
                                    OptionRecord("用户信息下发----->用户:" + user.True_Name + " 更新成功");
                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString()
                                  , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                  , FaceEnum.UserSyncStatusEnum.用户写入成功);

                                }
                                else
                                {
                                    OptionRecord("用户信息下发----->用户:" + user.True_Name + " 更新失败,原因：" + UResult.msg);
                                }
                            }
                            // With an empty FaceUrl, ImgSave is still called. A null image then
                            // skips the rest for this terminal.
                            if (UResult != null && UResult.success)
                            {

                                //保存图片到本地
                                Image Face = ImageDownload.ImgSave(FaceUrl, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.DtId, tequipment.Id);
                                if (Face == null)
                                {
                                    OptionRecord("下发用户---" + user.True_Name + " 人脸照片下载失败");
                                    continue;
                                }
                                //图片地址转换base64
                                string result_string = ImageDownload.ImgToBase64String(Face);
                                // item carries the base64 photo and the command into the Face3
                                // photo calls below. user keeps the URL that the next terminal
                                // downloads again.
                                item.FaceUrl = result_string;
                                item.Lcqx = Lcqx;
                                OptionRecord("用户信息下发----->用户:" + user.True_Name + " 信息下发成功");
                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString()
                                                       , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                                       , FaceEnum.UserSyncStatusEnum.用户写入成功);

                                DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                if (CheckResult != null && CheckResult.success)
                                {
                                    DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                    if (string.IsNullOrEmpty(CheckResult.data.FirstOrDefault()?.faceId))
                                    {
                                        PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault()?.faceId, item.FaceUrl);
                                    }
                                    else
                                    {
                                        PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, item.FaceUrl);
                                    }
                                    if (PicResult != null && PicResult.success)
                                    {
                                        OptionRecord("人脸下发---->更新成功");
                                        EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString()
                                    , PicResult.data, tequipment.Id.ToString());
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                        // The platform report is sent once for each terminal that
                                        // accepted the replaced face.
                                        UserMessageLogical.SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", item.UserId.ToString());

                                    }
                                    else
                                    {
                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                    }





                                }
                                else
                                {
                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), "", item.FaceUrl);
                                    if (PicResult != null && PicResult.success)
                                    {
                                        OptionRecord("人脸下发---->下发成功");
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                        EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString(), PicResult.data, tequipment.Id.ToString());

                                    }
                                    else
                                    {
                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                    }

                                }

                                // Unlike PullUser, a 重复设置 reply gets no UpdatePermissions retry
                                // here. Any failed Setpermissions only reaches the failure log,
                                // and the pass hours are then not sent.
                                DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.ActiveDate.ToString());
                                if (passResult != null && passResult.success)
                                {
                                    OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发成功");

                                    // personId is the VisiterGuid or the UserId. passtime joins
                                    // the stored start and end hours with a comma.
                                    string passTimData = "{\"personId\":\"" + (!string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()) + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                    DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);

                                }
                                else
                                {
                                    OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发失败");
                                }

                            }
                            #endregion
                        }
                    }
                }
            }
        }
        #endregion

        #region 下发人脸
        /// <summary>
        /// 下载人脸照片到本地并下发设备
        /// </summary>
        /// <param name="User"></param>
        public static void PULLFaces(object User)
        {
            try
            {
                // The message names one terminal by IP, password and EquipmentID. Every user of
                // its unit who has a photo URL is pushed to that single terminal.
                PullUserMessge models = User as PullUserMessge;

                // EquipmentID is a string in the message and must parse as an integer. A value
                // that does not parse throws into the catch before any event fires.
                List<UserMessage> UserList = GetUsers(models.User.XqId, models.User.DtId, Convert.ToInt32(models.EquipmentID), FaceEnum.UserSyncStatusEnum.用户写入成功);
                //添加头像链接不为空
                List<UserMessage> usersWithFace = UserList.Where(m => !string.IsNullOrEmpty(m.FaceUrl)).ToList();
                // Only users with a photo URL are counted and pushed.
                UserFaceCount(usersWithFace.Count);
                // UserFaceFinsh fires even when no user has a photo, right after a count of 0. A
                // null list, on the other hand, throws at the filter above, so no finish is
                // raised.
                if (usersWithFace != null && usersWithFace.Count > 0)
                {
                    foreach (UserMessage item in usersWithFace)
                    {
                        OptionRecord("人脸下发---->读取用户[" + item.True_Name + "]人脸照片" + item.FaceUrl);
                        // A null image skips the user without a log line or a step. Only downloads
                        // that succeed reach the terminal.
                        Image img = ImageDownload.ImgSave(item.FaceUrl, !string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), item.DtId, Convert.ToInt32(models.EquipmentID));
                        if (img != null)
                        {
                            string userimg = ImageDownload.ImgToBase64String(img);
                            // The image is disposed as soon as the base64 string exists, because
                            // only the string is sent.
                            img.Dispose();
                            OptionRecord("人脸下发---->设置下发用户[" + item.True_Name + "]人脸照片" + models.IP);
                            // An empty face id makes SetPic add a new face.
                            DataFace.Model.ResultInfo<string> result_CheckUser = DataFace.FaceHelper.SetPic(models.IP, models.Pwd, !string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), "", userimg);
                            if (result_CheckUser != null && result_CheckUser.success)
                            {
                                EquipmentSyncMessageLogical.UserSyncRecord(models.EquipmentID, !string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                // For a visitor the face id is stored under the VisiterGuid, for a
                                // resident under the UserId, matching the person id used on the
                                // terminal.
                                EquipmentSyncMessageLogical.UpdateUserFaceID(!string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString(), result_CheckUser.data, models.EquipmentID);
                                //更新服务器数据
                                Model.db.EquipmentMessage equ = EquipmentMessageLogical.GetEquipment(Convert.ToInt32(models.EquipmentID));
                                // The unit controller MAC is read from the stored terminal row,
                                // because the queue message carries only its id.
                                SyncUsersState(models.User.XqId.ToString(), equ.DtMacID.ToString(), models.User.DtId.ToString(), "4", !string.IsNullOrEmpty(item.VisiterGuid) ? item.VisiterGuid : item.UserId.ToString());
                                // A step fires only after a successful photo write, so failed
                                // users leave the step total short of the announced count.
                                UserFaceStep(1);
                            }
                            else
                            {
                                OptionRecord("用户人脸下发----->用户:"+item.True_Name+" 人脸图片下发失败  原因:"+result_CheckUser.msg);
                            }
                        }
                    }
                    
                }
                UserFaceFinsh();
               
            }
            catch (Exception e)
            {
                OptionRecord("人脸下发失败---->人脸下发出现异常"+e.Message);
            }

        }

        /// <summary>
        /// 根据单条记录下发人脸照片
        /// </summary>
        /// <param name="User"></param>
        public static void PULLFace(object User)
        {
            try
            {
                // items is the incoming message list. Users below holds the same people as stored
                // locally, and each stored row is matched back to its item by UserId.
                List<UserMessage> items = User as List<UserMessage>;
                // Only positive UserIds are joined into the comma list. The unit of the first item
                // is used for all of them.
                List<UserMessage> Users = GetUsers(string.Join(",", items.Where(m => m.UserId > 0).Select(m => m.UserId).ToArray()), items.FirstOrDefault().DtId.ToString());

                // No stored resident rows for the given ids sends control to the visitor branch
                // below.
                if (Users != null && Users.Count > 0)
                {
                    OptionRecord("人脸下发---->检测到用户信息，准备下发照片");
                    foreach (var user in Users)
                    {

                        // The incoming photo URL replaces the stored one, first on the row in
                        // memory and then in the table through UpdateUserFace.
                        Model.db.UserMessage item = items.Where(m => m.UserId == user.UserId).First();
                        user.FaceUrl = item.FaceUrl;
                        //重新判断楼层权限
                        UpdateUserFace(user);
                        OptionRecord("人脸下发---->更新用户本地照片");
                        CommunityMessage xiaoqu = CommunityLogical.GetCommunity(user.XqId);//小区
                        UnitMessage unit = UnitMessageLogical.GetUnit(user.DtId);//单元
                        // Only online terminals of the user's unit are contacted. Unlike PullUser,
                        // terminals without an IP are not filtered out here.
                        List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(user.DtId.ToString(), 1);//在线设备
                        OptionRecord("人脸下发---->检测在线设备 " + (equipments != null ? equipments.Count : 0));
                        if (equipments != null && equipments.Count > 0)//在线状态属性是1
                        {
                            foreach (var tequipment in equipments)
                            {
                                // The photo is downloaded and the floor command rebuilt only when
                                // FaceUrl is still an http URL and Lcqx does not yet contain "D".
                                // After conversion FaceUrl holds base64 and Lcqx holds the
                                // command, so later terminals in the loop reuse them instead of
                                // downloading again.
                                if (!user.Lcqx.Contains("D") && user.FaceUrl.ToUpper().Contains("HTTP"))
                                {
                                    // tLcqx is built before the download but applied only once the
                                    // download succeeds, so a failed download leaves both fields
                                    // unchanged.
                                    string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                    //从平台下载人脸照片 base64 并且转图片下发设备
                                    Image Faceimg = ImageDownload.ImgSave(user.FaceUrl, user.UserId.ToString(), user.DtId, tequipment.Id);
                                    if (Faceimg == null)
                                    {
                                        OptionRecord("人脸下发---->人脸照片下载失败," + user.FaceUrl);
                                        // A failed download stops the loop over the remaining
                                        // terminals for this user.
                                        break;
                                    }
                                    string resfaceimg = ImageDownload.ImgToBase64String(Faceimg);
                                    // From here the row in memory holds base64 and the command,
                                    // while the table still has the URL and the raw Lcqx.
                                    user.FaceUrl = resfaceimg;
                                    user.Lcqx = tLcqx;
                                }

                                // Type 2 terminals get the whole person record through
                                // PullUser_Face8. All other types go through the separate Face3
                                // person, photo and permission calls.
                                if (tequipment.EquipmentType == 2)
                                {
                                    if (!string.IsNullOrEmpty(user.FaceUrl))
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 准备下发");


                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 楼层权限计算完成" + user.Lcqx.ToUpper());
                                        //不存在添加用户
                                        FaceAPI<Face.CFaceRequest> UResult = PullUser_Face8(tequipment, user);
                                        if (UResult != null && UResult.Code == 1)
                                        {
                                            OptionRecord("人脸下发---->更新成功");
                                        }
                                        else
                                        {
                                            OptionRecord("Face8人脸下发---->人脸照片实时同步出现问题,"+UResult.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    //根据ip和用户ID地址 判断用户信息是否存在
                                    DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(tequipment.IPAddress, xiaoqu.XqPwd, user.UserId.ToString());
                                    DataFace.Model.ResultInfo<DataFace.Model.Person> UResult = null;

                                    //用户不存在
                                    if (UserResult == null || !UserResult.success)
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 准备下发");


                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 楼层权限计算完成" + user.Lcqx.ToUpper());
                                        //不存在添加用户
                                        UResult = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                                             , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                             , user.Lcqx.ToUpper(), user.True_Name);
                                    }
                                    else//用户存在
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 准备更新");

                                        //存在则更新
                                        UResult = InitEquipmentLogical.UpdateUsers(tequipment.IPAddress, xiaoqu.XqPwd
                                             , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                             , user.Lcqx.ToUpper(), user.True_Name);
                                        if (UResult != null && UResult.success)
                                        {
                                            OptionRecord("用户信息下发----->用户:" + user.True_Name + " 更新成功");
                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString()
                                          , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                          , FaceEnum.UserSyncStatusEnum.用户写入成功);

                                        }
                                        else
                                        {
                                            OptionRecord("用户信息下发----->用户:" + user.True_Name + " 更新失败,原因：" + UResult.msg);
                                        }
                                    }

                                    // Both paths meet here, as in PullUser. A failed add or update
                                    // ends the work for this terminal.
                                    if (UResult != null && UResult.success)
                                    {
                                        OptionRecord("用户信息下发----->用户:" + user.True_Name + " 信息下发成功");
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString()
                                                               , !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()
                                                               , FaceEnum.UserSyncStatusEnum.用户写入成功);
                                        //下发照片
                                        DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, user.UserId.ToString());
                                        if (CheckResult != null && CheckResult.success)
                                        {
                                            DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                            // A missing face id means the photo is set as new.
                                            // Otherwise the face already on the terminal is
                                            // replaced.
                                            if (CheckResult.data == null || string.IsNullOrEmpty(CheckResult.data.FirstOrDefault()?.faceId))
                                            {
                                                PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.UserId.ToString(), CheckResult.data.FirstOrDefault()?.faceId, user.FaceUrl);
                                            }
                                            else
                                            {
                                                PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, user.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, user.FaceUrl);
                                            }
                                            if (PicResult != null && PicResult.success)
                                            {
                                                OptionRecord("人脸下发---->更新成功");
                                                //更新设备端友图人脸ID
                                                EquipmentSyncMessageLogical.UpdateUserFaceID(user.UserId.ToString()
                                            , PicResult.data, tequipment.Id.ToString());


                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                UserMessageLogical.SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", user.UserId.ToString());


                                            }
                                            else
                                            {
                                                OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                            }

                                        }
                                        else
                                        {
                                            DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.UserId.ToString(), "", user.FaceUrl);
                                            if (PicResult != null && PicResult.success)
                                            {
                                                OptionRecord("人脸下发---->下发成功");
                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                EquipmentSyncMessageLogical.UpdateUserFaceID(user.UserId.ToString(), PicResult.data, tequipment.Id.ToString());

                                            }
                                            else
                                            {
                                                OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                            }

                                        }


                                        //下发通行权限
                                        DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), user.ActiveDate.ToString());
                                        // There is no 重复设置 retry on this path. A refused
                                        // permission is only logged, and the pass hours are then
                                        // not sent.
                                        if (passResult != null && passResult.success)
                                        {
                                            OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发成功");
                                            string passTimData = "{\"personId\":\"" + (!string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString()) + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                            DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), !string.IsNullOrEmpty(user.VisiterGuid) ? user.VisiterGuid : user.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);
                                        }
                                        else
                                        {
                                            OptionRecord("用户信息下发----->用户:" + user.True_Name + " 通行权限下发失败");
                                        }

                                    }
                                }
                            }
                        }
                    }
                }
                else//如果users中不存在数据则直接从user中取数据
                {
                    // When no resident row matches, the first item that carries a VisiterGuid is
                    // treated as a visitor. The lookup then goes by that guid.
                    Users = GetUsers(items.Where(m => !string.IsNullOrEmpty(m.VisiterGuid)).FirstOrDefault().VisiterGuid, items.FirstOrDefault().DtId.ToString());
                    // An empty result ends the call without a log line.
                    if (Users.Count == 0 || Users == null)
                    {
                        return;
                    }
                    OptionRecord("人脸下发---->检测到用户信息，准备下发照片");
                    foreach (var user in Users)
                    {
                        // Visitors are matched back to the incoming items by VisiterGuid, not by
                        // UserId.
                        Model.db.UserMessage item = items.Where(m => m.VisiterGuid == user.VisiterGuid).First();
                        user.FaceUrl = item.FaceUrl;
                        //重新判断楼层权限
                        UpdateUserFace(user);
                        OptionRecord("人脸下发---->更新用户本地照片");
                        CommunityMessage xiaoqu = CommunityLogical.GetCommunity(user.XqId);//小区
                        UnitMessage unit = UnitMessageLogical.GetUnit(user.DtId);//单元
                        List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(user.DtId.ToString(), 1);//在线设备
                        OptionRecord("人脸下发---->检测在线设备 " + (equipments != null ? equipments.Count : 0));
                        if (equipments != null && equipments.Count > 0)
                        {
                            foreach (var tequipment in equipments)
                            {
                                // The download uses the VisiterGuid as the id passed to ImgSave.
                                if (!user.Lcqx.Contains("D") && user.FaceUrl.ToUpper().Contains("HTTP"))
                                {
                                    string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                                    //从平台下载人脸照片 base64 并且转图片下发设备
                                    Image Faceimg = ImageDownload.ImgSave(user.FaceUrl, user.VisiterGuid.ToString(), user.DtId, tequipment.Id);
                                    string resfaceimg = ImageDownload.ImgToBase64String(Faceimg);
                                    user.FaceUrl = resfaceimg;
                                    user.Lcqx = tLcqx;
                                }

                                if (tequipment.EquipmentType == 2)
                                {
                                    if (!string.IsNullOrEmpty(user.FaceUrl))
                                    {
                                        //不存在添加用户
                                        FaceAPI<Face.CFaceRequest> UResult = PullUser_Face8(tequipment, user);
                                        if (UResult != null && UResult.Code == 1)
                                        {
                                            OptionRecord("人脸下发---->更新成功");
                                        }
                                        else
                                        {
                                            OptionRecord("Face8人脸下发---->人脸照片实时同步出现问题," + UResult.Message);
                                        }
                                    }
                                }
                                else
                                {
                                    List<EquipmentSyncMessage> syncstates = EquipmentSyncMessageLogical.GetSyncList(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.未知);//获取同步信息
                                    // Looks for a sync record with status 2 that already holds a
                                    // face id. When none exists, an empty record is used instead,
                                    // so FaceId is never null below.
                                    EquipmentSyncMessage FaceId = syncstates.Where(m => m.SyncStatus == (int)FaceEnum.UserSyncStatusEnum.人脸写入成功 && !string.IsNullOrEmpty(m.FaceID)).ToList().FirstOrDefault();//判断人脸id是否已经存在
                                    if (FaceId == null)
                                    {
                                        FaceId = new EquipmentSyncMessage();
                                    }
                                    // Visitors with any earlier sync record on this terminal take
                                    // the update path. Those with none are added to the terminal
                                    // first.
                                    if (syncstates != null && syncstates.Count > 0)//如果已经同步过了，更新人脸
                                    {
                                        // FaceId was replaced by an empty record above when none
                                        // was found, so this test always holds. Every visitor with
                                        // sync records on this terminal takes this branch.
                                        if (FaceId != null)//人脸写入成功
                                        {
                                            OptionRecord("人脸下发---->已同步过人脸，进行更新,人脸ID："+FaceId.FaceID);
                                            // The terminal is asked for the visitor's face by
                                            // guid. The stored FaceID is used only when the
                                            // terminal reports no face.
                                            DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString());
                                            if (CheckResult != null && CheckResult.success)
                                            {
                                                DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                                if ( CheckResult.data == null || string.IsNullOrEmpty(CheckResult.data.FirstOrDefault()?.faceId))
                                                {
                                                    PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), FaceId.FaceID, user.FaceUrl);
                                                }
                                                else
                                                {
                                                    PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), CheckResult.data.FirstOrDefault().faceId, user.FaceUrl);
                                                }
                                                if (PicResult != null && PicResult.success)
                                                {
                                                    OptionRecord("人脸下发---->更新成功");
                                                    
                                                    EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());
                                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);

                                                    // The platform report identifies the visitor by
                                                    // VisiterGuid.
                                                    SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", user.VisiterGuid.ToString());
                                                }
                                                else
                                                {
                                                    OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                }

                                            }
                                            else
                                            {
                                                DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), "", user.FaceUrl);
                                                if (PicResult != null && PicResult.success)
                                                {
                                                    OptionRecord("人脸下发---->下发成功");
                                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                    EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                }
                                                else
                                                {
                                                    OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                }

                                            }
                                          
                                        }
                                        else//人脸ID不存在
                                        {
                                            OptionRecord("人脸下发---->下发照片");
                                            DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), "", user.FaceUrl);
                                            if (PicResult != null && PicResult.success)
                                            {
                                                OptionRecord("人脸下发---->下发照片成功");

                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                            }
                                            else
                                            {
                                                OptionRecord("人脸下发---->下发失败 原因：" + PicResult.msg);

                                            }

                                        }
                                    }
                                    else//如果未同步过 则更新信息 并下发人脸
                                    {
                                        OptionRecord("未同步用户信息-------->重新下发用户信息");

                                        //首先下发用户信息
                                        Model.db.UserMessage thisUser = GetUserByUid(user.VisiterGuid.ToString(), user.DtId.ToString());
                                        //查询用户信息在设备中是否存在
                                        DataFace.Model.ResultInfo<List<DataFace.Model.Person>> thisuserinfo = DataFace.FaceHelper.FindPerson(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString());
                                        // The full lookup reply is logged, showing whether the
                                        // terminal already holds the visitor.
                                        OptionRecord("未同步用户信息-------->检测设备是否存在用户信息" + (thisuserinfo != null ? JsonNewtonsoft.ToJSON(thisuserinfo) : ""));
                                        // This check needs a non-empty data list before the
                                        // visitor counts as present. A successful reply with no
                                        // people leads to the add path.
                                        if (thisuserinfo != null && thisuserinfo.data != null && thisuserinfo.data.Count > 0)//设备存在该用户信息
                                        {
                                            //根据ID获取访客人人脸ID
                                            DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult_Face = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString());
                                            if (CheckResult_Face != null && CheckResult_Face.success)//如果人脸信息存在那么更新
                                            {
                                                DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                                if ( CheckResult_Face.data == null || string.IsNullOrEmpty(CheckResult_Face.data.FirstOrDefault()?.faceId))
                                                {
                                                    PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), FaceId.FaceID, user.FaceUrl);
                                                }
                                                else
                                                {
                                                    PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), CheckResult_Face.data.FirstOrDefault().faceId, user.FaceUrl);
                                                }
                                                if (PicResult != null && PicResult.success)
                                                {
                                                    OptionRecord("人脸下发---->更新成功");
                                                    EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                    SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", user.VisiterGuid.ToString());

                                                }
                                                else
                                                {
                                                    OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                }

                                            }
                                            else
                                            {
                                                // After the first face lookup fails, the face is
                                                // queried once more. A non-empty answer leads to a
                                                // replace, otherwise the photo is set as a new face.
                                                DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult_Faces = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString());
                                                if (CheckResult_Faces != null && CheckResult_Faces.success && CheckResult_Faces.data != null && CheckResult_Faces.data.Count > 0)
                                                {
                                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), CheckResult_Faces.data.FirstOrDefault().faceId, user.FaceUrl);
                                                    if (PicResult != null && PicResult.success)
                                                    {
                                                        OptionRecord("人脸下发---->更新成功");
                                                        EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                        SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", user.VisiterGuid.ToString());

                                                    }
                                                    else
                                                    {
                                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                    }
                                                }
                                                else
                                                {
                                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), "", user.FaceUrl);
                                                    if (PicResult != null && PicResult.success)
                                                    {
                                                        OptionRecord("人脸下发---->下发成功");
                                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                        EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                    }
                                                    else
                                                    {
                                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                    }

                                                }
                                            }
                                        }
                                        else//设备不存在该用户信息
                                        {
                                            // The floor command is built from the stored row
                                            // (thisUser), not from the in-memory copy.
                                            string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, thisUser.Lcqx, thisUser.Call_Method);
                                            //初始化添加用户信息
                                            DataFace.Model.ResultInfo<DataFace.Model.Person> UResult2 = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                                                , user.VisiterGuid.ToString()
                                                , tLcqx.ToUpper(), thisUser.True_Name);
                                            // The 用户写入成功 record is saved before any photo call, so
                                            // it remains even if the photo write fails afterwards.
                                            if (UResult2 != null && UResult2.success)
                                            {
                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.用户写入成功);
                                                DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult_Face = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString());
                                                if (CheckResult_Face != null && CheckResult_Face.success && CheckResult_Face.data != null && CheckResult_Face.data.Count > 0)
                                                {
                                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), CheckResult_Face.data.FirstOrDefault().faceId, user.FaceUrl);
                                                    if (PicResult != null && PicResult.success)
                                                    {
                                                        OptionRecord("人脸下发---->更新成功");
                                                        EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                        SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", user.VisiterGuid.ToString());

                                                    }
                                                    else
                                                    {
                                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                    }
                                                }
                                                else
                                                {
                                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), "", user.FaceUrl);
                                                    if (PicResult != null && PicResult.success)
                                                    {
                                                        OptionRecord("人脸下发---->下发成功");
                                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                        EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                    }
                                                    else
                                                    {
                                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                    }

                                                }

                                            }
                                            else
                                            {
                                                // The terminal reports a person that already exists
                                                // through this message. In that case only the photo
                                                // is set or replaced.
                                                if (UResult2.msg.Contains("personId已经添加"))
                                                {
                                                    DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult_Face = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString());
                                                    if (CheckResult_Face != null && CheckResult_Face.success)
                                                    {
                                                        DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                                        if (CheckResult_Face == null|| string.IsNullOrEmpty(CheckResult_Face.data.FirstOrDefault()?.faceId))
                                                        {
                                                            // FaceId.FaceID is empty unless a 人脸写入成功 sync record
                                                            // with a face id was found. In that case that id
                                                            // goes to SetPic.
                                                            PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), FaceId.FaceID, user.FaceUrl);
                                                        }
                                                        else
                                                        {
                                                            PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), CheckResult_Face.data.FirstOrDefault().faceId, user.FaceUrl);
                                                        }
                                                        if (PicResult != null && PicResult.success)
                                                        {
                                                            OptionRecord("人脸下发---->更新成功");
                                                            EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                            SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", user.VisiterGuid.ToString());

                                                        }
                                                        else
                                                        {
                                                            OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                        }

                                                    }
                                                    else
                                                    {
                                                        DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, user.VisiterGuid.ToString(), "", user.FaceUrl);
                                                        if (PicResult != null && PicResult.success)
                                                        {
                                                            OptionRecord("人脸下发---->下发成功");
                                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), user.VisiterGuid.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                                            EquipmentSyncMessageLogical.UpdateUserFaceID(user.VisiterGuid.ToString(), PicResult.data, tequipment.Id.ToString());

                                                        }
                                                        else
                                                        {
                                                            OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                                        }

                                                    }
                                                }
                                            }
                                        }
                                        
                                    }



                                }
                            }
                        }
                    }
                }
                
            }
            catch(Exception e)
            {
                OptionRecord("下发用户人脸失败-------->下发用户人脸出现异常:"+e.Message+" "+JsonNewtonsoft.ToJSON(User));
            }
        }

        #endregion

        #region 下发通行权限

        /// <summary>
        /// 下发通行时间
        /// </summary>
        /// <param name="User"></param>
        public static void PullUserOption(object User)
        {
            try
            {
                // One terminal, named in the message, receives the validity date and the pass
                // hours of every user of its unit.
                PullUserMessge models = User as PullUserMessge;

                List<UserMessage> Userlist = GetUsers(models.User.XqId, models.User.DtId, Convert.ToInt32(models.EquipmentID), FaceEnum.UserSyncStatusEnum.人脸写入成功);
               
                if (Userlist != null && Userlist.Count > 0)
                {
                    // The count is raised only when there are users. An empty unit fires no count,
                    // step or finish.
                    UserOptionCount(Userlist.Count);
                    foreach (UserMessage item in Userlist)
                    {
                       
                        // The person id here is always UserId, so visitors pushed by guid are not
                        // matched on this path.
                        DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(models.IP, models.Pwd, item.UserId.ToString(), item.ActiveDate.ToString());
                        if (passResult != null && passResult.success)
                        {
                            // The stored hours go out as they are. UserId 42 with 08:00 and 20:00
                            // gives {"personId":"42","passtime":"08:00,20:00"}.
                            string passTimData = "{\"personId\":\"" + item.UserId + "\",\"passtime\":\"" + item.ActiveTime_Star + "," + item.ActiveTime_End + "\"}";
                            DataFace.FaceHelper.SetPassTime(models.IP, models.Pwd, passTimData);
                            EquipmentSyncMessageLogical.UserSyncRecord(models.EquipmentID, item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);
                            // A step fires only when Setpermissions succeeded. The result of
                            // SetPassTime is not checked.
                            UserOptionStep(1);
                        }
                    }
                    UserOptionFinish();
                }
            }
            catch (Exception e)
            {
                OptionRecord("下发用户----->下发用户出现异常"+e.Message+" "+JsonNewtonsoft.ToJSON(User));
            }

        }

        #endregion

        /// <summary>
        /// 添加访客信息到设备
        /// </summary>
        /// <param name="User"></param>
        public static void PullVisiter(object User)
        {
            // User must be a UserMessage. The visitor is inserted before any terminal is
            // contacted, and a failed insert returns early, so only stored visitors reach the
            // devices.
            Model.db.UserMessage models = User as Model.db.UserMessage;
            try
            {
                Model.db.UserMessage Visit = new Model.db.UserMessage();
                // PassTime must contain a comma. A parse or insert failure is logged and the
                // device push is skipped entirely.
                models.ActiveTime_Star = models.PassTime.Split(',')[0];
                models.ActiveTime_End = models.PassTime.Split(',')[1];
                // IsVisit=1 lets GetUsers(string, string) find this visitor by guid later.
                models.IsVisit = 1;
                
                // Visit and models are the same object. The reformatted ActiveDate is therefore
                // what gets inserted and pushed.
                Visit = models;
                // ActiveDate must parse as a date. It is rewritten as "yyyy-MM-dd HH:mm:ss", the
                // form DeletePassTimeUser compares as text.
                Visit.ActiveDate = Convert.ToDateTime(models.ActiveDate).ToString("yyyy-MM-dd HH:mm:ss");
                UserMessageLogical.InsertUserMsg(models);
            }
            catch (Exception ea)
            {
                // Every log line of this method ends with the current time.
                OptionRecord("访客信息------>访客:" + models.True_Name + " 信息添加失败 原因：" + ea.Message + "   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                return;
            }
            
            // FaceUrl and Lcqx keep the incoming URL and the raw floor permission. The Face8
            // branch overwrites models.FaceUrl and models.Lcqx, so these copies are what each
            // later terminal starts from.
            string FaceUrl = models.FaceUrl;
            string Lcqx = models.Lcqx;
            

            #region 操作设备
            
            // The unit and community come from the visitor's own DtId and XqId.
            UnitMessage unit = UnitMessageLogical.GetUnit(models.DtId);//单元门
            CommunityMessage xiaoqu = CommunityLogical.GetCommunity(models.XqId);//小区
            // Only online terminals are contacted, and this method writes no sync record. An
            // offline terminal keeps no trace that the visitor is missing.
            List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(models.DtId.ToString(), 1);
            if (equipments != null && equipments.Count > 0)//在线状态属性是1
            {

                foreach (var tequipment in equipments)//遍历每台设备
                {
                    // Type 1 is Face3 here. Every other type takes the Face8 path.
                    if (tequipment.EquipmentType == 1)
                    {
                        // The command is rebuilt from the raw Lcqx for each Face3 terminal.
                        string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, Lcqx, models.Call_Method);
                        //初始化添加用户信息
                        DataFace.Model.ResultInfo<DataFace.Model.Person> UResult2 = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                            , models.VisiterGuid.ToString()
                            , tLcqx.ToUpper(), "访客:" + models.True_Name);
                        if (UResult2 != null && UResult2.success)
                        {
                            OptionRecord("访客信息下发------>访客:" + models.True_Name + " 信息下发成功   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                            Image Face = ImageDownload.ImgSave(FaceUrl, models.VisiterGuid, models.DtId, tequipment.Id);
                            //图片地址转换base64
                            string result_string = ImageDownload.ImgToBase64String(Face);
                            // The photo is set as a new face with an empty face id, because the
                            // person was just added.
                            DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, models.VisiterGuid.ToString(), "", result_string);
                            if (PicResult != null && PicResult.success)
                            {
                                OptionRecord("访客人脸下发------>访客:" + models.True_Name + " 人脸下发成功   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                // After a photo write, the pass hours are sent first and the
                                // validity date second. The else branch runs the same two calls,
                                // so a photo failure does not stop the permissions.
                                string passTimData = "{\"personId\":\"" + models.VisiterGuid + "\",\"passtime\":\"" + models.ActiveTime_Star + "," + models.ActiveTime_End + "\"}";
                                DataFace.Model.ResultInfo<string> result_PassTime = DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                if (result_PassTime != null && result_PassTime.success)
                                {
                                    OptionRecord("访客通行权限下发------>访客:" + models.True_Name + " 访客通行权限信息下发成功   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    OptionRecord("访客通行权限下发------>访客:" + models.True_Name + " 访客通行权限信息下发失败 原因：" + result_PassTime.msg + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                OptionRecord("访客通行时间下发------>访客:" + models.True_Name + "  " + JsonNewtonsoft.ToJSON(models) + "    " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, models.VisiterGuid.ToString(), models.ActiveDate.ToString());
                                if (passResult != null && passResult.success)
                                {
                                    OptionRecord("访客通行时间下发------>访客:" + models.True_Name + " 访客通行时间下发成功   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    OptionRecord("访客通行时间下发------>访客:" + models.True_Name + " 访客通行时间下发失败  原因:" + passResult.msg + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                            }
                            else
                            {
                                OptionRecord("访客人脸下发------>访客:" + models.True_Name + " 人脸下发失败  原因：" + PicResult.msg + "   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                string passTimData = "{\"personId\":\"" + models.VisiterGuid + "\",\"passtime\":\"" + models.ActiveTime_Star + "," + models.ActiveTime_End + "\"}";
                                DataFace.Model.ResultInfo<string> result_PassTime = DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                if (result_PassTime != null && result_PassTime.success)
                                {
                                    OptionRecord("访客通行权限下发------>访客:" + models.True_Name + " 访客通行权限信息下发成功   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    OptionRecord("访客通行权限下发------>访客:" + models.True_Name + " 访客通行权限信息下发失败 原因：" + result_PassTime.msg + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                OptionRecord("访客通行时间下发------>访客:" + models.True_Name + "  " + JsonNewtonsoft.ToJSON(models) + "    " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, models.VisiterGuid.ToString(), models.ActiveDate.ToString());
                                if (passResult != null && passResult.success)
                                {
                                    OptionRecord("访客通行时间下发------>访客:" + models.True_Name + " 访客通行时间下发成功   " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                                else
                                {
                                    OptionRecord("访客通行时间下发------>访客:" + models.True_Name + " 访客通行时间下发失败  原因:" + passResult.msg + " " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                                }
                            }

                        }
                        else
                        {
                            OptionRecord("访客信息下发------>访客:" + models.True_Name + " 信息下发失败 原因:" + UResult2.msg + "  " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                        }
                    }
                    #region face8
                    else
                    {
                        // For Face8 the command is rebuilt and the photo downloaded for each
                        // terminal. models.UserId, not the guid, is the id given to ImgSave.
                        string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, Lcqx, models.Call_Method);
                        Image Face = ImageDownload.ImgSave(FaceUrl, models.UserId.ToString(), models.DtId, tequipment.Id);
                        //图片地址转换base64
                        string result_string = ImageDownload.ImgToBase64String(Face);
                        // models itself now carries base64 and the command, because PullUser_Face8
                        // reads both from the object passed in.
                        models.FaceUrl = result_string;
                        models.Lcqx = tLcqx;
                        if (!string.IsNullOrEmpty(models.FaceUrl))
                        {
                            // PullUser_Face8 takes the person id from VisiterGuid when present, so
                            // the visitor is keyed by guid on Face8 terminals too.
                            FaceAPI<Face.CFaceRequest> tUResult = PullUser_Face8(tequipment, models);
                            if (tUResult != null && tUResult.Code == 1)
                            {
                                OptionRecord("Face8下发访客信息-----成功");
                            }
                            else
                            {
                                OptionRecord("Face8下发访客信息-----失败,错误："+tUResult.Message);
                            }
                        }
                        
                    }
                    #endregion
                }
            }

            #endregion

        }

        /// <summary>
        /// 根据UserId 或者VisitGuid检索用户信息
        /// </summary>
        /// <param name="Userid">Userid或者VisitGuid</param>
        /// <param name="dtid"></param>
        /// <returns></returns>
        public static List<UserMessage> GetUsers(string Userid, string dtid)
        {
            // PULLFace passes either comma-joined UserIds or a single VisiterGuid here.
            string strSql = " select * from UserMessage where UserId in @Userids and DtId=@DtId";
            // Only the first comma-separated id is tested. An id longer than 10 characters is
            // treated as a VisiterGuid and switches the query to visitors only (IsVisit=1). In
            // that case DtId is ignored and the whole input string is matched against VisiterGuid.
            if (Userid.Split(',')[0].Length > 10)
            {
                strSql = " select * from UserMessage where VisiterGuid = @VisiterGuid and IsVisit=1";
            }
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // All three parameters are always supplied. The query text decides which ones are
            // used. The Userids array expands into the IN list.
            return sqlconfig.GetInfoList<UserMessage>(strSql, new { Userids = Userid.Split(','), DtId = dtid, VisiterGuid = Userid });
        }



        /// <summary>
        /// 获取用户数据并分页
        /// </summary>
        /// <returns></returns>
        public static List<Model.db.V_UsersMessage> GetUsersByPage(int PageIndex, int PageSize, string dtid = "", string TrueName = "")
        {
            // Rows with State NULL or below 1 are listed. Rows marked 1 (pending delete) or 2 (set
            // by the realtime push) are left out.
            string search = " 1=1 and (State is null or State<1)";
            // dtid and TrueName are optional. Each adds its filter only when it is non-empty.
            if (!string.IsNullOrEmpty(dtid))
            {
                search += " and dtid=@dtid";
            }
            if (!string.IsNullOrEmpty(TrueName))
            {
                search += " and True_Name like @TrueName ";
            }
            // The offset is (PageIndex - 1) * PageSize, so page 3 of size 20 gives "limit 40,20".
            // PageIndex starts at 1. Rows come ordered by Unit.
            string strSql = " select * from V_UsersMessage where " + search + " order by Unit"
                           + " limit " + (PageIndex - 1) * PageSize + "," + PageSize;
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // TrueName is always wrapped in % for a contains-match. The parameter is bound even
            // when the filter is not in the SQL.
            return sqlconfig.GetInfoList<Model.db.V_UsersMessage>(strSql, new { dtid, TrueName = "%" + TrueName + "%" });
        }

        /// <summary>
        /// 获取用户总数
        /// </summary>
        /// <param name="dtid"></param>
        /// <param name="TrueName"></param>
        /// <returns></returns>
        public static int GetUsersCount(string dtid = "", string TrueName = "")
        {
            string search = " 1=1 and (State is null or State<1)";
            if (!string.IsNullOrEmpty(dtid))
            {
                search += " and dtid=@dtid";
            }
            if (!string.IsNullOrEmpty(TrueName))
            {
                search += " and True_Name like @TrueName ";
            }
            // Uses the same filter as GetUsersByPage, so the count and the pages agree.
            string strSql = " select Count(id) from V_UsersMessage where " + search;
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // The name filter is wrapped in %, so "an" becomes "%an%" and matches the text
            // anywhere in True_Name.
            return sqlconfig.GetInfoCounts(strSql, new { dtid, TrueName = "%" + TrueName + "%" });
        }


        /// <summary>
        /// 消息队列删除设备用户
        /// 1.首先遍历同步设备组，根据在线状态判断设备类型 
        /// 2.如果在线则删除用户信息
        /// 3.更新网络用户信息
        /// 4.更新本地
        /// </summary>
        /// <param name="User"></param>
        public static void DeleteUser(object User)
        {
            try
            {
                // User must be a non-empty List<UserMessage>. The community, the terminal list and
                // the platform report all come from the first item, so every item must share one
                // community and unit.
                List<Model.db.UserMessage> models = User as List<Model.db.UserMessage>;
                foreach (var item in models)
                {
                    // The row is marked State=1 first, so lists that skip State=1 stop showing it
                    // even if the terminal delete fails. Such rows are retried later by
                    // CheckDeleteUser.
                    UpdateUserState(item);
                    OptionRecord("用户信息下发-----> 删除同步记录");
                    // Sync records for this UserId are looked up with an empty equipment id and
                    // removed before any terminal is contacted.
                    List<EquipmentSyncMessage> syncs = EquipmentSyncMessageLogical.GetSyncList("", item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.未知);
                    if (syncs != null && syncs.Count > 0)
                    {
                        // DeleteSyncMessage is keyed by the user id alone.
                        EquipmentSyncMessageLogical.DeleteSyncMessage(item.UserId.ToString());

                    }
                }

                CommunityMessage xiaoqu = CommunityLogical.GetCommunity(models.First().XqId);
                // Status 0 fetches the terminals of the unit regardless of online state. The Face8
                // branch then checks OnlineStatus itself.
                List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(models.First().DtId.ToString(), 0);
                // A failure on any terminal clears IsDelete, and no later terminal sets it back.
                bool IsDelete = true;//是否删除服务器数据
                // Every terminal is visited even after a failure, so the delete reaches as many
                // devices as possible before the local decision.
                foreach (var item in equipments)
                {
                    if (item.EquipmentType == 2)//人脸照片
                    {
                        if (item.OnlineStatus == "1")
                        {
                            foreach (var item1 in models)
                            {
                                try
                                {
                                    // Face8 deletes go one person at a time, by VisiterGuid when
                                    // present, else UserId.
                                    FaceAPI<Face.CFaceRequest> temp = Face8_DeleteUser(item, string.IsNullOrEmpty(item1.VisiterGuid) ? item1.UserId.ToString() : item1.VisiterGuid);
                                    OptionRecord("Face8用户删除----->" + JsonNewtonsoft.ToJSON(temp));
                                    if (temp == null || temp.Code != 1)
                                    {
                                        IsDelete = false;
                                    }
                                }
                                catch (Exception)
                                {
                                    IsDelete = false;
                                }
                            }

                        }
                        else
                        {
                            // An offline Face8 terminal blocks the local delete. The row stays at
                            // State=1 for a later retry.
                            IsDelete = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // All UserIds of the batch go to the terminal as one comma-joined
                            // string.
                            DataFace.Model.ResultInfo<DataFace.Model.DeletePicResult> NResult = DataFace.FaceHelper.DeletePerson(item.IPAddress, xiaoqu.XqPwd, string.Join(",", models.Select(m => m.UserId).ToArray()));
                            // A null result from the Face3 delete counts as success.
                            if (NResult != null && !NResult.success)
                            {
                                IsDelete = false;
                            }
                        }
                        catch
                        {
                            IsDelete = false;
                        }
                    }
                }
                // Local rows are removed only when every terminal reported success. Otherwise they
                // stay at State=1 for CheckDeleteUser.
                if (IsDelete)
                {
                    foreach (var item in models)
                    {
                        UserMessageLogical.DeleteUserMsg(item.UserId, item.DtId.ToString());
                    };
                    OptionRecord("用户信息下发----->用户: 删除本地数据");

                }
                // State code "5" is reported to the platform even when the local delete did not
                // happen.
                UserMessageLogical.SyncUsersState(models.First().XqId.ToString(), equipments.FirstOrDefault().DtMacID.ToString(), models.FirstOrDefault().DtId.ToString(), "5", string.Join(",", models.Select(m => m.UserId).ToArray()));
            }
            catch (Exception e)
            {
                // Any exception is logged here. Rows already marked State=1 stay marked and are
                // retried by CheckDeleteUser.
                OptionRecord("删除用户------>删除用户时出现异常" + e.Message);
            }
        }

        /// <summary>
        /// 根据ID单条删除本地数据
        /// </summary>
        /// <param name="Id"></param>
        public static void DeleteLocalUser(int Id)
        {
            // Id is the local row id, not the platform UserId.
            Model.db.UserMessage models = GetUser(Id);
            // Nothing happens when no row has this Id.
            if (models != null)
            {

                // The row is marked pending-delete first, so it drops out of the lists even if the
                // devices refuse.
                UpdateUserState(models);
                CommunityMessage xiaoqu = CommunityLogical.GetCommunity(models.XqId);
                // All terminals of the unit are checked, whether online or not. An offline Face8
                // terminal blocks the local delete.
                List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(models.DtId.ToString(), 0);
                bool IsDelete = true;//是否删除服务器数据
                foreach (var item in equipments)
                {
                    if (item.EquipmentType == 2)
                    {
                        try
                        {
                            if (item.OnlineStatus == "1")
                            {
                                FaceAPI<Face.CFaceRequest> temp = Face8_DeleteUser(item, string.IsNullOrEmpty(models.VisiterGuid) ? models.UserId.ToString() : models.VisiterGuid);
                                OptionRecord("Face8用户删除----->" + JsonNewtonsoft.ToJSON(temp));
                                if (temp == null || temp.Code != 1)
                                {
                                    IsDelete = false;
                                }
                            }
                            else
                            {
                                IsDelete = false;
                            }
                        }
                        catch (Exception)
                        {
                            IsDelete = false;
                        }
                    }
                    else
                    {
                        try
                        {
                            // A positive UserId is used as the device person id. Visitors without
                            // one use their VisiterGuid.
                            DataFace.Model.ResultInfo<DataFace.Model.DeletePicResult> NResult = DataFace.FaceHelper.DeletePerson(item.IPAddress, xiaoqu.XqPwd, models.UserId>0?models.UserId.ToString():models.VisiterGuid);
                            if (NResult != null && !NResult.success)
                            {
                                IsDelete = false;
                            }
                        }
                        catch
                        {
                            IsDelete = false;
                        }
                    }
                }
                if (IsDelete)
                {
                    // Residents are deleted by UserId and unit. Visitors are deleted by guid
                    // across all units.
                    if (models.UserId > 0)
                    {
                        UserMessageLogical.DeleteUserMsg(models.UserId, models.DtId.ToString());
                    }
                    else
                    {
                        UserMessageLogical.DeleteUserMsg(models.VisiterGuid);
                    }

                };
                //如果存在相关同步数据则删除
                List<EquipmentSyncMessage> syncs = EquipmentSyncMessageLogical.GetSyncList("", models.UserId>0?models.UserId.ToString():models.VisiterGuid, FaceEnum.UserSyncStatusEnum.未知);
                // Sync records are cleared even when IsDelete is false, while the UserMessage row
                // is removed only when it is true.
                if (syncs != null && syncs.Count > 0)
                {
                    EquipmentSyncMessageLogical.DeleteSyncMessage(models.UserId > 0 ? models.UserId.ToString() : models.VisiterGuid);
                }
            }
        }

        /// <summary>
        /// 根据ID单条查询信息
        /// </summary>
        public static Model.db.UserMessage GetUser(int Id)
        {
            // Id is the local primary key, an int written straight into the SQL text.
            string strSql = " select * from UserMessage where Id=" + Id;
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.GetInfo<Model.db.UserMessage>(strSql);
        }

        /// <summary>
        /// 根据ID单条查询用户信息
        /// </summary>
        public static Model.db.UserMessage GetUserByUid(string userid, string DtId)
        {

            string strSql = " select * from UserMessage ";
            // An id shorter than 10 characters is matched against UserId. Anything of 10
            // characters or more is matched against VisiterGuid. Both branches also require DtId.
            if (userid.Length < 10)
            {
                strSql += " where UserId=@userid and DtId=@DtId";
            }
            else
            {
                strSql += " where VisiterGuid=@userid and DtId=@DtId";
            }

            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            // A six-digit UserId such as 104233 takes the UserId branch. A 32-character guid takes
            // the VisiterGuid branch.
            return sqlconfig.GetInfo<Model.db.UserMessage>(strSql, new { userid, DtId });
        }

        /// <summary>
        /// 设置用户通行时间处理
        /// </summary>
        /// <param name="User"></param>
        public static void SetUserPassTime(object User)
        {
            // User must be a List<UserMessage>. There is no try/catch, so one failing user stops
            // the rest.
            List<Model.db.UserMessage> models = User as List<Model.db.UserMessage>;
            foreach (Model.db.UserMessage item in models)
            {
                // Without PassTime, the ActiveTime values already on the incoming item are stored
                // and pushed.
                if (!string.IsNullOrEmpty(item.PassTime))
                {
                    item.ActiveTime_Star = item.PassTime.Split(',')[0];
                    item.ActiveTime_End = item.PassTime.Split(',')[1];
                }

                // The hours are stored first, so the row read back next already holds them.
                UserMessageLogical.UpdateUserPassTime(item);


                //根据userid和DtId确定唯一记录
                Model.db.UserMessage user = GetUserByUid(item.UserId.ToString(), item.DtId.ToString());
                CommunityMessage xiaoqu = CommunityLogical.GetCommunity(item.XqId);//小区（更新设备权限+公钥）
                // Only online terminals are contacted. Offline ones do not receive this change
                // here.
                List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(item.DtId.ToString(), 1);//设备,人脸记录同步时间
                UnitMessage unit = UnitMessageLogical.GetUnit(item.DtId);
                
                // Type 1 is Face3 here, as in PullVisiter. Every other type takes the Face8
                // branch.
                foreach (var tequipment in equipments)//遍历每台设备(如果设备不在线则实时同步数据失败)
                {
                    if (tequipment.EquipmentType == 1)
                    {
                        //判断用户是否存在 .不存在则添加反之更新
                        DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                        // When the person is already on the terminal, only the pass hours are
                        // resent. Photo and permission stay as they are.
                        if (UserResult != null && UserResult.data != null && UserResult.success && UserResult.data.Count > 0)
                        {
                            //顺便下发权限
                            string passTimData = "{\"personId\":\"" + item.UserId + "\",\"passtime\":\"" + item.ActiveTime_Star + "," + item.ActiveTime_End + "\"}";
                            // SetPassTime's result is not checked, and no sync record is written
                            // on this path.
                            DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                        }
                        else
                        {
                            // For a person missing from the terminal, the whole record is rebuilt
                            // from the stored row: command, name, photo, permission and hours.
                            string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                            DataFace.Model.ResultInfo<DataFace.Model.Person> ResultUser = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                                 , item.UserId.ToString()
                                 , tLcqx.ToUpper(), user.True_Name);
                            if (ResultUser != null && ResultUser.success)
                            {
                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.用户写入成功);
                                //判断人脸是否写入成功步骤3
                                DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                if (CheckResult != null && CheckResult.success && CheckResult.data != null && CheckResult.data.Count > 0)
                                {
                                    // FaceUrl is downloaded only while it is still a URL. After
                                    // the first terminal it holds base64 and is reused as it is.
                                    if (user.FaceUrl.ToUpper().Contains("HTTP"))
                                    {
                                        //保存图片到本地
                                        Image Face = ImageDownload.ImgSave(user.FaceUrl, user.UserId.ToString(), user.DtId, tequipment.Id);
                                        if (Face == null)
                                        {
                                            // Both a failed download and an empty photo stop the
                                            // loop over the remaining terminals for this user.
                                            break;
                                        }
                                        //图片地址转换base64
                                        string result_string = ImageDownload.ImgToBase64String(Face);
                                        user.FaceUrl = result_string;
                                    }
                                    if (string.IsNullOrEmpty(user.FaceUrl))
                                    {
                                        break;
                                    }
                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, user.FaceUrl);
                                    if (PicResult != null && PicResult.success)
                                    {
                                        OptionRecord("人脸下发---->更新成功");
                                        //更新设备端友图人脸ID
                                        EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString()
                                    , PicResult.data, tequipment.Id.ToString());


                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                        //4.权限下发(如果权限下发不成功那么录入人脸秒操作)
                                        DataFace.Model.ResultInfo<string> result_PassUser = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                        if (result_PassUser != null && result_PassUser.success)
                                        {
                                            string passTimData = "{\"personId\":\"" + item.UserId + "\",\"passtime\":\"" + item.ActiveTime_Star + "," + item.ActiveTime_End + "\"}";
                                            DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);
                                        }
                                        // The platform report goes out after a face write even
                                        // when the permission call failed.
                                        SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", item.UserId.ToString());

                                    }
                                    else
                                    {
                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                    }
                                }
                                else
                                {
                                    //反之更新照片 step 4
                                    if (user.FaceUrl.ToUpper().Contains("HTTP"))
                                    {
                                        //保存图片到本地
                                        Image Face = ImageDownload.ImgSave(user.FaceUrl, user.UserId.ToString(), user.DtId, tequipment.Id);
                                        if (Face == null)
                                        {
                                            break;
                                        }
                                        //图片地址转换base64
                                        string result_string = ImageDownload.ImgToBase64String(Face);
                                        user.FaceUrl = result_string;
                                    }
                                    if (string.IsNullOrEmpty(user.FaceUrl))
                                    {
                                        break;
                                    }
                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), "", user.FaceUrl);
                                    if (PicResult != null && PicResult.success)
                                    {
                                        OptionRecord("人脸下发---->下发成功");
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                        EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString(), PicResult.data, tequipment.Id.ToString());
                                        //5.权限下发(如果权限下发不成功那么录入人脸秒操作)step5
                                        DataFace.Model.ResultInfo<string> result_PassUser = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                        if (result_PassUser != null && result_PassUser.success)
                                        {
                                            string passTimData = "{\"personId\":\"" + item.UserId + "\",\"passtime\":\"" + item.ActiveTime_Star + "," + item.ActiveTime_End + "\"}";
                                            DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);
                                        }

                                    }
                                    else
                                    {
                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                    }
                                }
                            }
                            else//如果提示已经添加用户信息 更新本地人脸照片
                            {

                                // Any other AddUser failure leaves this terminal untouched, with
                                // no log line.
                                if (ResultUser.msg.Contains("personId已经添加"))
                                {
                                    List<EquipmentSyncMessage> syncstates = EquipmentSyncMessageLogical.GetSyncList(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.未知);//获取同步信息
                                    EquipmentSyncMessage FaceId = syncstates.Where(m => m.SyncStatus == (int)FaceEnum.UserSyncStatusEnum.人脸写入成功 && !string.IsNullOrEmpty(m.FaceID)).ToList().FirstOrDefault();//判断人脸id是否已经存在
                                    if (FaceId == null)
                                    {
                                        FaceId = new EquipmentSyncMessage();
                                    }
                                    //判断人脸是否写入成功步骤3
                                    DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                    if (CheckResult != null && CheckResult.success && CheckResult.data != null && CheckResult.data.Count > 0)
                                    {
                                        if (user.FaceUrl.ToUpper().Contains("HTTP"))
                                        {
                                            //保存图片到本地
                                            Image Face = ImageDownload.ImgSave(user.FaceUrl, user.UserId.ToString(), user.DtId, tequipment.Id);
                                            if (Face == null)
                                            {
                                                break;
                                            }
                                            //图片地址转换base64
                                            string result_string = ImageDownload.ImgToBase64String(Face);
                                            user.FaceUrl = result_string;
                                        }
                                        if (string.IsNullOrEmpty(user.FaceUrl))
                                        {
                                            break;
                                        }
                                        DataFace.Model.ResultInfo<string> PicResult = new DataFace.Model.ResultInfo<string>();
                                        // An empty FaceId leads to SetPic. A known FaceId leads to
                                        // replacing the face reported by the terminal.
                                        if (string.IsNullOrEmpty(FaceId.FaceID))
                                        {
                                            PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), FaceId.FaceID, user.FaceUrl);
                                        }
                                        else
                                        {
                                            PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, user.FaceUrl);
                                        }
                                        if (PicResult != null && PicResult.success)
                                        {
                                            OptionRecord("人脸下发---->更新成功");
                                            //更新设备端友图人脸ID
                                            EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString()
                                        , PicResult.data, tequipment.Id.ToString());


                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                            //4.权限下发(如果权限下发不成功那么录入人脸秒操作)step 4
                                            DataFace.Model.ResultInfo<string> result_PassUser = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                            if (result_PassUser != null && result_PassUser.success)
                                            {
                                                string passTimData = "{\"personId\":\"" + item.UserId + "\",\"passtime\":\"" + item.ActiveTime_Star + "," + item.ActiveTime_End + "\"}";
                                                DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);
                                            }
                                            SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", item.UserId.ToString());

                                        }
                                        else
                                        {
                                            OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                        }

                                    }
                                    else
                                    {
                                        //反之更新照片 step5
                                        if (user.FaceUrl.ToUpper().Contains("HTTP"))
                                        {
                                            //保存图片到本地
                                            Image Face = ImageDownload.ImgSave(user.FaceUrl, user.UserId.ToString(), user.DtId, tequipment.Id);
                                            if (Face == null)
                                            {
                                                break;
                                            }
                                            //图片地址转换base64
                                            string result_string = ImageDownload.ImgToBase64String(Face);
                                            user.FaceUrl = result_string;
                                        }
                                        if (string.IsNullOrEmpty(user.FaceUrl))
                                        {
                                            break;
                                        }
                                        DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), "", user.FaceUrl);
                                        if (PicResult != null && PicResult.success)
                                        {
                                            OptionRecord("人脸下发---->下发成功");
                                            EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                            EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString(), PicResult.data, tequipment.Id.ToString());
                                            //5.权限下发(如果权限下发不成功那么录入人脸秒操作)
                                            DataFace.Model.ResultInfo<string> result_PassUser = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                            if (result_PassUser != null && result_PassUser.success)
                                            {
                                                string passTimData = "{\"personId\":\"" + item.UserId + "\",\"passtime\":\"" + item.ActiveTime_Star + "," + item.ActiveTime_End + "\"}";
                                                DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功);

                                            }
                                        }
                                        else
                                        {
                                            OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                        }
                                    }

                                }
                            }
                        }
                    }
                    #region face8
                    else
                    {
                        // The Face8 branch reads the row again for each terminal, so every
                        // terminal starts from the stored URL and raw Lcqx.
                        Model.db.UserMessage T_user = GetUserByUid(item.UserId.ToString(), item.DtId.ToString());
                        // The photo is converted and the floor command rebuilt only while FaceUrl
                        // is still an http URL and Lcqx has no "D".
                        if (!T_user.Lcqx.Contains("D") && T_user.FaceUrl.ToUpper().Contains("HTTP"))
                        {
                            string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, T_user.Lcqx, T_user.Call_Method);
                            //从平台下载人脸照片 base64 并且转图片下发设备
                            Image Faceimg = ImageDownload.ImgSave(T_user.FaceUrl, T_user.UserId.ToString(), T_user.DtId, tequipment.Id);
                            string resfaceimg = ImageDownload.ImgToBase64String(Faceimg);
                            T_user.FaceUrl = resfaceimg;
                            T_user.Lcqx = tLcqx;
                        }


                        if (!string.IsNullOrEmpty(T_user.FaceUrl))
                        {
                            FaceAPI<Face.CFaceRequest> UResult = PullUser_Face8(tequipment, T_user);
                            if (UResult != null && UResult.Code == 1)
                            {
                                OptionRecord("Face8更新用户通行时间---成功");
                            }
                            else
                            {
                                OptionRecord("Face8更新用户通行时间---失败,错误:[" + UResult.Result + "]" + UResult.Message);
                            }
                        }

                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// 设置用户通行权限（该操作会更新人脸照片信息）需要重新计算楼层权限
        /// </summary>
        /// <param name="User"></param>
        public static void SetUserPermissions(object User)
        {

            // User must be a List<UserMessage>. There is no try/catch, so one failure ends the
            // batch.
            List<Model.db.UserMessage> models = User as List<Model.db.UserMessage>;

            foreach (var item in models)
            {
                // The new validity date is stored before any terminal is contacted.
                UpdateUserPermission(item);

                //根据userid和DtId确定唯一记录
                Model.db.UserMessage user = GetUserByUid(item.UserId.ToString(), item.DtId.ToString());
                CommunityMessage xiaoqu = CommunityLogical.GetCommunity(item.XqId);//小区（更新设备权限+公钥）
                List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(item.DtId.ToString(), 1);//设备,人脸记录同步时间
                UnitMessage unit = UnitMessageLogical.GetUnit(item.DtId);
                foreach (var tequipment in equipments)//遍历每台设备(如果设备不在线则实时同步数据失败)
                {
                    if (tequipment.EquipmentType == 1)
                    {


                        // Unlike SetUserPassTime, the photo and command are prepared before the
                        // person check, once per user, and reused on later terminals.
                        if (!user.Lcqx.Contains("D") && user.FaceUrl.ToUpper().Contains("HTTP"))
                        {
                            string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, user.Lcqx, user.Call_Method);
                            //保存图片到本地
                            Image Face = ImageDownload.ImgSave(user.FaceUrl, user.UserId.ToString(), user.DtId, tequipment.Id);
                            if (Face == null)
                            {
                                break;
                            }
                            //图片地址转换base64
                            string result_string = ImageDownload.ImgToBase64String(Face);
                            user.FaceUrl = result_string;
                            user.Lcqx = tLcqx;
                        }

                        // A failed download or a missing photo ends the loop for this user, so
                        // later terminals get no new permission either.
                        if (string.IsNullOrEmpty(user.FaceUrl))
                        {
                            break;
                        }
                        // A terminal that already has a permission record for this user has its
                        // permission deleted first, then set again below.
                        EquipmentSyncMessage Fmodels = EquipmentSyncMessageLogical.GetSyncList(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.通行权限写入成功).FirstOrDefault();
                        if (Fmodels != null)
                        {
                            //先删除设备中权限
                            DataFace.FaceHelper.Deletepermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                        }

                        //判断用户是否存在
                        DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());

                        // The person exists, so the permission is sent now, and sent again after
                        // the photo write succeeds.
                        if (UserResult != null && UserResult.success && UserResult.data != null)//存在则下发权限和照片信息
                        {
                            //权限下发
                            DataFace.Model.ResultInfo<string> passResult = DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                            //判断人脸是否写入成功
                            DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                            if (CheckResult != null && CheckResult.success && CheckResult.data != null && CheckResult.data.Count > 0)//如果人脸信息存在那么更新
                            {
                                DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, user.FaceUrl);
                                if (PicResult != null && PicResult.success)
                                {
                                    OptionRecord("人脸下发---->更新成功");
                                    //更新设备端友图人脸ID
                                    EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString()
                                , PicResult.data, tequipment.Id.ToString());


                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                    DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                    // The pass hours come from the stored row user, not from the
                                    // incoming item.
                                    string passTimData = "{\"personId\":\"" + user.UserId + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                    DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                    SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", item.UserId.ToString());

                                }
                                else
                                {
                                    OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                }

                            }
                            else
                            {
                                //反之更新照片
                                DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), "", user.FaceUrl);
                                // Unlike the replace path above, no state is reported to the
                                // platform after a new face is set.
                                if (PicResult != null && PicResult.success)
                                {
                                    OptionRecord("人脸下发---->下发成功");
                                    EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                    EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString(), PicResult.data, tequipment.Id.ToString());
                                    DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                    string passTimData = "{\"personId\":\"" + user.UserId + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                    DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                }
                                else
                                {
                                    OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                }
                            }
                        }
                        else //用户不存在直接新建用户信息
                        {

                            // user.Lcqx already holds the floor command, built above with the photo.
                            string tLcqx = user.Lcqx;
                            DataFace.Model.ResultInfo<DataFace.Model.Person> UResult = InitEquipmentLogical.AddUser(tequipment.IPAddress, xiaoqu.XqPwd
                                    , item.UserId.ToString(), tLcqx.ToUpper(), user.True_Name);
                            if (UResult != null && UResult.success)
                            {
                                EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.用户写入成功);

                                //判断人脸是否写入成功
                                DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult = DataFace.FaceHelper.FindFace(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                if (CheckResult != null && CheckResult.success && CheckResult.data != null && CheckResult.data.Count > 0)//如果人脸信息存在那么更新
                                {
                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.UpdatePic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), CheckResult.data.FirstOrDefault().faceId, user.FaceUrl);
                                    if (PicResult != null && PicResult.success)
                                    {
                                        OptionRecord("人脸下发---->更新成功");
                                        //更新设备端友图人脸ID
                                        EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString()
                                    , PicResult.data, tequipment.Id.ToString());


                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                        DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                        string passTimData = "{\"personId\":\"" + user.UserId + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                        DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                        SyncUsersState(xiaoqu.XqId.ToString(), tequipment.DtMacID.ToString(), tequipment.DtId.ToString(), "4", item.UserId.ToString());

                                    }
                                    else
                                    {
                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);

                                    }

                                }
                                else
                                {
                                    //反之更新照片
                                    DataFace.Model.ResultInfo<string> PicResult = DataFace.FaceHelper.SetPic(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), "", user.FaceUrl);
                                    if (PicResult != null && PicResult.success)
                                    {
                                        OptionRecord("人脸下发---->下发成功");
                                        EquipmentSyncMessageLogical.UserSyncRecord(tequipment.Id.ToString(), item.UserId.ToString(), FaceEnum.UserSyncStatusEnum.人脸写入成功);
                                        EquipmentSyncMessageLogical.UpdateUserFaceID(item.UserId.ToString(), PicResult.data, tequipment.Id.ToString());
                                        DataFace.FaceHelper.Setpermissions(tequipment.IPAddress, xiaoqu.XqPwd, item.UserId.ToString(), item.ActiveDate.ToString());
                                        string passTimData = "{\"personId\":\"" + user.UserId + "\",\"passtime\":\"" + user.ActiveTime_Star + "," + user.ActiveTime_End + "\"}";
                                        DataFace.FaceHelper.SetPassTime(tequipment.IPAddress, xiaoqu.XqPwd, passTimData);
                                    }
                                    else
                                    {
                                        OptionRecord("人脸下发---->更新失败 原因：" + PicResult.msg);
                                    }
                                }
                            }
                        }
                    }
                    #region face8
                    else
                    {
                        // As in SetUserPassTime, Face8 terminals get the whole record through
                        // PullUser_Face8, which carries the new ActiveDate as EndTime.
                        Model.db.UserMessage T_user = GetUserByUid(item.UserId.ToString(), item.DtId.ToString());
                        if (!T_user.Lcqx.Contains("D") && T_user.FaceUrl.ToUpper().Contains("HTTP"))
                        {
                            string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, T_user.Lcqx, T_user.Call_Method);
                            //保存图片到本地
                            Image Face = ImageDownload.ImgSave(T_user.FaceUrl, T_user.UserId.ToString(), T_user.DtId, tequipment.Id);
                            if (Face == null)
                            {
                                // A failed download here also stops the remaining terminals for
                                // this user.
                                break;
                            }
                            //图片地址转换base64
                            string result_string = ImageDownload.ImgToBase64String(Face);
                            T_user.FaceUrl = result_string;
                            T_user.Lcqx = tLcqx;

                        }
                        if (!string.IsNullOrEmpty(T_user.FaceUrl))
                        {
                            FaceAPI<Face.CFaceRequest> UResult = PullUser_Face8(tequipment, T_user);
                            if (UResult != null && UResult.Code == 1)
                            {
                                OptionRecord("Face8下发更新用户通行时间------成功");
                            }
                            else
                            {
                                OptionRecord("Face8下发更新用户通行时间------失败,原因[" + UResult.Result + "]：" + UResult.Message);
                            }
                        }

                    }
                    #endregion
                }
            }
        }




        /// <summary>
        /// 更新用户信息
        /// </summary>
        /// <param name="xqid">小区id</param>
        /// <param name="dt_mc_id">单元门控制器mac</param>
        /// <param name="dtid">单元门id</param>
        /// <param name="cardState">修改人员状态操作</param>
        /// <param name="userId">人员id</param>
        /// <returns></returns>
        public static bool SyncUsersState(string xqid, string dt_mc_id, string dtid, string cardState, string userId)
        {
            // The field names follow the platform service. The same five values are also sent in
            // the query string.
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("xqid", xqid);
            param.Add("dt_mc_id", dt_mc_id);
            param.Add("dtid", dtid);
            param.Add("cardState", cardState);
            param.Add("userId", userId);
            // cardState "4" is sent after a face write succeeds and "5" after a delete. userId may
            // be a single id or a comma-joined list.
            NetWorkHelper.HttpPost("service=NewControl.editFaceStateYptUface", "xqid=" + xqid + "&dt_mc_id=" + dt_mc_id + "&dtid=" + dtid + "&cardState=" + cardState + "&userId=" + userId, param);
            // Always returns false regardless of the platform's response. Callers cannot use the
            // result to detect failure.
            return false;
        }

        #region 人脸8 实时同步信息
        /// <summary>
        /// 检测用户有效期 到期之后删除设备同步记录
        /// </summary>
        public static void CheckUserActiveDate()
        {
            string nowtime = DateTime.Now.ToString("yyyy-MM-dd");
            // ActiveDate is compared as a datetime against today at 00:00. A user valid until any
            // time today is not yet expired. Visitors (IsVisit=1) are left out.
            string strSql = " select * from UserMessage where datetime(ActiveDate)<datetime('" + nowtime + "') and IsVisit=0";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            List<Model.db.UserMessage> users = sqlconfig.GetInfoList<Model.db.UserMessage>(strSql);
            if(users!=null && users.Count > 0)
            {
                OptionRecord("用户有效期到期-------->检测到" + users.Count + " 名有效期到期用户,准备处理数据同步记录");
                foreach(var item in users)
                {
                    // Community and terminals are read for each expired user, so each user is
                    // checked against its own unit.
                    CommunityMessage xiaoqu = CommunityLogical.GetCommunity(item.XqId);
                    // Status 0 lists terminals in any state. OnlineStatus is then checked for each
                    // terminal.
                    List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(item.DtId.ToString(), 0);
                    if(equipments != null && equipments.Count > 0)
                    {
                        foreach(var equ in equipments)
                        {
                            if (equ.OnlineStatus == "1")
                            {
                                // FindPerson is asked by UserId only. Visitors are already left
                                // out by the query.
                                DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(equ.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                
                                // The local sync record is removed when the terminal lookup
                                // returns null or succeeds. On a failed lookup the record stays.
                                if(UserResult == null || UserResult.success)
                                {
                                    // Only sync records are removed here. The UserMessage row and
                                    // the person on the terminal stay.
                                    string delstr = " delete from EquipmentSyncMessage where EquipmentId=" + equ.Id + " and UserId="+item.UserId;
                                    sqlconfig.UpdateSql(delstr);
                                }
                            }
                            else
                            {
                                // For an offline terminal the sync record is dropped without
                                // contacting the device.
                                string delstr = " delete from EquipmentSyncMessage where EquipmentId=" + equ.Id + " and UserId=" + item.UserId;
                                sqlconfig.UpdateSql(delstr);
                            }
                        }
                    }
                }
            }

        }



        /// <summary>
        /// 批量同步信息到人脸
        /// </summary>
        /// <param name="Users"></param>
        public static void InitPullUsers(object Users)
        {
            // Users must be a PullUserMessge with a Users list and an Equipment, the Face8
            // terminal that receives everyone. Any other value skips the whole method without
            // firing any event.
            PullUserMessge models = Users as PullUserMessge;

            if (models != null)
            {
                // The total is announced before the loop. PullFace8UserStep fires only when a push
                // succeeds with Code 1.
                PullFace8UserCount(models.Users.Count);
                foreach (var item in models.Users)
                {
                    try
                    {
                        // Each user's unit is read for the floor command, so one batch may mix
                        // units.
                        UnitMessage unit = UnitMessageLogical.GetUnit(item.DtId);
                        // The command is built before the photo check, so a bad Lcqx throws into
                        // the catch even for a user without a photo.
                        string tLcqx = CommandLcqx.GetCommand(unit.Control, unit.DtType, item.Lcqx, item.Call_Method);
                        string newfaceimg = "";
                        if (!string.IsNullOrEmpty(item.FaceUrl))
                        {

                            //从平台下载人脸照片 base64 并且转图片下发设备
                            Image Faceimg = ImageDownload.ImgSave(item.FaceUrl, item.UserId.ToString(), item.DtId, models.Equipment.Id);
                            if (Faceimg != null)
                            {
                                string resfaceimg = ImageDownload.ImgToBase64String(Faceimg);
                                newfaceimg = resfaceimg;
                            }
                            else
                            {
                                newfaceimg = "";
                            }
                        }
                        else
                        {
                            newfaceimg = "";
                        }
                        

                        // A user whose photo is missing or failed to download is skipped silently.
                        // No step event fires for that user, so the step count can end below the
                        // total.
                        if (!string.IsNullOrEmpty(newfaceimg))
                        {
                            // Nmodels is the same object as item, so the list entry itself now
                            // holds base64 and the command.
                            UserMessage Nmodels = item;
                            Nmodels.FaceUrl = newfaceimg;
                            Nmodels.Lcqx = tLcqx;
                            FaceAPI<Face.CFaceRequest> result = UserMessageLogical.PullUser_Face8(models.Equipment, Nmodels);
                            if (result != null && result.Code == 1)
                            {
                                
                                PullFace8UserStep();
                            }
                            else
                            {
                                OptionRecord("Face8用户下发----->下发失败，错误信息:"+result.Message);
                            }

                        }

                        
                    }
                    catch (Exception e)
                    {
                        OptionRecord("Face8用户下发----->下发失败，错误信息:" + e.Message);
                    }
                    // Waits one second after every user, whether or not the push succeeded or
                    // threw.
                    System.Threading.Thread.Sleep(1000);
                }
                // Finish fires after the last user, regardless of how many succeeded.
                PullFace8UserFinish();
            }
        }

        /// <summary>
        /// 用于编辑/添加Face8设备信息
        /// </summary>
        /// <param name="Equipment">人脸8设备信息</param>
        /// <param name="User">自研用户表单数据</param>
        /// <returns></returns>
        public static FaceAPI<Face.CFaceRequest> PullUser_Face8(EquipmentMessage Equipment, UserMessage User)
        {
            // One lock covers the existence check and the add or edit that follows. This stops two
            // threads from both seeing "absent" and both adding the same person. The 500 ms pause
            // happens while the lock is still held, which spaces out successive terminal requests.
            lock(_PFace) {
                //检测人员是否存在
                FaceAPI<Face.CFaceRequest> result1 = Face8_GetUserMessage(Equipment, !string.IsNullOrEmpty(User.VisiterGuid) ? User.VisiterGuid : User.UserId.ToString());
                // The whole getPerson reply is logged, including its Data.
                OptionRecord("检测设备是否已存在用户信息-" + JsonNewtonsoft.ToJSON(result1));
                // Code 1 from getPerson means the person is already on the terminal, so it is
                // edited. Any other reply, including null, leads to an add.
                if (result1 != null && result1.Code == 1)
                {
                    FaceAPI<Face.CFaceRequest> ResultEdit_Face8 = Face8_EditUserMessage(Equipment, User);
                    System.Threading.Thread.Sleep(500);
                    return ResultEdit_Face8;

                }
                else
                {
                    FaceAPI<Face.CFaceRequest> ResultAdd_Face8 = Face8_AddUserMessage(Equipment, User);
                    System.Threading.Thread.Sleep(500);
                    return ResultAdd_Face8;
                }
            }
        }

        /// <summary>
        /// 查询并执行删除方法 成功则删除，失败则更新，反之读队列
        /// </summary>
        public static bool CheckDeleteUser()
        {
            // Users marked State=1 by UpdateUserState are retried here until every terminal of
            // their unit confirms removal.
            List<UserMessage> deleteUsers = UserMessageLogical.GetDeleteUsers();
            if (deleteUsers != null && deleteUsers.Count > 0)
            {
                // The community password comes from the first pending user and is used for all of
                // them.
                CommunityMessage xiaoqu = CommunityLogical.GetCommunity(deleteUsers.First().XqId);
                foreach (var item in deleteUsers)
                {
                    // The terminals of each pending user's own unit are visited, online or not.
                    List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(item.DtId.ToString(), 0);
                    bool IsDelete = true;//是否删除服务器数据
                    foreach (var item1 in equipments)
                    {
                        if (item1.EquipmentType == 2)
                        {
                            if (item1.OnlineStatus == "1")
                            {
                                try
                                {
                                    // Presence on a Face8 terminal is checked by UserId only,
                                    // before deleting.
                                    FaceAPI<Face.CFaceRequest> result = Face8_GetUserMessage(item1, item.UserId.ToString());
                                    // A non-null Data on getPerson means the person is still on
                                    // the terminal. Otherwise there is nothing to delete and the
                                    // terminal counts as cleared.
                                    if (result != null && result.Data != null)
                                    {
                                        FaceAPI<Face.CFaceRequest> temp = Face8_DeleteUser(item1, item.UserId.ToString());
                                        OptionRecord("Face8用户删除----->" + JsonNewtonsoft.ToJSON(temp));
                                        if (temp == null || temp.Code != 1)
                                        {
                                            IsDelete = false;
                                        }
                                    }

                                }
                                catch
                                {
                                    IsDelete = false;
                                }
                            }
                            else
                            {
                                // An offline Face8 terminal keeps the user pending.
                                IsDelete = false;
                            }
                        }
                        else
                        {
                            try
                            {
                                // The Face3 delete sends a single UserId.
                                DataFace.Model.ResultInfo<DataFace.Model.DeletePicResult> NResult = DataFace.FaceHelper.DeletePerson(item1.IPAddress, xiaoqu.XqPwd, item.UserId.ToString());
                                if (NResult != null && !NResult.success)
                                {
                                    IsDelete = false;
                                }
                            }
                            catch
                            {
                                IsDelete = false;
                            }
                        }
                    }

                    if (IsDelete)
                    {
                        // DeleteUsers removes the row by UserId and DtId. A user left pending is
                        // retried on the next call.
                        UserMessageLogical.DeleteUsers(item.UserId.ToString(), item.DtId.ToString());
                    }
                }


            }

            // Always returns true, whatever was deleted.
            return true;

        }


        /// <summary>
        /// 获取待删除用户列表
        /// </summary>
        /// <returns></returns>
        public static List<Model.db.UserMessage> GetDeleteUsers()
        {
            // State=1 is the pending-delete mark written by UpdateUserState.
            string strSql = " select * from UserMessage where State=1 ";
            SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
            return sqlconfig.GetInfoList<Model.db.UserMessage>(strSql);

        }






        #region Face8
        /// <summary>
        /// 根据人脸ID检查用户信息
        /// </summary>
        /// <param name="Equipment"></param>
        /// <param name="PersonID"></param>
        /// <returns></returns>
        public static FaceAPI<Face.CFaceRequest> Face8_GetUserMessage(EquipmentMessage Equipment, string PersonID)
        {
            // Every Face8 request in this class is a personListRequest envelope. Data.Action
            // selects the operation: getPerson, addPerson, editPerson or deletePerson.
            FaceAPI<Face.CFaceRequest> dataFace = new FaceAPI<Face.CFaceRequest>();
            dataFace.Name = "personListRequest";
            // UUID is the part of Session before the first underscore, so a Session of "ABC_42"
            // gives "ABC". A Session with no underscore is used whole.
            dataFace.UUID = Equipment.Session.Split('_')[0];
            // Session is sent whole, next to the UUID derived from it.
            dataFace.Session = Equipment.Session;

            long TimeUnix = PublicLibHelper.GetCurrentTimeUnix();
            dataFace.TimeStamp = TimeUnix;
            // The device signature is the lowercase MD5 of "MacCode:UserName:PassWord:TimeUnix".
            // TimeUnix is the same value sent as TimeStamp, so both must come from this one read
            // of the clock.
            dataFace.Sign = (Equipment.MacCode + ":" + Equipment.UserName + ":" + Equipment.PassWord + ":" + TimeUnix).UserMd5().ToLower();

            dataFace.Data = new Face.CFaceRequest();
            dataFace.Data.Action = "getPerson";
            // PersonType 2 is sent on all four Face8 requests in this class.
            dataFace.Data.PersonType = 2;
            dataFace.Data.PersonId = PersonID;
            // GetPhoto is set to 0. Callers test only the Code and Data of the reply.
            dataFace.Data.GetPhoto = 0;
            // All four actions go through CFaceHelper.EditPerson at the terminal's IP. Only the
            // Data content differs.
            FaceAPI<Face.CFaceRequest> result = DataFace.CFaceHelper.EditPerson(Equipment.IPAddress, dataFace);
            // The log masks the password and leaves out the signature.
            OptionRecord("验证检测-----IP:"+Equipment.IPAddress+ " 序列号:" + dataFace.UUID+ " 账号:" + Equipment.UserName+ " 密码:***" + " 时间戳:" + TimeUnix);
            return result;
        }


        /// <summary>
        /// Face8新增用户信息
        /// </summary>
        /// <param name="Equipment"></param>
        /// <param name="User"></param>
        /// <returns></returns>
        public static FaceAPI<Face.CFaceRequest> Face8_AddUserMessage(EquipmentMessage Equipment, UserMessage User)
        {
            // Builds the same envelope as Face8_GetUserMessage, with a fresh timestamp and
            // signature for this request.
            FaceAPI<Face.CFaceRequest> dataFace = new FaceAPI<Face.CFaceRequest>();
            dataFace.Name = "personListRequest";
            dataFace.UUID = Equipment.Session.Split('_')[0];
            dataFace.Session = Equipment.Session;

            long TimeUnix = PublicLibHelper.GetCurrentTimeUnix();
            dataFace.TimeStamp = TimeUnix;
            dataFace.Sign = (Equipment.MacCode + ":" + Equipment.UserName + ":" + Equipment.PassWord + ":" + TimeUnix).UserMd5().ToLower();

            dataFace.Data = new Face.CFaceRequest();
            dataFace.Data.Action = "addPerson";
            dataFace.Data.PersonType = 2;
            dataFace.Data.PersonInfo = new Face.PersonInfo();
            // The person id is the VisiterGuid for visitors, else the UserId, the same id the
            // existence check uses.
            dataFace.Data.PersonInfo.PersonId = string.IsNullOrEmpty(User.VisiterGuid) ? User.UserId.ToString() : User.VisiterGuid;
            dataFace.Data.PersonInfo.PersonName = User.True_Name;
            // LimitTime 1 makes the terminal enforce the validity window. It runs from the moment
            // of sending (StartTime) until ActiveDate (EndTime).
            dataFace.Data.PersonInfo.LimitTime = 1;
            dataFace.Data.PersonInfo.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // EndTime is ActiveDate as stored, normally "yyyy-MM-dd HH:mm:ss" from GetUserMsg or
            // PullVisiter.
            dataFace.Data.PersonInfo.EndTime = User.ActiveDate;
            // PersonPhoto receives User.FaceUrl as it is, so callers replace the URL with base64
            // before calling.
            dataFace.Data.PersonInfo.PersonPhoto = User.FaceUrl;
            dataFace.Data.PersonInfo.PersonExtension = new Face.PersonExtension();
            // PersonParam4 and PersonParam5 are sent as fixed values for every person. Add and
            // edit must keep them identical.
            dataFace.Data.PersonInfo.PersonExtension.PersonParam4 = 127;
            dataFace.Data.PersonInfo.PersonExtension.PersonParam5 = 5;
            // PersonData1 holds the daily pass window as "HH:mm-HH:mm". Start "08:00:00" and end
            // "22:30:00" give "08:00-22:30". Both values must parse as DateTime or this throws.
            dataFace.Data.PersonInfo.PersonExtension.PersonData1 = Convert.ToDateTime(User.ActiveTime_Star).ToString("HH:mm") + "-" + Convert.ToDateTime(User.ActiveTime_End).ToString("HH:mm");
            // PersonData5 carries the floor command already produced by CommandLcqx.GetCommand,
            // not the raw Lcqx from the database. Callers replace User.Lcqx before calling.
            dataFace.Data.PersonInfo.PersonExtension.PersonData5 = User.Lcqx;


            OptionRecord("Face8下发用户信息------"+User.True_Name+" "+User.Lcqx+" "+dataFace.Data.PersonInfo.EndTime+" "+User.ActiveTime_Star+"-"+User.ActiveTime_End);
            FaceAPI<Face.CFaceRequest> result = DataFace.CFaceHelper.EditPerson(Equipment.IPAddress, dataFace);
            OptionRecord("验证检测-----IP:" + Equipment.IPAddress + " 序列号:" + dataFace.UUID + " 账号:" + Equipment.UserName + " 密码:***" + " 时间戳:" + TimeUnix);

            return result;
        }

        /// <summary>
        /// Face8更新用户信息
        /// </summary>
        /// <param name="Equipment"></param>
        /// <param name="User"></param>
        /// <returns></returns>
        public static FaceAPI<Face.CFaceRequest> Face8_EditUserMessage(EquipmentMessage Equipment, UserMessage User)
        {
            // Same request body as Face8_AddUserMessage, with Action editPerson. StartTime is
            // reset to now on every edit.
            FaceAPI<Face.CFaceRequest> dataFace = new FaceAPI<Face.CFaceRequest>();
            dataFace.Name = "personListRequest";
            dataFace.UUID = Equipment.Session.Split('_')[0];
            dataFace.Session = Equipment.Session;

            long TimeUnix = PublicLibHelper.GetCurrentTimeUnix();
            dataFace.TimeStamp = TimeUnix;
            dataFace.Sign = (Equipment.MacCode + ":" + Equipment.UserName + ":" + Equipment.PassWord + ":" + TimeUnix).UserMd5().ToLower();

            dataFace.Data = new Face.CFaceRequest();
            dataFace.Data.Action = "editPerson";
            dataFace.Data.PersonType = 2;
            dataFace.Data.PersonInfo = new Face.PersonInfo();
            dataFace.Data.PersonInfo.PersonId = string.IsNullOrEmpty(User.VisiterGuid) ? User.UserId.ToString() : User.VisiterGuid;
            dataFace.Data.PersonInfo.PersonName = User.True_Name;
            dataFace.Data.PersonInfo.LimitTime = 1;
            dataFace.Data.PersonInfo.StartTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            dataFace.Data.PersonInfo.EndTime = User.ActiveDate;
            dataFace.Data.PersonInfo.PersonPhoto = User.FaceUrl;
            dataFace.Data.PersonInfo.PersonExtension = new Face.PersonExtension();
            dataFace.Data.PersonInfo.PersonExtension.PersonParam4 = 127;
            dataFace.Data.PersonInfo.PersonExtension.PersonParam5 = 5;
            dataFace.Data.PersonInfo.PersonExtension.PersonData1 = Convert.ToDateTime(User.ActiveTime_Star).ToString("HH:mm") + "-" + Convert.ToDateTime(User.ActiveTime_End).ToString("HH:mm");
            dataFace.Data.PersonInfo.PersonExtension.PersonData5 = User.Lcqx;

            OptionRecord("Face8下发用户信息------" + User.True_Name + " " + User.Lcqx + " " + dataFace.Data.PersonInfo.EndTime + User.ActiveTime_Star + " - " + User.ActiveTime_End);
            FaceAPI<Face.CFaceRequest> result = DataFace.CFaceHelper.EditPerson(Equipment.IPAddress, dataFace);
            OptionRecord("验证检测-----IP:" + Equipment.IPAddress + " 序列号:" + dataFace.UUID + " 账号:" + Equipment.UserName + " 密码:***" + " 时间戳:" + TimeUnix);
            return result;
        }

        /// <summary>
        /// Face8删除用户信息
        /// </summary>
        /// <param name="Equipment"></param>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public static FaceAPI<Face.CFaceRequest> Face8_DeleteUser(EquipmentMessage Equipment, string UserId)
        {
            // Only the person id is sent: no name, photo or times.
            FaceAPI<Face.CFaceRequest> dataFace = new FaceAPI<Face.CFaceRequest>();
            dataFace.Name = "personListRequest";
            dataFace.UUID = Equipment.Session.Split('_')[0];
            dataFace.Session = Equipment.Session;

            long TimeUnix = PublicLibHelper.GetCurrentTimeUnix();
            dataFace.TimeStamp = TimeUnix;
            dataFace.Sign = (Equipment.MacCode + ":" + Equipment.UserName + ":" + Equipment.PassWord + ":" + TimeUnix).UserMd5().ToLower();

            dataFace.Data = new Face.CFaceRequest();
            dataFace.Data.Action = "deletePerson";
            dataFace.Data.PersonType = 2;
            dataFace.Data.PersonId = UserId;

            // The raw reply is returned. Callers treat Code 1 as a successful delete.
            return DataFace.CFaceHelper.EditPerson(Equipment.IPAddress, dataFace);
        }


        /// <summary>
        /// 删除过期记录
        /// </summary>
        public static void DeletePassTimeUser()
        {
            try
            {
                // This is a plain text comparison. It works because ActiveDate is stored as
                // "yyyy-MM-dd HH:mm:ss", which sorts by time. A row dated today with a time part
                // sorts after today's "yyyy-MM-dd", so it is not treated as expired. Visitors are
                // included here.
                string strSql = " select * from UserMessage where ActiveDate<'" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
                SqlDBHelper.SqlConfig sqlconfig = new SqlDBHelper.SqlConfig();
                List<Model.db.UserMessage> expiredUsers = sqlconfig.GetInfoList<Model.db.UserMessage>(strSql);
                if(expiredUsers != null && expiredUsers.Count > 0)
                {
                    // The community password and terminal list are taken from the first expired
                    // row. They are used for every expired row, whatever its own unit.
                    CommunityMessage xiaoqu = CommunityLogical.GetCommunity(expiredUsers.First().XqId);
                    // Only online terminals of that first unit are contacted.
                    List<EquipmentMessage> equipments = EquipmentMessageLogical.GetEquipments(expiredUsers.First().DtId.ToString(), 1);//设备,人脸记录同步时间
                    // Without online terminals, neither the device delete nor the platform report
                    // happens, but the local cleanup below still runs.
                    if(equipments!=null&&equipments.Count > 0)
                    {
                        foreach (var item in equipments)
                        {
                            if (item.EquipmentType == 2)
                            {
                                // Face8 deletes are sent for every expired user, including users
                                // from other units, and the replies are only logged.
                                foreach (var tuser in expiredUsers)
                                {
                                    FaceAPI<Face.CFaceRequest> temp = Face8_DeleteUser(item, string.IsNullOrEmpty(tuser.VisiterGuid) ? tuser.UserId.ToString() : tuser.VisiterGuid);
                                    OptionRecord("Face8用户删除----->" + JsonNewtonsoft.ToJSON(temp));
                                }
                            }
                            else
                            {
                                // Face3 terminals accept a comma-joined list of UserIds in one
                                // delete call. Face8 terminals are called once per person.
                                DataFace.Model.ResultInfo<DataFace.Model.DeletePicResult> NResult = DataFace.FaceHelper.DeletePerson(item.IPAddress, xiaoqu.XqPwd, string.Join(",", expiredUsers.Select(m => m.UserId).ToArray()));
                                OptionRecord("Face3用户删除----->" + JsonNewtonsoft.ToJSON(NResult));
                            }

                        }
                        // One platform report with state "5" lists the UserId of every expired
                        // row.
                        UserMessageLogical.SyncUsersState(expiredUsers.First().XqId.ToString(), equipments.FirstOrDefault().DtMacID.ToString(), expiredUsers.FirstOrDefault().DtId.ToString(), "5", string.Join(",", expiredUsers.Select(m => m.UserId).ToArray()));

                    }
                    // Only visitor rows are deleted from UserMessage here. For residents, only
                    // their sync records are removed.
                    foreach (var item1 in expiredUsers)
                    {
                        ///删除本地数据
                        if (!string.IsNullOrEmpty(item1.VisiterGuid))
                        {
                            UserMessageLogical.DeleteUserMsg(item1.VisiterGuid);
                        }
                        // A positive UserId is the sync key. Otherwise the VisiterGuid is.
                        List<EquipmentSyncMessage> syncs = EquipmentSyncMessageLogical.GetSyncList("", item1.UserId>0?item1.UserId.ToString():item1.VisiterGuid, FaceEnum.UserSyncStatusEnum.未知);
                        if (syncs != null && syncs.Count > 0)
                        {
                            EquipmentSyncMessageLogical.DeleteSyncMessage(item1.UserId > 0 ? item1.UserId.ToString() : item1.VisiterGuid);

                        }
                    }


                }
            }
            catch (Exception e)
            {
                OptionRecord("ERROR-->删除过期用户出现异常:"+e.Message);
            }

        }
        #endregion

        #region Face3 实时同步信息
        /// <summary>
        /// 查询设备中的用户信息
        /// </summary>
        /// <param name="equipment"></param>
        /// <param name="User"></param>
        private static DataFace.Model.ResultInfo<List<DataFace.Model.Person>> Face3_GetUserInfo(EquipmentMessage equipment, UserMessage User)
        {
            // Each helper reads the community itself to get XqPwd.
            CommunityMessage xiaoqu = CommunityLogical.GetCommunity(User.XqId);//小区
            // The person id is the VisiterGuid when present, else the UserId.
            DataFace.Model.ResultInfo<List<DataFace.Model.Person>> UserResult = DataFace.FaceHelper.FindPerson(equipment.IPAddress, xiaoqu.XqPwd, 
                string.IsNullOrEmpty(User.VisiterGuid) ? User.UserId.ToString() : User.VisiterGuid);
            // Null is returned for both a failed call and an unsuccessful reply.
            if (UserResult != null && UserResult.success)
            {

                return UserResult;
            }
            return null;
        }

        /// <summary>
        /// 检查用户是否存在人脸信息
        /// </summary>
        /// <param name="User"></param>
        /// <returns></returns>
        private static bool Face3_GetUserFace(EquipmentMessage equipment, UserMessage User,out DataFace.Model.ResultInfo<List<DataFace.Model.FaceInfo>> CheckResult )
        {
            CommunityMessage xiaoqu = CommunityLogical.GetCommunity(User.XqId);//小区
            
            // The face lookup always uses UserId, never VisiterGuid.
            CheckResult = DataFace.FaceHelper.FindFace(equipment.IPAddress, xiaoqu.XqPwd, User.UserId.ToString());
            if (CheckResult!=null && CheckResult.success)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 初始化添加用户信息
        /// </summary>
        /// <param name="equipment"></param>
        /// <param name="User"></param>
        /// <param name="Result"></param>
        /// <returns></returns>
        private static bool Face3_AddUser(EquipmentMessage equipment,UserMessage User,out DataFace.Model.ResultInfo<DataFace.Model.Person> Result)
        {
            CommunityMessage xiaoqu = CommunityLogical.GetCommunity(User.XqId);//小区
           Result = InitEquipmentLogical.AddUser(equipment.IPAddress, xiaoqu.XqPwd
                , User.UserId.ToString()
                , User.Lcqx.ToUpper(), User.True_Name);
            // Always returns false. Success is read from Result.
            return false;
        }
        #endregion
        #endregion
        private static object _LockPFace = new object();

        private static object SetTimeLock = new object();
        /// <summary>
        /// _PFace is the lock PullUser_Face8 takes around every Face8 existence check and the add
        /// or edit that follows.
        /// </summary>
        private static object _PFace = new object();
    }
}
