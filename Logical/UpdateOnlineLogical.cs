/*
 * Adds a nullable INTEGER UploadState column to RecordMessage; rows left NULL are resent by
 * ReUploadRecord.
 */
using SqlDBHelper;

namespace Logical
{
    //更新信息
    public class UpdateOnlineLogical
    {
        /// <summary>
        /// 添加通行记录提交状态字段
        /// </summary>
        public static bool AddColumn()
        {
            var sql = "alter table RecordMessage  add column UploadState INTEGER ";
            SqlConfig sqlBase = new SqlConfig();
            return sqlBase.UpdateSql(sql);
        }
    }
}
