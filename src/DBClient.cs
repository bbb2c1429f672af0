/*
 * Wraps SQL Server access in static helpers. Each helper opens a fresh connection, runs one
 * command and closes the connection again; the reader helpers instead leave the connection open
 * for the caller. The connection string and command timeout are read from AppSettings once, in the
 * static constructor, and every overload without a connection string uses that shared default. The
 * private GetSqlCommand overloads build and open the command, and the public NonQuery, GetScalar,
 * GetDBData and FillData overloads execute it and call CloseSql in a finally block, so the
 * connection is released even when execution throws. A parameter array selects stored-procedure
 * mode unless a CommandType is passed explicitly.
 */
#region Using directives

using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Configuration;

#endregion

namespace Tiger.Common
{
    /// <summary>
	/// c#封装sql语句的通用类，使用时请根据情况进行修改
	/// </summary>
    public class DBClient
    {
        //数据库连接串
        public static string strConnection;
        /// <summary>
        /// Timeout in seconds for every command built here: 300 is five minutes, and ADO.NET treats
        /// 0 as no limit. Because the field is public and static, changing it affects all later
        /// calls in the process.
        /// </summary>
        public static int timeOut = 300;

		/// 构造函数
        static DBClient()
		{
            // Runs once, before the class is first used. A missing SQLConnection key leaves
            // strConnection null, so the default-connection overloads fail when the connection is
            // opened. A missing ConnectTimeOut key keeps 300. A non-numeric ConnectTimeOut makes
            // Convert.ToInt32 throw, and that exception surfaces as a TypeInitializationException
            // on any use of the class.
            if (System.Configuration.ConfigurationManager.AppSettings["SQLConnection"] != null)
                strConnection = System.Configuration.ConfigurationManager.AppSettings["SQLConnection"];
            if (System.Configuration.ConfigurationManager.AppSettings["ConnectTimeOut"] != null)
                timeOut = Convert.ToInt32(System.Configuration.ConfigurationManager.AppSettings["ConnectTimeOut"]);
        }

		/// <summary>
		/// 创建sqlcommand
		/// </summary>
		/// <param name="cmdText">sql语句或者存储过程名字</param>
		/// <returns>返回sqlcommand</returns>
        private static SqlCommand GetSqlCommand(string cmdText)
        {
            // Plain-text variant on the default database: the SQL runs as CommandType.Text with no
            // parameters.
            return GetSqlCommand(cmdText, strConnection);
        }

        //关闭数据库对象
        private static void CloseSql(SqlCommand sc)
        {
            // Closes the connection before disposing the command. Disposing a SqlCommand by itself
            // leaves its connection open, so both steps are needed.
            sc.Connection.Close();
            sc.Dispose();
        }

		/// <summary>
		/// 创建sqlcommand(相对应CommandType参数为CommandType.Text)
		/// </summary>
		/// <param name="cmdText">sql语句</param>
		/// <param name="connectionString">连接串</param>
		/// <returns>返回sqlcommand</returns>
        private static SqlCommand GetSqlCommand(string cmdText, string connectionString)
        {
            // The connection is opened before the command is returned, so the caller owns an open
            // connection and must release it through CloseSql or hand it on, as the reader helpers
            // do.
            SqlConnection sc_conn = new SqlConnection(connectionString);
            SqlCommand sc_command = new SqlCommand(cmdText, sc_conn);
            sc_command.CommandType = CommandType.Text;
            sc_command.CommandTimeout = timeOut;
            // Open throws for an unreachable server or an invalid connection string, and then no
            // command is returned.
            sc_conn.Open();
            sc_command.Connection = sc_conn;

            return sc_command;
        }

		/// <summary>
		/// 创建sqlcommand(有参数)(相对应CommandType参数为CommandType.StoredProcedure)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <returns></returns>
        private static SqlCommand GetSqlCommand(string cmdText, SqlParameter[] procParameter)
        {
            return GetSqlCommand(cmdText, procParameter, strConnection);
        }

		/// <summary>
		/// 创建sqlcommand(有参数)(相对应CommandType参数为CommandType.StoredProcedure)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="connectinString"></param>
		/// <returns></returns>
        private static SqlCommand GetSqlCommand(string cmdText, SqlParameter[] procParameter, string connectinString)
        {
            // Any array, even an empty one, makes the command a stored-procedure call. To run
            // parameterised SQL text, use the GetDBData overload that takes a CommandType.
            return GetSqlCommand(cmdText, procParameter, CommandType.StoredProcedure, connectinString);
        }

