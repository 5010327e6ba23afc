/*
 * Manages community records and clears related tables using SqlConfig queries. GetCommunity reads
 * one full row by id and decrypts its password, while GetCommunityList reads a reduced set of
 * columns for every row. AddCommunity first runs InitData, which empties ten tables through the
 * private delete helpers, and then inserts the new row, so afterwards CommunityMessage holds only
 * that community. Each method creates its own SqlConfig, and no state is shared between calls.
 */
using DataFace.Bean;
using System;
using System.Collections.Generic;
using System.Linq;
using SqlDBHelper;
using LibTools;
using System.Data.SqlClient;
using Model;
using Model.db;


namespace Logical
{
    public static class CommunityLogical
    {
        /// <summary>
        /// 得到小区信息
        /// </summary>
        /// <param name="Xiaoqu_id"></param>
        /// <returns></returns>
        public static Model.db.CommunityMessage GetCommunity(int Xiaoqu_id)
        {
            // The id is an int, so the concatenated text is only its digits; for example, 12 gives
            // "...where XqId=12". "select *" includes XqPwd, which the decryption below needs.
            string sql = " select * from CommunityMessage where XqId=" + Xiaoqu_id;
           
            SqlConfig sf = new SqlConfig();
            // The null check below handles the case where GetInfo returns no object, and the null
            // is passed back to the caller.
            Model.db.CommunityMessage cm = sf.GetInfo<Model.db.CommunityMessage>(sql);

            if (cm != null)
            {
                // Spaces are stripped after decryption, so a decrypted "ab c " becomes "abc". This
                // step runs only when a row was found.
                cm.XqPwd = AESCrypt.Decrypt(cm.XqPwd).Replace(" ", "");
            }

            return cm;
        }

        /// <summary>
        /// 得到小区信息列表
        /// </summary>
        /// <returns></returns>
        public static List<Model.db.CommunityMessage> GetCommunityList()
        {
    
            // XqPwd is not selected, so items in the list keep their default password value and no
            // decryption step is needed.
            string sql = " select XqId,XqName,isNew,isUFace,Isenables,Isqrcode,LogoUrl from CommunityMessage ";

            SqlConfig sf = new SqlConfig();
            return sf.GetInfoList<Model.db.CommunityMessage>(sql);

        }

        /// <summary>
        /// 添加小区
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static bool AddCommunity(Model.loginInfo info)
        {
            // InitData clears CommunityMessage and nine other tables before the insert. It returns
            // nothing, so the insert runs whatever the individual deletes reported.
            InitData();
            // The anonymous object's property names must match these @ parameter names. LogoUrl is
            // always written as an empty string.
            string sql = "  Insert into CommunityMessage(XqId,XqName,XqPwd,isNew,isUFace,Isenables,Isqrcode,LogoUrl) VALUES(@xqId,@xqName,@cardPwd,@isNew,@isUFace,@Isenables,@Isqrcode,'')";
            SqlConfig sf = new SqlConfig();
            // UpdateSql's result for the insert becomes this method's return value.
            return sf.UpdateSql(sql, new
            {
                xqId = info.xqId,
                xqName = info.xqName,
                cardPwd = info.cardPwd,
                isNew = info.isNew,
                isUFace = info.isUFace,
                Isenables = info.Isenables,
                Isqrcode = info.Isqrcode
            });
        }
        /// <summary>
        /// 数据初始化
        /// </summary>
        /// <returns></returns>
        private static void InitData()
        {
   
            // There are ten deletes, each a separate UpdateSql call, so if one fails partway
            // through, the tables emptied before it stay emptied.
            DeleteUserMessage();
            DeleteCommunityMessage();
            Deleteaccessrecords();
            Deletedevice();
            DeleteEquipmentMessage();
            DeleteEquipmentSyncMessage();
            DeleteOptionMessage();
            Deleteqrcoderecords();
            DeleteRecordMessage();
            DeleteUnitMessage();

        }

        /// <summary>
        /// 删除小区
        /// </summary>
        /// <returns></returns>
        private static bool DeleteCommunityMessage()
        {
            // There is no WHERE clause, so every row is removed. The sibling helpers follow the
            // same pattern for their own tables.
            string sql = "  Delete from  CommunityMessage ";
       
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除访问记录信息
        /// </summary>
        /// <returns></returns>
        private static bool Deleteaccessrecords()
        {
            // This helper's boolean result is ignored by InitData, like those of the other delete
            // helpers.
            string sql = "  Delete from  accessrecords ";
        
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除设备
        /// </summary>
        /// <returns></returns>
        private static bool Deletedevice()
        {
            // The device table is cleared separately from EquipmentMessage below.
            string sql = "  Delete from  device ";
  
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        ///  删除设备信息
        /// </summary>
        /// <returns></returns>
        private static bool DeleteEquipmentMessage()
        {
            string sql = "  Delete from  EquipmentMessage ";
       
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除设备同步信息
        /// </summary>
        /// <returns></returns>
        private static bool DeleteEquipmentSyncMessage()
        {
            // This removes all rows of EquipmentSyncMessage independently of the EquipmentMessage
            // delete.
            string sql = "  Delete from  EquipmentSyncMessage ";
        
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除参数信息
        /// </summary>
        /// <returns></returns>
        private static bool DeleteOptionMessage()
        {
            string sql = "  Delete from  OptionMessage ";
         
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除二维码记录
        /// </summary>
        /// <returns></returns>
        private static bool Deleteqrcoderecords()
        {
            string sql = "  Delete from  qrcoderecords ";
         
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除通话记录
        /// </summary>
        /// <returns></returns>
        private static bool DeleteRecordMessage()
        {
            string sql = "  Delete from  RecordMessage ";
       
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }

        /// <summary>
        /// 删除单元
        /// </summary>
        /// <returns></returns>
        private static bool DeleteUnitMessage()
        {
            string sql = "  Delete from  UnitMessage ";
          
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }


        /// <summary>
        /// 删除人员
        /// </summary>
        /// <returns></returns>
        private static bool DeleteUserMessage()
        {
            // InitData calls this helper first, before any other table is cleared.
            string sql = "  Delete from  UserMessage ";
    
            SqlConfig sf = new SqlConfig();
            return sf.UpdateSql(sql);
        }


    }
}
