/*
 * Writes, reads, updates and deletes rows of the EquipmentSyncMessage table, where each row ties a
 * user to a device with a sync status, a sync time and a face ID. Every method builds its own
 * SqlConfig and passes a parameterized statement together with an anonymous object whose property
 * names match the @ placeholders. Statuses are stored as the int value of UserSyncStatusEnum.
 */
using FaceEnum;
using Model.db;
using SqlDBHelper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Logical
{
    public static class EquipmentSyncMessageLogical
    {
        /// <summary>
        /// Every call inserts a new row, so syncing the same user to the same device again adds a
        /// row rather than replacing one. SyncTime is stored as local-time text in yyyy-MM-dd
        /// HH:mm:ss form.
        /// </summary>
        public static void UserSyncRecord(string EquipmentID, string UserID, UserSyncStatusEnum userSyncStatus)
        {
            string strSql = " insert into EquipmentSyncMessage(EquipmentId,UserId,SyncStatus,SyncTime) Values(@EquipmentID,@UserID,@SyncStatus,@SyncTime) ";
            SqlConfig sqlCfg = new SqlConfig();
            sqlCfg.UpdateSql(strSql, new { EquipmentID = EquipmentID, UserID = UserID, SyncStatus = (int)userSyncStatus, SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }

        public static List<EquipmentSyncMessage> GetSyncList(string EquipmentID = "", string UserID = "", UserSyncStatusEnum userSyncStatus = UserSyncStatusEnum.未知)
        {
            // Starting with "where 1=1" lets each filter below be appended with " and", whichever
            // filters are present.
            string str_where = " where 1=1 ";
            if (!string.IsNullOrEmpty(EquipmentID))
            {
                str_where += " and EquipmentId=@EquipmentID";
            }
            if (!string.IsNullOrEmpty(UserID))
            {
                str_where += " and UserId=@UserID";
            }
            if (userSyncStatus != UserSyncStatusEnum.未知)
            {
                str_where += " and SyncStatus=@SyncStatus";
            }
            // If no filter was given (both IDs empty and the status left at
            // UserSyncStatusEnum.未知), null is returned instead of the whole table, so callers must
            // check for null.
            if (str_where.Trim() == "where 1=1")
            {
                return null;
            }
            else
            {
                string strSql = " select Id,EquipmentId,UserId,SyncStatus,SyncTime,FaceID from EquipmentSyncMessage " + str_where;
                SqlConfig sqlCfg = new SqlConfig();
                return sqlCfg.GetInfoList<EquipmentSyncMessage>(strSql, new { EquipmentID = EquipmentID, UserID = UserID, SyncStatus = (int)userSyncStatus });
            }

        }

        public static void UpdateUserFaceID(string userid, string faceid, string EquipmentID)
        {
            // Only rows whose status is UserSyncStatusEnum.人脸写入成功 receive the face ID. The status
            // is concatenated into the SQL as its int value, while the IDs stay parameters.
            string strSql = " Update EquipmentSyncMessage  set FaceID=@FaceID where UserId=@UserID and EquipmentId=@EquipmentID and SyncStatus=" + (int)UserSyncStatusEnum.人脸写入成功;
            SqlConfig sqlCfg = new SqlConfig();
            sqlCfg.UpdateSql(strSql, new { FaceID = faceid, UserID = userid, EquipmentID = EquipmentID });
        }

        public static void DeleteSyncMessage(string UserId)
        {
            // Removes the user's rows for every device at once.
            string strSql = " Delete from EquipmentSyncMessage where UserId=@UserId";
            SqlConfig sqlCfg = new SqlConfig();
            sqlCfg.UpdateSql(strSql, new { UserId = UserId });
        }

        public static void DeleteSyncMessageByEqu(string EquipmentID)
        {
            string strSql = " Delete from EquipmentSyncMessage where EquipmentId=@EquipmentID";
            SqlConfig sqlCfg = new SqlConfig();
            sqlCfg.UpdateSql(strSql, new { EquipmentID = EquipmentID });
        }
    }
}
