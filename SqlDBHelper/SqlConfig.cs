/*
 * Wraps one ADO.NET connection, chosen by a SqlType value, and runs SQL through Dapper's extension
 * methods on it. Each constructor builds the connection once and keeps it in a field. Every public
 * method opens that connection if it is closed, runs a query or command, and closes it again. Most
 * of them turn failures into a fallback value: null, default, false or 0. Callers pass SQL text
 * plus an optional parameter object, which Dapper maps to named parameters.
 */
using Dapper;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using System.Data.SqlClient;

namespace SqlDBHelper
{
    public class SqlConfig
    {
        /// <summary>
        /// SQL类型
        /// </summary>
        private SqlType _sqlType = SqlType.SQLite;
        /// <summary>
        /// SQL字符串
        /// </summary>
        private string _strDSN = "Data Source=" + AppDomain.CurrentDomain.BaseDirectory + "Information.db;Initial Catalog=sqlite;Integrated Security=True;Max Pool Size=10";
        /// <summary>
        /// Created once in a constructor and reused, being opened and closed around each call
        /// rather than held open.
        /// </summary>
        private DbConnection conn;
        /// <summary>
        /// 构造函数(默认Sqlite数据)
        /// </summary>
        public SqlConfig()
        {
            conn = GetConnection();
        }
        /// <summary>
        /// 构造函数(指定SQL字符串和SQl类型)
        /// </summary>
        /// <param name="strDSN"></param>
        /// <param name="sqlType"></param>
        public SqlConfig(string strDSN, SqlType sqlType)
        {
            _sqlType = sqlType;
            // Passing null or an empty string keeps the default connection string, while sqlType
            // still selects the provider.
            if (!string.IsNullOrEmpty(strDSN))
            {
                _strDSN = strDSN;
            }
            // Must come after both assignments, since GetConnection reads _sqlType and _strDSN.
            conn = GetConnection();
        }
        /// <summary>
        /// 获取连接Connect对象
        /// </summary>
        /// <returns></returns>
        private DbConnection GetConnection()
        {
            DbConnection conn = null;
            // Only SqlServer and SQLite produce a connection; the MySql, Oracle and PostgresQL
            // cases leave conn null.
            switch (_sqlType)
            {
                case SqlType.SqlServer:
                    conn = new SqlConnection(_strDSN);
                    break;
                case SqlType.MySql:
                    break;
                case SqlType.Oracle:
                    break;
                case SqlType.PostgresQL:
                    break;
                case SqlType.SQLite:
                    conn = new SQLiteConnection(_strDSN);
                    break;
                default:
                    return null;
            }
            return conn;
        }
        /// <summary>
        /// 打开连接
        /// </summary>
        private void OpenConnect()
        {
            // Only a Closed connection is opened, and one that is already Open is reused as it is.
            if (conn.State == ConnectionState.Closed)
            {
                try
                {
                    conn.Open();
                }
                catch (Exception)
                {
                }

            }
        }
        /// <summary>
        /// 关闭连接
        /// </summary>
        private void CloseConnect()
        {
            // Closing is skipped unless the connection is Open, so the catch blocks can call this
            // whatever point the failure happened at.
            if (conn.State == ConnectionState.Open)
            {
                conn.Close();
            }
        }
        /// <summary>
        /// 按照特定结构返回列表数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public List<T> GetInfoList<T>(string sql, object parameter = null, System.Data.IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?))
        {
            try
            {
                OpenConnect();
                // With the default buffered=true, Dapper reads every row before returning, so the
                // connection can be closed before ToList copies the results.
                IEnumerable<T> list = conn.Query<T>(sql, parameter, transaction, buffered, commandTimeout, commandType);
                CloseConnect();
                return list.ToList();
            }
            catch (Exception)
            {
                CloseConnect();
                // A failure gives null rather than an empty list, so callers can tell an error
                // (null) from no rows (empty list).
                return null;
            }
        }

        /// <summary>
        /// 按照特定结构返回单条数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="param"></param>
        /// <returns></returns>
        public T GetInfo<T>(string sql, object parameter = null, System.Data.IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = default(int?), CommandType? commandType = default(CommandType?))
        {
            try
            {
                OpenConnect();
                // QueryFirst throws when no row comes back, so an empty result also ends in the
                // catch and returns default(T), e.g. null for a class or 0 for int.
                T info = conn.QueryFirst<T>(sql, parameter, transaction,commandTimeout, commandType);
                CloseConnect();
                return info;
            }
            catch (Exception)
            {
                CloseConnect();
                return default(T);
            }
        }

        /// <summary>
        /// 修改指定数据库信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool UpdateSql(string sql, object parameter = null, System.Data.IDbTransaction transaction = null, int? commandTimeout = null, CommandType? commandType = default(CommandType?))
        {
            try
            {
                OpenConnect();
                int result = conn.Execute(sql, parameter, transaction, commandTimeout, commandType);
                CloseConnect();
                // Execute returns the affected row count, so an UPDATE matching zero rows gives 0
                // and therefore false, the same answer as a failure.
                if (result > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                CloseConnect();
                return false;
            }
        }
        /// <summary>
        /// 获取配置结果的数量，如count(*),sum等方法，筛选指定的信息
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public int GetInfoCounts(string sql, object parameter = null, System.Data.IDbTransaction transaction = null, bool buffered = true, int? commandTimeout = null, CommandType? commandType = default(CommandType?))
        {
            try
            {
                OpenConnect();
                // Reads the first column of the first row as an int, e.g. "select count(*) from t"
                // returning 12 gives 12. First throws on no rows, and that, like a conversion
                // error, yields 0.
                int result = conn.Query<int>(sql, parameter, transaction, buffered, commandTimeout, commandType).First();
                CloseConnect();
                return result;
            }
            catch (Exception)
            {
                CloseConnect();
                return 0;
            }
        }

        /// <summary>
        /// 批量插入数据
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool InsertBatch<T>(string sql, List<T> device)
        {
            try
            {
                OpenConnect();
                // Passing a list makes Dapper run the statement once per element and sum the
                // affected counts, so three inserted items give 3 and true.
                int result = conn.Execute(sql, device);
                CloseConnect();
                if (result > 0)
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                // This is the only method that rethrows. A failure here reaches the caller, after
                // the connection is closed.
                CloseConnect();
                throw;
            }
        }
    }
}
