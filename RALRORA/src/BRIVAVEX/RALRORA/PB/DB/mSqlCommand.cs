using System;
using System.Data.SqlClient;
using System.Data;

namespace BRIVAVEX.RALRORA.PB.DB
{
    /// <summary>
    /// 封装sql执行数据集
    /// </summary>
    public class MSqlCommand
    {
        /// <summary>
        /// 缺省创建方法
        /// </summary>
        public MSqlCommand()
        {
            // The connection is opened here, so each instance holds a live connection from
            // construction on; every execute method except ExecuteReader closes and disposes it
            // when done, so one instance serves one call. With a transaction it stays open for the
            // caller to commit and close.
            connection = new MsqlConnection().Connection();
        }
        /// <summary>
        /// 数据库链接
        /// </summary>
        SqlConnection connection = null;
        /// <summary>
        /// 执行SQLCommand
        /// </summary>
        /// <param name="cmd">命令对象</param>
        /// <param name="trans">事务</param>
        /// <param name="cmdType">命令类</param>
        /// <param name="cmdText">执行语句</param>
        /// <param name="cmdParms">参数</param>
        private void PrepareCommand(SqlCommand cmd, SqlTransaction trans, System.Data.CommandType cmdType, string cmdText, SqlParameter[] cmdParms)
        {
 
                try
                {
                    // A connection still in Connecting is closed and reopened rather than used
                    // half-open; any other non-Open state is simply opened.
                    if (connection.State == System.Data.ConnectionState.Connecting)
                    {
                        connection.Close();
                        connection.Open();
                    }
                    else if (connection.State != System.Data.ConnectionState.Open)
                        connection.Open();
                }
                catch (Exception)
                {
                    // An open failure closes and disposes the connection and is passed on.
                    connection.Close();
                    connection.Dispose();
                    throw;
                }
                cmd.Connection = connection;
                cmd.CommandText = cmdText;
                if (trans != null)
                    cmd.Transaction = trans;
                cmd.CommandType = cmdType;

                // Parameters are cleared first so a reused command carries no leftovers from an
                // earlier call.
                cmd.Parameters.Clear();
                if (cmdParms != null)
                {
                    foreach (SqlParameter parm in cmdParms)
                    {
                        // A parameter with a null Value is sent as DBNull.Value, since ADO.NET
                        // treats a null Value as "not supplied" rather than SQL NULL.
                        if (parm.Value == null)
                            parm.Value = DBNull.Value;
                        cmd.Parameters.Add(parm);
                    }
                }
            
        }