		/// <summary>
		/// 创建sqlcommand(有参数)(至示CommandType参数)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="commandType"></param>
		/// <param name="connectinString"></param>
		/// <returns></returns>
		private static SqlCommand GetSqlCommand(string cmdText, SqlParameter[] procParameter, CommandType commandType, string connectinString)
        {
            SqlConnection sc_conn = new SqlConnection(connectinString);
            SqlCommand sc_command = new SqlCommand(cmdText, sc_conn);
            sc_command.CommandType = commandType;
            sc_command.CommandTimeout = timeOut;
            sc_conn.Open();
            sc_command.Connection = sc_conn;
            // A null array adds nothing, so a stored procedure without parameters can be called
            // with null. The caller's SqlParameter objects are added themselves, so output and
            // return-value parameters can be read from the caller's array after execution.
            if (procParameter != null)
            {
                foreach (SqlParameter item in procParameter)
                {
                    sc_command.Parameters.Add(item);
                }
            }
            return sc_command;
        }

		/// <summary>
		/// 执行非查询(针对sql语句或存储过程)
		/// </summary>
		/// <param name="cmdText"></param>
        public static void NonQuery(string cmdText)
        {
            // Runs the statement as text on the default connection; the affected-row count from
            // ExecuteNonQuery is discarded.
            SqlCommand sc_comm = GetSqlCommand(cmdText);
            sc_comm.CommandTimeout = timeOut;
            try
            {
                sc_comm.ExecuteNonQuery();
            }
            finally
            {
                CloseSql(sc_comm);
            }
        }

		/// <summary>
		/// 执行非查询(针对存储过程)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
        public static void NonQuery(string cmdText, SqlParameter[] procParameter)
        {
            // Runs cmdText as a stored procedure on the default connection.
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter);
            sc_comm.CommandTimeout = timeOut;
            try
            {
                sc_comm.ExecuteNonQuery();
            }
            finally
            {
                CloseSql(sc_comm);
            }
        }

		/// <summary>
		/// 执行非查询(针对非存储过程)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="connectionString"></param>
        public static void NonQuery(string cmdText, string connectionString)
        {
            // Same as the text variant, but against the given connection string instead of
            // strConnection.
            SqlCommand sc_comm = GetSqlCommand(cmdText, connectionString);
            sc_comm.CommandTimeout = timeOut;
            try
            {
                sc_comm.ExecuteNonQuery();
            }
            finally
            {
                CloseSql(sc_comm);
            }
        }

