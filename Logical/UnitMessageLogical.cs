/*
 * Maintains the UnitMessage rows of elevators, or units, for each community, keyed by DtId. Each
 * insert, update, lookup and check builds one SQL statement and runs it through a new SqlConfig.
 * Removal either clears rows by community or, through DeleteElevator(UnitMessage), goes on to the
 * unit's face devices and users. Those devices are reset over the network with the community
 * password before their rows and the unit's users are deleted.
 */
using System.Collections.Generic;
using SqlDBHelper;
using Model.db;
using System.Data;
using System.Linq;

namespace Logical
{
    public static class UnitMessageLogical
    {
        /// <summary>
        /// 批量清除电梯
        /// </summary>
        public static void ClearElevator(string xiaoqu_id = "")
        {
            // With a xiaoqu_id, rows of every other community are deleted and that community's
            // rows are kept; with an empty one, the whole table is cleared.
            string str = " delete from UnitMessage " + (!string.IsNullOrEmpty(xiaoqu_id) ? (" where XqId!=@xiaoqu_id") : "");
            SqlConfig sqlBase = new SqlConfig();
            sqlBase.UpdateSql(str, new { xiaoqu_id });
        }
        /// <summary>
        /// 添加电梯
        /// </summary>
        public static bool InsertElevator(UnitMessage Unit)
        {
            // DtId and XqId are written into the SQL text as numbers, and the other columns are
            // bound from Unit's properties.
            var sql = "Insert into UnitMessage(DtId,BuildingNum,UnitNum,Control,XqId,DtType) "
                     + "Values(" + Unit.DtId + ""
                     + ",@BuildingNum"
                     + ",@UnitNum"
                     + ",@Control"
                     + "," + Unit.XqId + ""
                     + ",@DtType)";
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.UpdateSql(sql, Unit);
        }
        /// <summary>
        /// 修改电梯
        /// </summary>
        public static bool UpdateElevator(UnitMessage Unit)
        {
            // Only BuildingNum, UnitNum and DtType change; Control and XqId keep their stored
            // values.
            var sql = " Update UnitMessage set BuildingNum=@BuildingNum,UnitNum=@UnitNum,DtType=@DtType where DtId=" + Unit.DtId;
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.UpdateSql(sql, Unit);
        }
        /// <summary>
        /// 根据ID删除电梯
        /// </summary>
        /// <param name="dtid"></param>
        /// <returns></returns>
        public static bool DeleteElevator(int dtid)
        {
            var sql = " delete from UnitMessage where dtid=" + dtid;
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.UpdateSql(sql);
        }
        /// <summary>
        /// 获取楼栋或单元
        /// </summary>
        /// <param name="xiaoqu_id">小区ID</param>
        public static List<UnitMessage> GetUnit(string xiaoqu_id, string Unit = "")
        {
            // Without Unit this lists each building number of the community once. With Unit it
            // lists the DtId and UnitNum of that building's units. The returned objects carry only
            // the selected columns, and every other field keeps its default.
            var sql = " select DISTINCT BuildingNum from UnitMessage where XqId=@xiaoqu_id GROUP BY BuildingNum ";
            if (!string.IsNullOrEmpty(Unit))
            {
                sql = " select DtId,UnitNum from UnitMessage where XqId=@xiaoqu_id and BuildingNum=@Unit";
            }
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.GetInfoList<UnitMessage>(sql, new { xiaoqu_id, Unit });
        }
        /// <summary>
        /// 根据单元ID获取戴梯信息
        /// </summary>
        public static UnitMessage GetUnit(int Dtid)
        {
            var sql = " select * from UnitMessage where DtId=" + Dtid;
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.GetInfo<UnitMessage>(sql);
        }
        /// <summary>
        /// 校验电梯信息
        /// </summary>
        public static bool CheckUnit(int Dtid, string BuildingNum, string UnitNum, string DtType)
        {
            var sql = " select id from UnitMessage where Dtid=" + Dtid + " and BuildingNum=@BuildingNum and UnitNum=@UnitNum and DtType=@DtType";
            SqlConfig sqlBase = new SqlConfig();
            UnitMessage uni = sqlBase.GetInfo<UnitMessage>(sql, new { BuildingNum, UnitNum, DtType });
            // Returns true only when a row matches all four values, so any changed field makes
            // this false.
            if (uni != null && uni.Id > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 删除电梯
        /// </summary>
        public static void DeleteElevator(UnitMessage Unit)
        {
            //获取下面门禁机设备
            var equs = EquipmentMessageLogical.GetEquipments(Unit.DtId.ToString(), 1);
            //获取下面的用户  
            var users = UserMessageLogical.GetUsers(Unit.XqId, Unit.DtId);
            //获取小区
            var coms = CommunityLogical.GetCommunity(Unit.XqId);
            //删除单元
            DeleteElevator(Unit.DtId);
            //删除门禁机设备
            foreach (var item in equs)
            {
                // The equipment, users and community are all read before anything is deleted. Each
                // device is then reset through FaceHelper.reSet with the community password before
                // its row is removed.
                DataFace.FaceHelper.reSet(item.IPAddress, coms.XqPwd);
            }
            // Equipment Ids and user Ids are each joined into one comma-separated list for a
            // single bulk delete, and the users are removed for this DtId.
            EquipmentMessageLogical.DeleteEquipments(string.Join(",", equs.Select(m => m.Id).ToArray()));
            //删除用户
            UserMessageLogical.DeleteUsers(string.Join(",", users.Select(m => m.UserId).ToArray()), Unit.DtId.ToString());
        }
    }
}