        /// <summary>
        /// 数据库连接属性
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return connection;
            }
            set {
                connection = value;
            }
        }

        #region 存储过程返回值
        /// <summary>
        /// 存储过程sql 返回状态 
        /// </summary>
        /// <param name="cmdParms">参数</param>
        /// <returns></returns>
        public int GetStoredRetrun( SqlParameter[] cmdParms)
        {
            // With no ReturnValue parameter this overload yields -1, so callers fall back to the
            // affected-row count.
            int val = -1;
                if (cmdParms != null)
                {
                    foreach (SqlParameter parm in cmdParms)
                    {
                        // Each ReturnValue parameter overwrites val, so if several are passed the
                        // last one wins; a null or non-numeric value makes int.Parse throw.
                        if (parm.Direction == System.Data.ParameterDirection.ReturnValue)
                            val = int.Parse(parm.Value.ToString());
                    }
                }
            return val;
        }

        /// <summary>
        /// 存储过程sql 返回状态
        /// </summary>
        /// <param name="cmdParms">参数</param>
        /// <param name="msg">返回状态 1000 -其他异常 2000 数据校验未通过</param>
        /// <returns> 1000 -其他异常 2000 数据校验未通过 1 0 其他接口</returns>
        public int GetStoredRetrun(SqlParameter[] cmdParms,ref string msg)
        {
            // Like the single-argument overload, this one defaults to -1 when no ReturnValue
            // parameter is present, so callers fall back to the affected-row count.
            int val = -1;
            if (cmdParms != null)
            {
                foreach (SqlParameter parm in cmdParms)
                {
                    // Any Output parameter is copied into msg; with several, the last one in the
                    // array wins.
                    if (parm.Direction == System.Data.ParameterDirection.ReturnValue)
                        val = int.Parse(parm.Value.ToString());
                    else if (parm.Direction == System.Data.ParameterDirection.Output)
                        msg =parm.Value.ToString();
                }
            }
            return val;
        }
        #endregion
        #region 执行非数据集方法

        /// <summary>
        /// 对SqlServer执行非数据集Sql执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string cmdText)
        {
            // Plain SQL text with no parameters and no transaction.
            return ExecuteNonQuery(cmdText, System.Data.CommandType.Text, null,null);
        }
        /// <summary>
        /// 对SqlServer执行非数据集Sql执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string cmdText, System.Data.CommandType cmdType)
        {
            return ExecuteNonQuery(cmdText, cmdType, null,null);
        }
        /// <summary>
        /// 对SqlServer执行非数据集Sql执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms)
        {
            return ExecuteNonQuery(cmdText, cmdType, cmdParms,null);
        }
        /// <summary>
        /// 对SqlServer执行非数据集Sql执行 存储过程执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="msg">返回状态 1000 -其他异常 2000 数据校验未通过</param>
        /// <returns>存储过程 失败 返回 1000 -其他异常 2000 数据校验未通过 成功 返回 影响的行数</returns>
        public int ExecuteNonQuery(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, ref string msg)
        {
            // Passes a null transaction and keeps msg, so the output message and return code are
            // read after execution.
            return ExecuteNonQuery(cmdText, cmdType, cmdParms, null,ref msg);
        }

        /// <summary>
        /// 对SqlServer执行非数据集Sql执行 存储过程执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <returns>存储过程 失败 返回 1000 -其他异常 2000 数据校验未通过 成功 返回 影响的行数</returns>
        public int ExecuteNonQuery(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans)
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(cmd, trans, cmdType, cmdText, cmdParms);
                int val = cmd.ExecuteNonQuery();
                // Return values and output parameters are only filled once ExecuteNonQuery has
                // completed, so they must be read after it.
                int retVal = GetStoredRetrun(cmdParms);
                // A non-negative return code replaces the row count; only a negative one keeps it.
                // Example: 3 rows and return code 2000 gives 2000; 3 rows with no ReturnValue
                // parameter gives 3.
                val = retVal < 0 ? val : retVal;
                cmd.Parameters.Clear();
                return val;
            }
            catch
            {
                throw;
            }
            finally
            {
                // A transaction keeps the connection open for the caller's next command and commit.
                if (trans == null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }

        /// <summary>
        /// 对SqlServer执行非数据集Sql执行 存储过程执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <param name="msg">返回状态 1000 -其他异常 2000 数据校验未通过</param>
        /// <returns>存储过程 失败 返回 1000 -其他异常 2000 数据校验未通过 成功 返回 影响的行数</returns>
        public int ExecuteNonQuery(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans,ref string msg)
        {
            SqlCommand cmd = new SqlCommand();
            try
            {
                PrepareCommand(cmd, trans, cmdType, cmdText, cmdParms);
                int val = cmd.ExecuteNonQuery();
                int retVal = GetStoredRetrun(cmdParms,ref msg);
                // Same rule as above: with no ReturnValue parameter retVal is -1, so the
                // affected-row count is returned.
                val = retVal < 0 ? val : retVal;
                cmd.Parameters.Clear();
                return val;
            }
            catch
            {
                throw;
            }
            finally
            {
                if (trans == null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// 对SqlServer执行非数据集Sql执行 存储过程执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <param name="conn">指定链接</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans, SqlConnection conn)
        {
            // The command runs on conn when one is given, in trans.
            if (conn != null) connection = conn;
            return ExecuteNonQuery(cmdText, cmdType, cmdParms, trans);
        }
        #endregion
        #region 执行数据读取器方法
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public object ExecuteReader(string cmdText)
        {
            return ExecuteReader(cmdText, System.Data.CommandType.Text, null, null, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        public object ExecuteReader(string cmdText, System.Data.CommandType cmdType)
        {
            return ExecuteReader(cmdText, cmdType, null, null, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public object ExecuteReader(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms)
        {
            return ExecuteReader(cmdText, cmdType, cmdParms, null, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public object ExecuteReader(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans)
        {
            return ExecuteReader(cmdText, cmdType, cmdParms, trans, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public object ExecuteReader(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans, SqlConnection conn)
        {
            try
            {
            
                if (conn != null) connection = conn;
                SqlCommand cmd = new SqlCommand();
                PrepareCommand(cmd, trans,
                    cmdType, cmdText, cmdParms);
                // CloseConnection ties the connection's lifetime to the reader: the caller must
                // close the returned reader to release it, which is why there is no finally here.
                // A transaction keeps the connection open for the caller's commit.
                object val = cmd.ExecuteReader(trans == null ? System.Data.CommandBehavior.CloseConnection : System.Data.CommandBehavior.Default);
                // Clearing the parameter collection lets the same SqlParameter objects be added to
                // another command later.
                cmd.Parameters.Clear();
                return val;

            }
            catch
            {
                // On failure no reader reaches the caller, so the connection is closed here
                // instead, unless a transaction still needs it.
                if (trans == null)
                    connection.Close();
                throw;
            }
        }
        #endregion

        #region 执行单值
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText)
        {
            return ExecuteScalar(cmdText, System.Data.CommandType.Text, null, null, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText, System.Data.CommandType cmdType)
        {
            return ExecuteScalar(cmdText, cmdType, null, null, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms)
        {
            return ExecuteScalar(cmdText, cmdType, cmdParms, null, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans)
        {
            return ExecuteScalar(cmdText, cmdType, cmdParms, trans, null);
        }
        /// <summary>
        /// 执行数据表执行
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdType"></param>
        /// <param name="cmdParms"></param>
        /// <param name="trans"></param>
        /// <param name="conn"></param>
        /// <returns></returns>
        public object ExecuteScalar(string cmdText, System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans, SqlConnection conn)
        {
            try
            {
                
                    if (conn != null) connection = conn;
                    SqlCommand cmd = new SqlCommand();
                    PrepareCommand(cmd, trans,
                        cmdType, cmdText, cmdParms);
                    Object val = cmd.ExecuteScalar();
                    // A database NULL in the first column is turned into a C# null, so callers
                    // test only for null; an empty result set also gives null.
                    if (val == DBNull.Value) val = null;
                    cmd.Parameters.Clear();
                    return val;
                
               
            }
            catch
            {
                throw;
            }
            finally
            {
                if (trans == null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        #endregion
        #region 执行DataSet
        
        /// <summary>
        /// /执行数据记录集
        /// </summary>
        /// <param name="cmdText">Sql语句/存储过程名</param>
        /// <param name="cmdType">命名类型</param>
        /// <param name="cmdParms">参数</param>
        /// <param name="trans">事务</param>
        /// <param name="tables">数据表</param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string cmdText,  System.Data.CommandType cmdType, SqlParameter[] cmdParms, SqlTransaction trans, params string[] tables)
        {

            try
            {
                SqlCommand cmd = new SqlCommand();
                PrepareCommand( cmd, trans, cmdType, cmdText, cmdParms);
                // The reader is opened without CloseConnection; the outer finally closes the
                // connection after the reader.
                SqlDataReader reader = cmd.ExecuteReader();
                try
                {
                    DataSet ds = new DataSet();
                    // Constraints are off so loading rows from several result sets cannot fail on
                    // keys or nullability inferred from the schema.
                    ds.EnforceConstraints = false;
                    // Each result set fills the next name in tables, in order; OverwriteChanges
                    // replaces any matching rows already present.
                    ds.Load(reader, LoadOption.OverwriteChanges, tables);
                    return ds;
                }
                finally
                {
                    // The reader is closed before the connection in the outer finally, so the
                    // connection is never disposed under an open reader.
                    reader.Close();
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (trans == null)
                {
                    connection.Close();
                    connection.Dispose();
                }
            }
        }
        /// <summary>
        /// 执行数据记录集
        /// </summary>
        /// <param name="cmdText"></param>
        /// <param name="cmdParms"></param>
        /// <param name="tables"></param>
        /// <returns></returns>
        public DataSet ExecuteDataSet(string cmdText,SqlParameter[] cmdParms,  params string[] tables)
        {
            // Plain SQL text with no transaction.
            return ExecuteDataSet(cmdText, System.Data.CommandType.Text, cmdParms, null, tables);
        }
        #endregion
    }
}
