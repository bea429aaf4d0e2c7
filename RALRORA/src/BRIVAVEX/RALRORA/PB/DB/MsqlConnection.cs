/*
 * Builds and opens a SQL Server connection from the string returned by PayMentBLL.GetConnString,
 * and keeps it in a field for Close. Connection() must run before Close, because Close uses that
 * field.
 */
using System.Data.SqlClient;
using RALRORA.PayMent.FQA;

namespace BRIVAVEX.RALRORA.PB.DB
{
    class MsqlConnection
    {
        /// <summary>
        /// 关闭数据连接
        /// </summary>
        public void Close()
        {
            try
            {
                if (connection.State != System.Data.ConnectionState.Closed)
                {
                    connection.Close();
                }
            }
            catch (System.Exception ex)
            {
                throw;
            }
            finally
            {
                connection.Close();
            }
        }
        SqlConnection connection;
        public SqlConnection Connection()
        {
            string connectionString = PayMentBLL.GetConnString();
            // Keeps the text from the first "Data Source" onward. If that text is absent, IndexOf
            // returns -1 and Substring throws.
            connectionString=connectionString.Substring(connectionString.IndexOf("Data Source" ));
            connection = new SqlConnection(connectionString);

            // The connection is already open when it is returned.
            connection.Open();
            return connection;
        }
    }
}
