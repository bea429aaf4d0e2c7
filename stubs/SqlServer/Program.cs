// SQL Server stand-in: no SQL Server can be had here. It listens on loopback, speaks enough TDS
// 7.4 for System.Data.SqlClient's text commands (PRELOGIN without encryption, LOGIN7, SQL batches,
// local transactions, errors) and runs each batch as given on a SQLite file through
// Mono.Data.Sqlite.
using System;
using System.Configuration;
using System.IO;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    public static class Program
    {
        static void Main()
        {
            var s = ConfigurationManager.AppSettings;
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            TdsServer server = Start(int.Parse(s["Port"]), Path.Combine(dir, s["Database"]),
                Path.Combine(dir, s["Schema"]), Path.Combine(dir, s["Data"]));
            Console.WriteLine("SQL Server stand-in on 127.0.0.1," + server.Port);
            server.Run();
        }

        /// <summary>Creates the database from schema and data when it does not exist, then listens.</summary>
        public static TdsServer Start(int port, string database, string schema, string data)
        {
            SqliteFunction.RegisterFunction(typeof(VarcharFunction));
            SqliteFunction.RegisterFunction(typeof(ConvertFunction));
            if (!File.Exists(database))
            {
                using (SqliteConnection c = TdsServer.Open(database))
                {
                    foreach (string file in new[] { schema, data })
                        if (file != null && File.Exists(file))
                            using (SqliteCommand cmd = new SqliteCommand(File.ReadAllText(file), c))
                                cmd.ExecuteNonQuery();
                }
            }
            return new TdsServer(port, database);
        }
    }

    /// <summary>T-SQL's varchar(n) as CONVERT's first argument: yields n.</summary>
    [SqliteFunction(Name = "varchar", Arguments = 1, FuncType = FunctionType.Scalar)]
    public class VarcharFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return args[0];
        }
    }

    /// <summary>T-SQL's CONVERT(varchar(n), value, style) for dates: style 23 is yyyy-mm-dd, 120 is
    /// yyyy-mm-dd hh:mi:ss; the text is cut to n characters.</summary>
    [SqliteFunction(Name = "CONVERT", Arguments = 3, FuncType = FunctionType.Scalar)]
    public class ConvertFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            if (args[1] == null || args[1] is DBNull) return DBNull.Value;
            string text = args[1].ToString();
            DateTime date;
            if (DateTime.TryParse(text, out date))
                text = date.ToString(Convert.ToInt32(args[2]) == 23 ? "yyyy-MM-dd" : "yyyy-MM-dd HH:mm:ss");
            int length = Convert.ToInt32(args[0]);
            return text.Length > length ? text.Substring(0, length) : text;
        }
    }
}
