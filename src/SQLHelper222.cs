/*
 * Static ADO.NET helpers for SQL Server that run text commands and stored procedures, fill
 * DataSets and DataTables, read single values and run statement batches or caller-held
 * transactions. Connections come from three sources. getConn builds one from the Erp section of
 * HXErp.ini, used by ExecuteDataTable and the SqlDataReader overload of RunProcedure. The other
 * self-connecting methods read the ConnectionString entry of AppSettings. The two ExecuteNonQuery
 * overloads take a connection string or a transaction. BuildQueryCommand and BuildIntCommand
 * prepare stored-procedure commands, PrepareCommand prepares commands of any type, and Conn is the
 * only static connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Configuration;

using Pub_Class;
namespace SQLHelper
{
    /// <summary>
    /// 数据库帮助类
    /// </summary>
    public static class SQLHelper222
    {
        #region 变量

        #region 变量 - Sql连接串
        //数据库链接字符串 
        public static string strCon = "";
        /// <summary>
        /// Shared by every caller and thread. ExecuteNonQuery(string, ...) stores its connection
        /// here and close() closes it. That method's using block disposes the connection, so once
        /// it returns, Conn is no longer Open and close() leaves it alone.
        /// </summary>
        public static SqlConnection Conn;

        #endregion

        #endregion

        #region 方法

        #region 方法 - 底层执行相关
        /// <summary>
        /// Used by the int-returning RunProcedure. The extra parameter receives the procedure's
        /// RETURN code, and that method reads it back by the exact name ReturnValue after
        /// execution.
        /// </summary>
        private static SqlCommand BuildIntCommand(SqlConnection connection, string storedProcName, IDataParameter[] parameters)
        {
            SqlCommand command = BuildQueryCommand(connection, storedProcName, parameters);
            command.Parameters.Add(new SqlParameter("ReturnValue",
                SqlDbType.Int, 4, ParameterDirection.ReturnValue,
                false, 0, 0, string.Empty, DataRowVersion.Default, null));
            return command;
        }
        /// <summary>
        /// Builds a stored-procedure command over the given connection; it neither opens the
        /// connection nor executes anything.
        /// </summary>
        private static SqlCommand BuildQueryCommand(SqlConnection connection, string storedProcName, IDataParameter[] parameters)
        {
            // 创建一个SqlCommand对象,用于执行查询
            SqlCommand command = new SqlCommand(storedProcName, connection);
            // 设置查询的类型          
            command.CommandType = CommandType.StoredProcedure;
            // A null array adds no parameters, and null elements are skipped.
            if (parameters != null)
            {
                // Each element is cast to SqlParameter, so any other IDataParameter implementation
                // throws InvalidCastException. A SqlParameter still held by another command's
                // collection makes Add throw ArgumentException, so an array can be reused only
                // after that command's Parameters are cleared.
                foreach (SqlParameter parameter in parameters)
                {
                    if (parameter != null)
                    {
                        // 检查未分配值的输入参数,将其分配以DBNull.Value.
                        if ((parameter.Direction == ParameterDirection.InputOutput || parameter.Direction == ParameterDirection.Input) &&
                            (parameter.Value == null))
                        {
                            // A null Value would leave the parameter unsent, and the procedure
                            // would treat it as not supplied; DBNull.Value sends SQL NULL instead.
                            // Output and ReturnValue parameters are left untouched.
                            parameter.Value = System.DBNull.Value;
                        }
                        command.Parameters.Add(parameter);
                    }
                }
            }
            return command;
        }

        #endregion

        #region 方法 - 公共方法
        /// <summary>
        /// 释放数据库链接
        /// </summary>
        public static void close()
        {
            // 若连接为打开状态,关闭此连接
            if (Conn != null && Conn.State == ConnectionState.Open)
            {
                // Acts only on a connection that is still open; a closed or never-created Conn is
                // left as it is.
                Conn.Close();
                Conn.Dispose();
            }
        }

        /// <summary>
        /// 执行sql
        /// </summary>
        /// <param name="connectionString">数据库连接</param>
        /// <param name="cmdType">文本类型</param>
        /// <param name="cmdText">文本</param>
        /// <param name="commandParameters">参数</param>
        /// <returns>int</returns>
        public static int ExecuteNonQuery(string connectionString, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            SqlCommand cmd = new SqlCommand();
            // The new connection is published in the shared Conn before use. The using block
            // disposes it on every exit, including when the command throws.
            using (Conn = new SqlConnection(connectionString))
            {
                PrepareCommand(cmd, Conn, null, cmdType, cmdText, commandParameters);
                int val = cmd.ExecuteNonQuery();
                // Detaching the parameters lets the caller pass the same SqlParameter objects to
                // another command afterwards.
                cmd.Parameters.Clear();
                Conn.Close();
                Conn.Dispose();
                return val;

            }

        }
        /// <summary>
        /// 获取数据库链接
        /// </summary>
        /// <returns></returns>
        public static SqlConnection getConn()
        {
            string Server = ClsIni.ReadIni("Erp", "Server", ClsPub.AppPath + @"\HXErp.ini");
            string DataBase = ClsIni.ReadIni("Erp", "DataBase", ClsPub.AppPath + @"\HXErp.ini");
            string User = ClsIni.ReadIni("Erp", "UserName", ClsPub.AppPath + @"\HXErp.ini");
            string PassWord = ClsIni.ReadIni("Erp", "PassWord", ClsPub.AppPath + @"\HXErp.ini");
            // Values are inserted as read. For Server=srv, DataBase=db, UserName=u and PassWord=p
            // this yields "Data Source=srv;DataBase=db;User ID=u;PWD=p " with a trailing space.
            // The connection is returned unopened, and the caller owns opening and disposing it.
            string SqlConnectionstring = @"Data Source=" + Server + ";DataBase=" + DataBase + ";User ID=" + User + ";PWD=" + PassWord + " ";
            return new SqlConnection(SqlConnectionstring);
        }

        /// <summary>
        /// 准备执行命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        private static void PrepareCommand(SqlCommand cmd, SqlConnection conn, SqlTransaction trans, CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
            // An already open connection, such as one carrying a transaction, is reused as it is.
            // Otherwise it is opened here and closing it is the caller's job.
            if (conn.State != ConnectionState.Open)
                conn.Open();

            cmd.Connection = conn;
            cmd.CommandText = cmdText;

            if (trans != null)
                cmd.Transaction = trans;

            cmd.CommandType = cmdType;
            // Unlike BuildQueryCommand, parameters are added unchanged, so a null Value is not
            // turned into DBNull here.
            if (cmdParms != null)
            {
                foreach (SqlParameter parameter in cmdParms)
                {
                    cmd.Parameters.Add(parameter);
                }
            }
        }

        /// <summary>
        /// 返回DataSet对象
        /// </summary>
        /// <param name="SQLString"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static DataSet Query(string SQLString, string tableName)
        {
            // This local value, read from the ConnectionString entry of AppSettings, supplies the
            // connection; the static strCon field plays no part.
            string strCon = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection connection = new SqlConnection(strCon))
            {
                DataSet dataSet = new DataSet();
                // A SqlException is rethrown as a plain Exception carrying only its message, so
                // callers lose the SQL error number. Other exceptions pass through unchanged.
                try
                {
                    connection.Open();
                    //实例化一个新的命令到sql的逻辑变量

                    SqlDataAdapter command = new SqlDataAdapter(SQLString, connection);

                    //指向存在的表
                    command.Fill(dataSet, tableName);

                    connection.Close();
                }
                catch (SqlException ex)
                {
                    //抛出错误 
                    throw new Exception(ex.Message);
                }
                finally
                {
                    connection.Close();
                }
                return dataSet;
            }
        }

        /// <summary>
        /// 执行sql返回DataTable
        /// </summary>
        /// <param name="sSQL"></param>
        /// <returns></returns>
        public static DataTable ExecuteDataTable(string sSQL)
        {
            // Unlike Query, this uses the HXErp.ini connection from getConn and returns a bare
            // DataTable.
            DataTable oTable = new DataTable();

            SqlDataAdapter adp = new SqlDataAdapter();
            SqlConnection oConn = getConn();
            SqlCommand cmd = new SqlCommand(sSQL, oConn);

            try
            {
                adp.SelectCommand = cmd;
                oConn.Open();
                adp.Fill(oTable);
                oConn.Close();
                oConn.Dispose();
            }
            catch
            {
                // On failure the connection is released and the original exception is rethrown
                // with its stack intact.
                oConn.Close();
                oConn.Dispose();
                throw;
            }
            finally
            {
                oConn.Close();
            }

            return oTable;
        }


        #endregion

        #region 方法 - 事务相关
        /// <summary>
        ///执行一个非查询语句
        /// </summary>
        /// <param name="trans">一个事务的实例，如果不是请为null</param>
        /// <param name="cmdType">查询语句类型,storeProcedure,text等</param>
        /// <param name="cmdText">查询语句或存储过程名字等</param>
        /// <param name="commandParameters">查询语句使用的参数列表</param>
        /// <returns>返回影响的行数</returns>
        public static int ExecuteNonQuery(SqlTransaction trans, CommandType cmdType, string cmdText, params SqlParameter[] commandParameters)
        {
            // Runs on the transaction's own connection and leaves it open, so later calls with the
            // same transaction join it. Commit, rollback and closing stay with the caller, for
            // example after GetSqlTransaction.
            SqlCommand cmd = new SqlCommand();
            PrepareCommand(cmd, trans.Connection, trans, cmdType, cmdText, commandParameters);
            int val = cmd.ExecuteNonQuery();
            // Clearing lets the same parameter objects go to the next statement in the
            // transaction.
            cmd.Parameters.Clear();
            return val;
        }

        #endregion

        #region 方法 - 执行存储过程
        /// <summary>
        /// 执行存储过程,读取datareader (sqldatareder 使用后 需要close操作)
        /// </summary>
        /// <param name="storedProcName"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static SqlDataReader RunProcedure(string storedProcName, IDataParameter[] parameters)
        {
            // Uses the HXErp.ini connection from getConn rather than AppSettings.
            SqlConnection sqlcon = getConn();
            try
            {
                sqlcon.Open();
                SqlCommand command = BuildQueryCommand(sqlcon, storedProcName, parameters);
                command.CommandType = CommandType.StoredProcedure;
                // CloseConnection ties the connection to the reader. It stays open until the
                // caller closes the returned reader, which then closes the connection as well.
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception e)
            {
                // If opening or executing fails, the connection is closed and the error is
                // rethrown as a plain Exception with only its message.
                sqlcon.Close();
                throw new Exception(e.Message);
            }

        }

        /// <summary>
        /// 执行存储过程
        /// </summary>
        /// <param name="storedProcName"></param>
        /// <param name="parameters"></param>
        /// <param name="rowsAffected"></param>
        /// <returns></returns>
        public static int RunProcedure(string storedProcName, IDataParameter[] parameters, out int rowsAffected)
        {
            String connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command = BuildIntCommand(connection, storedProcName, parameters);
                // Rows affected as reported by SQL Server; this is -1 when the procedure sets
                // NOCOUNT ON.
                rowsAffected = command.ExecuteNonQuery();
                // The return code is filled in only after execution, from the parameter
                // BuildIntCommand added.
                int result = (int)command.Parameters["ReturnValue"].Value;
                connection.Close();
                return result;
            }
        }

        /// <summary>
        /// 返回datataset对象
        /// </summary>
        /// <param name="storedProcName"></param>
        /// <param name="parameters"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static DataSet RunProcedure(string storedProcName, IDataParameter[] parameters, string tableName)
        {
            String connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet dataSet = new DataSet();
                connection.Open();
                SqlDataAdapter sqlDA = new SqlDataAdapter();
                // The connection is opened beforehand, so Fill leaves it open, and the results
                // land in a DataSet table named tableName.
                sqlDA.SelectCommand = BuildQueryCommand(connection, storedProcName, parameters);
                sqlDA.Fill(dataSet, tableName);
                connection.Close();
                connection.Dispose();
                return dataSet;
            }
        }


        /// <summary>
        /// 返回datatable对象，设置超时时间
        /// </summary>
        /// <param name="storedProcName"></param>
        /// <param name="parameters"></param>
        /// <param name="tableName"></param>
        /// <param name="Times"></param>
        /// <returns></returns>
        public static DataSet RunProcedure(string storedProcName, IDataParameter[] parameters, string tableName, int Times)
        {
            String connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                DataSet dataSet = new DataSet();
                connection.Open();
                SqlDataAdapter sqlDA = new SqlDataAdapter();
                sqlDA.SelectCommand = BuildQueryCommand(connection, storedProcName, parameters);
                // Timeout in seconds for this call, where 0 means wait without limit. For example,
                // Times = 120 allows two minutes before a timeout exception.
                sqlDA.SelectCommand.CommandTimeout = Times;
                sqlDA.Fill(dataSet, tableName);
                connection.Close();
                connection.Dispose();
                return dataSet;
            }
        }

        #endregion

        #region 方法 - 对SqlHelper.ExecuteNonQuery的二次封装
        /// <summary>
        /// 执行一条sql语句
        /// </summary>
        /// <param name="SQLString"></param>
        /// <returns></returns>
        public static int ExecuteSql(string SQLString)
        {

            String connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(SQLString, connection))
                {
                    try
                    {
                        connection.Open();
                        // Returns the affected row count, or -1 for statements such as SELECT that
                        // report none. A SqlException is rewrapped as a plain Exception with its
                        // message only.
                        int rows = cmd.ExecuteNonQuery();
                        connection.Close();
                        return rows;
                    }
                    catch (SqlException E)
                    {
                        connection.Close();
                        throw new Exception(E.Message);
                    }
                    finally
                    {
                        connection.Close();
                        if (cmd != null)
                        {
                            cmd.Dispose();
                        }
                    }
                }
            }

        }
        #endregion




        /// <summary>
        /// 获得一个sqlTransation
        /// </summary>
        /// <returns></returns>
        public static SqlTransaction GetSqlTransaction()
        {
            // Opens a connection from AppSettings and starts a transaction on it. Nothing else
            // tracks that connection, so the caller must commit or roll back and then close
            // trans.Connection. That property has to be read before Commit, because it becomes
            // null afterwards.
            string connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            SqlConnection connection = new SqlConnection(connectionString);
            connection.Open();
            return connection.BeginTransaction();
        }

        /// <summary>
        ///  批执行sql语句
        /// </summary>
        /// <param name="SQLStringList"></param>
        /// <returns></returns>
        public static bool ExecuteSqlTran(System.Collections.ArrayList SQLStringList)
        {
            string connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand();
                cmd.Connection = conn;
                // One connection, one command and one transaction carry the whole batch, so either
                // every statement commits or a SqlException rolls all of them back.
                SqlTransaction tx = conn.BeginTransaction();
                cmd.Transaction = tx;
                try
                {
                    for (int n = 0; n < SQLStringList.Count; n++)
                    {
                        // A null entry throws NullReferenceException here. That is not a
                        // SqlException, so it escapes the catch, and the uncommitted transaction
                        // ends with the disposed connection.
                        string strsql = SQLStringList[n].ToString();
                        // Entries whose trimmed text is at most one character, such as "" or ";",
                        // are skipped. An empty list commits nothing and returns true.
                        if (strsql.Trim().Length > 1)
                        {
                            cmd.CommandText = strsql;
                            cmd.ExecuteNonQuery();
                        }
                    }
                    tx.Commit();
                    return true;
                }
                catch (SqlException)
                {
                    // Failure is reported as false rather than as an exception, so the SQL error
                    // text does not reach the caller.
                    tx.Rollback();
                    return false;
                }
            }
        }

        /// <summary>
        /// 执行语句从数据库中获取对象（执行单条语句）
        /// </summary>
        /// <param name="SQLString"></param>
        /// <returns></returns>
        public static object GetSingle(string SQLString)
        {
            string connectionString = ConfigurationSettings.AppSettings.Get("ConnectionString");
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(SQLString, connection))
                {
                    try
                    {
                        connection.Open();
                        //执行长语句 并返回对象 类datareader
                        object obj = cmd.ExecuteScalar();
                        // ExecuteScalar gives the first column of the first row. No rows (null)
                        // and a SQL NULL (DBNull) both come back as null, so callers cannot tell
                        // the two apart.
                        if ((Object.Equals(obj, null)) || (Object.Equals(obj, System.DBNull.Value)))
                        {
                            return null;
                        }
                        else
                        {
                            return obj;
                        }
                    }
                    catch (SqlException e)
                    {
                        // A SqlException is rethrown as a plain Exception with its message only.
                        connection.Close();
                        throw new Exception(e.Message);
                    }
                    finally
                    {
                        if (cmd != null)
                        {
                            cmd.Dispose();
                        }
                    }
                }
            }
        }

        #endregion
    }
}
