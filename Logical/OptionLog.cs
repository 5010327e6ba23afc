/*
 * Appends one entry to the OptionMessage table, recording the given type, the content and the
 * local time of the call.
 */
using Model.db;
using SqlDBHelper;
using System;

namespace Logical
{
    public static class OptionLog
    {
        /// <summary>
        /// 数据库里添加记录信息
        /// </summary>
        public static void OptionMsg(string OptionType, string OptionContent)
        {
            // Debug.Assert runs only in Debug builds, so release builds pass empty type or content
            // on to the insert.
            System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(OptionType), "日志类型不可为空");
            System.Diagnostics.Debug.Assert(!string.IsNullOrEmpty(OptionContent), "日志内容不可为空");
            string sql = " insert into OptionMessage(OptionMsg,OptionType,OptionTime)"
                           + "VALUES(@OptionContent"
                                  + ",@OptionType"
                                  + ",@OptionTime)";
            SqlConfig sqlBase = new SqlConfig();
            // OptionTime is stored as a yyyy-MM-dd HH:mm:ss string taken from DateTime.Now.
            sqlBase.UpdateSql(sql, new { OptionContent, OptionType, OptionTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
        }
    }
}