		/// <summary>
		/// 执行非查询(针对存储过程)(相对应不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="connectionString"></param>
        public static void NonQuery(string cmdText, SqlParameter[] procParameter, string connectionString)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter, connectionString);
            sc_comm.CommandTimeout = timeOut;
            try
            {
                sc_comm.ExecuteNonQuery();
            }
            finally
            {
                CloseSql(sc_comm);
            }
        }

		/// <summary>
		/// 执行查询(针对非存储过程)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <returns></returns>
        public static object GetScalar(string cmdText)
        {
            object ret;
            SqlCommand sc_comm = GetSqlCommand(cmdText);
            sc_comm.CommandTimeout = timeOut;
            try
            {
                // ExecuteScalar yields the first column of the first row. No rows gives null, and
                // a SQL NULL gives DBNull.Value, so callers have to check for both.
                ret = sc_comm.ExecuteScalar();
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ret;
        }

		/// <summary>
		/// 执行查询(针对存储过程)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <returns></returns>
        public static object GetScalar(string cmdText, SqlParameter[] procParameter)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter);
            sc_comm.CommandTimeout = timeOut;
            object ret;
            try
            {
                ret = sc_comm.ExecuteScalar();
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ret;
        }

		/// <summary>
		/// 执行查询(针对非存储过程)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static object GetScalar(string cmdText, string connectionString)
        {
            object ret;
            SqlCommand sc_comm = GetSqlCommand(cmdText, connectionString);
            sc_comm.CommandTimeout = timeOut;
            try
            {
                ret = sc_comm.ExecuteScalar();
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ret;
        }

		/// <summary>
		/// 执行查询(针对非存储过程)(相对应不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static object GetScalar(string cmdText, SqlParameter[] procParameter, string connectionString)
        {
            SqlCommand sc_comm;
            // The command type depends on the array: null runs cmdText as SQL text, and any
            // non-null array, even an empty one, runs it as a stored procedure. For example, a
            // count query with null parameters works as text, while the same text with new
            // SqlParameter[0] is treated as a procedure name.
            if (procParameter != null)
            {
                sc_comm = GetSqlCommand(cmdText, procParameter, connectionString);
            }
            else
            {
                sc_comm = GetSqlCommand(cmdText, connectionString);
            }

            sc_comm.CommandTimeout = timeOut;
            object ret;
            try
            {
                ret = sc_comm.ExecuteScalar();
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ret;
        }

		/// <summary>
		/// 执行得到一个DataSet(针对非带参数存储过程)(相对应所属数据库为当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <returns></returns>
        public static DataSet GetDBData(string cmdText)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText);
            sc_comm.CommandTimeout = timeOut;
            // The adapter uses the connection that GetSqlCommand has already opened for its select
            // command.
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            DataSet ds = new DataSet();
            // Fill names the result tables Table, Table1 and so on, one per result set.
            // Fill leaves an already open connection open, so it is closed explicitly here.
            try
            {
                sda.Fill(ds);
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ds;
        }

		/// <summary>
		/// 执行得到一个DataSet(针对非带参数存储过程)(相对应所属数据库不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static DataSet GetDBData(string cmdText, string connectionString)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, connectionString);
            sc_comm.CommandTimeout = timeOut;
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            DataSet ds = new DataSet();
            try
            {
                sda.Fill(ds);
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ds;
        }

		/// <summary>
		/// 执行得到一个DataSet(针对存在参数的存储过程)(相对应所属数据库为当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <returns></returns>
        public static DataSet GetDBData(string cmdText, SqlParameter[] procParameter)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter);
            sc_comm.CommandTimeout = timeOut;
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            DataSet ds = new DataSet();
            try
            {
                sda.Fill(ds);
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ds;
        }

		/// <summary>
		/// 执行得到一个DataSet(针对存在参数的存储过程)(相对应所属数据库不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static DataSet GetDBData(string cmdText, SqlParameter[] procParameter, string connectionString)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter, connectionString);
            sc_comm.CommandTimeout = timeOut;
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            DataSet ds = new DataSet();
            try
            {
                sda.Fill(ds);
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ds;
        }

        /// <summary>
        /// 执行得到一个DataSet(针对存在参数的存储过程)(相对应所属数据库为当前库)
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="procParameter"></param>
        /// <param name="maps"></param>
        /// <param name="ds"></param>
        /// <returns></returns>
        public static DataSet GetDBData<T>(string cmdText, SqlParameter[] procParameter, DataTableMapping[] maps, T ds) where T : DataSet
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter);
            sc_comm.CommandTimeout = timeOut;
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            // Each DataTableMapping renames an adapter source table, such as Table or Table1, to a
            // table in ds, so the tables of a typed DataSet receive the rows. With null maps the
            // default names are used, which can add new tables beside the typed ones.
            if (maps != null)
            {
                for (int i = 0; i < maps.Length; i++)
                {
                    sda.TableMappings.Add(maps[i]);
                }
            }
            try
            {
                // Fills the caller's DataSet in place and returns that same instance; rows are
                // added to whatever it already holds.
                sda.Fill(ds);
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ds;
        }

		/// <summary>
		/// 执行得到一个DataSet(有参数的CommandText)(相对应所属数据库不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="commandType"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static DataSet GetDBData(string cmdText, SqlParameter[] procParameter, CommandType commandType, string connectionString)
        {
            // The only public path that sends parameters with plain SQL text, by passing
            // CommandType.Text. procParameter may be null.
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter, commandType, connectionString);
            sc_comm.CommandTimeout = timeOut;
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            DataSet ds = new DataSet();
            try
            {
                sda.Fill(ds);
            }
            finally
            {
                CloseSql(sc_comm);
            }
            return ds;
        }

		/// <summary>
		/// 执行得到一个DataSet(有参数的CommandText)(相对应所属数据库为当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="commandType"></param>
		/// <returns></returns>
        public static DataSet GetDBData(string cmdText, SqlParameter[] procParameter, CommandType commandType)
        {
            // Uses the default connection string read at startup.
            return GetDBData(cmdText, procParameter, commandType, strConnection);
        }

		/// <summary>
		/// 根据DATASET(针对存储过程)(相对应所属数据库为当前库)
		/// </summary>
		/// <param name="ds"></param>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="tableName"></param>
        public static void FillData(DataSet ds, string cmdText, SqlParameter[] procParameter, string tableName)
        {
            // 调用重载FillData方法
            FillData(ds, cmdText, procParameter, tableName, strConnection);
        }

		/// <summary>
		/// 根据dataset(有参数纺储过程)(相对应所属数据库不是当前库)
		/// </summary>
		/// <param name="ds"></param>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="tableName"></param>
		/// <param name="connstr"></param>
        public static void FillData(DataSet ds, string cmdText, SqlParameter[] procParameter, string tableName, string connstr)
        {
            SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter, connstr);
            sc_comm.CommandTimeout = timeOut;
            SqlDataAdapter sda = new SqlDataAdapter(sc_comm);
            try
            {
                // The first result set goes into tableName and any later ones into tableName1,
                // tableName2 and so on. A table of that name that already exists gets the new rows
                // added to it.
                sda.Fill(ds, tableName);
            }
            finally
            {
                CloseSql(sc_comm);
            }
        }

		/// <summary>
		/// 执行得到一个DBReader(内部方法)
		/// </summary>
		/// <param name="sc"></param>
		/// <returns></returns>
        private static DBReader ReturnReader(SqlCommand sc)
        {
            DBReader dbr = new DBReader();
            try
            {
                // ExecuteReader runs with default behaviour, so closing the reader does not close
                // the connection; that is why the connection is handed over together with the
                // reader.
                dbr.DataReader = sc.ExecuteReader();
            }
            catch
            {
                // A failed query hands no reader on, so its connection is closed here.
                sc.Connection.Close();
                throw;
            }
            // On success, ownership of the open connection passes to the returned DBReader, and
            // nothing in this class closes it afterwards.
            dbr.Connection = sc.Connection;
            return dbr;
        }

		/// <summary>
		/// 执行得到一个DBReader(针对非带参数存储过程)(相对应所属数据库为当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <returns></returns>
        public static DBReader GetDBReader(string cmdText)
        {
            // Disposing the command when the using block ends does not close its connection, so
            // the returned reader stays readable. The caller must close the reader and connection
            // that DBReader holds.
            using (SqlCommand sc_comm = GetSqlCommand(cmdText))
            {
                sc_comm.CommandTimeout = timeOut;
                return ReturnReader(sc_comm);
            }
        }

		/// <summary>
		/// 执行得到一个DBReader(针对带参数存储过程)(相对应所属数据库为当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <returns></returns>
        public static DBReader GetDBReader(string cmdText, SqlParameter[] procParameter)
        {
            // Stored-procedure variant on the default connection; reader ownership works as in the
            // text variant.
            using (SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter))
            {
                sc_comm.CommandTimeout = timeOut;
                return ReturnReader(sc_comm);
            }
        }

		/// <summary>
		/// 执行得到一个DBReader(针对非带参数存储过程)(相对应 所属数据库不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static DBReader GetDBReader(string cmdText, string connectionString)
        {
            using (SqlCommand sc_comm = GetSqlCommand(cmdText, connectionString))
            {
                sc_comm.CommandTimeout = timeOut;
                return ReturnReader(sc_comm);
            }
        }

		/// <summary>
		/// 执行得到一个DBReader(针对带参数存储过程)(相对应所属数据库不是当前库)
		/// </summary>
		/// <param name="cmdText"></param>
		/// <param name="procParameter"></param>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        public static DBReader GetDBReader(string cmdText, SqlParameter[] procParameter, string connectionString)
        {
            using (SqlCommand sc_comm = GetSqlCommand(cmdText, procParameter, connectionString))
            {
                sc_comm.CommandTimeout = timeOut;
                return ReturnReader(sc_comm);
            }
        }
    }
}
