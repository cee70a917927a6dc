/*
 * Static ADO.NET helper that runs SQL through a provider factory chosen from appSettings. The
 * provider name and default connection string are read once, at type initialization. Each call
 * then creates its own connection and command, sets the timeout, text, type and name/value
 * parameters through SetParameters, runs the command and disposes everything through using blocks.
 * Overloads with a connString argument target another database, and the rest use the public
 * connectionString field. ExcuteNonQueryInfor works outside the factory: it uses SqlClient
 * directly to collect server info messages into one static list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Configuration;
using System.Collections;

namespace Cynolix.DbPartitioning.Gui
{
    public static class Db
    {
        /// <summary>
        /// One list shared by all calls. ExcuteNonQueryInfor clears it on entry, so each call
        /// returns only the messages from its own run.
        /// </summary>
        private static ArrayList InfoMessages = new ArrayList();
        /// <summary>
        /// Static readonly fields are set when the type initializes. If the DataProvider setting is
        /// missing or names an unregistered provider, GetFactory throws. Every later use of Db then
        /// fails with TypeInitializationException.
        /// </summary>
        private static readonly string dataProvider = ConfigurationManager.AppSettings.Get("DataProvider");
        private static readonly DbProviderFactory factory = DbProviderFactories.GetFactory(dataProvider);
        /// <summary>
        /// Public and writable, so callers can redirect every overload that has no connString
        /// argument. ExcuteNonQueryInfor reads it too.
        /// </summary>
        public static string connectionString = ConfigurationManager.AppSettings.Get("ConnectionString");
        /// <summary>
        /// DbCommand.CommandTimeout is in seconds, so 120000 allows about 33 hours (120000 / 3600 ≈
        /// 33.3).
        /// </summary>
        static readonly int commandTimeOut = 120000;

        /// <summary>
        /// Runs plain text SQL and returns the provider's count of rows affected.
        /// </summary>
        public static int ExecuteCommand(string sql, params object[] parms)
        {
            return ExecuteCommand(sql, CommandType.Text, parms);
        }

        /// <summary>
        /// Parameters are added before Open, and the connection stays open only around
        /// ExecuteNonQuery. If execution throws, Close is skipped, but the using blocks still
        /// dispose the command and the connection.
        /// </summary>
        public static int ExecuteCommand(string sql, CommandType commandType, params object[] parms)
        {
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connectionString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);
                    con.Open();
                    int result = command.ExecuteNonQuery();
                    con.Close();
                    return result;
                }
            }
        }

        public static int ExecuteCommand(string sql, CommandType commandType, string connString, params object[] parms)
        {
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);
                    con.Open();
                    int result = command.ExecuteNonQuery();
                    con.Close();
                    return result;
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row. The result is null when the query returns no
        /// rows, and DBNull.Value when that cell holds SQL NULL.
        /// </summary>
        public static object ExecuteScalar(string sql, params object[] parms)
        {
            return ExecuteScalar(sql, CommandType.Text, parms);
        }

        /// <summary>
        /// Ignores the configured provider and always uses SqlClient with connectionString. It
        /// returns the informational messages the server sent while the statement ran, such as
        /// PRINT output.
        /// </summary>
        public static List<String> ExcuteNonQueryInfor(string sql, params object[] parms)
        {
            InfoMessages.Clear();
            using (System.Data.SqlClient.SqlConnection con = new System.Data.SqlClient.SqlConnection(connectionString))
            {
                using (System.Data.SqlClient.SqlCommand command = new System.Data.SqlClient.SqlCommand(sql, con))
                {
                    // The handler is attached before Open so that messages raised during opening
                    // and execution are caught.
                    con.InfoMessage += new System.Data.SqlClient.SqlInfoMessageEventHandler(OnInfoMessage);
                    con.Open();
                    command.ExecuteNonQuery();
                    con.Close();
                }
            }

            List<String> list = new List<string>();
            // The messages are copied into a new list because InfoMessages is cleared on the next
            // call.
            foreach (String message in InfoMessages)
            {
                list.Add(message);
            }
            return list;
        }

        private static void OnInfoMessage(object sender, System.Data.SqlClient.SqlInfoMessageEventArgs e)
        {
            InfoMessages.Add(e.Message);
        }

        /// <summary>
        /// Same open, run and close pattern as ExecuteCommand, but it returns the scalar result.
        /// </summary>
        public static object ExecuteScalar(string sql, CommandType commandType, params object[] parms)
        {
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connectionString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);
                    con.Open();
                    object result = command.ExecuteScalar();
                    con.Close();
                    return result;
                }
            }
        }

        /// <summary>
        /// The same overload trap as ExecuteCommand applies: a string right after commandType binds
        /// to connString.
        /// </summary>
        public static object ExecuteScalar(string sql, CommandType commandType, string connString, params object[] parms)
        {
            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);
                    con.Open();
                    object result = command.ExecuteScalar();
                    con.Close();
                    return result;
                }
            }
        }

        /// <summary>
        /// DbDataAdapter.Fill opens a closed connection itself and closes it again afterwards, so
        /// there is no explicit Open here. A query with no rows still yields a table with its
        /// columns and zero rows.
        /// </summary>
        public static DataTable GetDataTable(string sql, CommandType commandType, params object[] parms)
        {

            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connectionString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);

                    DbDataAdapter adapter = factory.CreateDataAdapter();
                    adapter.SelectCommand = command;

                    DataTable dt = new DataTable();

                    adapter.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Identical to the previous overload except for the connection string. A string right
        /// after commandType is taken as connString.
        /// </summary>
        public static DataTable GetDataTable(string sql, CommandType commandType, string connString, params object[] parms)
        {

            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);

                    DbDataAdapter adapter = factory.CreateDataAdapter();
                    adapter.SelectCommand = command;

                    DataTable dt = new DataTable();

                    adapter.Fill(dt);
                    return dt;
                }
            }
        }
        /// <summary>
        /// Fill adds one table per result set, named Table, Table1, Table2 and so on. A batch of
        /// two SELECTs therefore gives ds.Tables[0] and ds.Tables[1].
        /// </summary>
        public static DataSet GetDataSet(string sql, CommandType commandType, params object[] parms)
        {

            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connectionString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);

                    DbDataAdapter adapter = factory.CreateDataAdapter();
                    adapter.SelectCommand = command;

                    DataSet ds = new DataSet();

                    adapter.Fill(ds);
                    return ds;
                }
            }
        }

        /// <summary>
        /// Same as GetDataSet, against the given connString instead of the shared field.
        /// </summary>
        public static DataSet GetDataSet(string sql, CommandType commandType, string connString, params object[] parms)
        {

            using (DbConnection con = factory.CreateConnection())
            {
                con.ConnectionString = connString;

                using (DbCommand command = factory.CreateCommand())
                {
                    command.Connection = con;
                    command.CommandTimeout = commandTimeOut;
                    command.CommandText = sql;
                    command.CommandType = commandType;
                    command.SetParameters(parms);

                    DbDataAdapter adapter = factory.CreateDataAdapter();
                    adapter.SelectCommand = command;

                    DataSet ds = new DataSet();

                    adapter.Fill(ds);
                    return ds;
                }
            }
        }

        static string AppendIdentitySelect(this string sql)
        {
            return sql + ";SELECT SCOPE_IDENTITY()";
        }

        static void SetParameters(this DbCommand command, object[] parms)
        {
            if ((parms != null) && (parms.Length > 0))
            {
                for (int i = 0; i < parms.Length; i += 2)
                {
                    string name = parms[i].ToString();
                    // A null Value is treated as an unsupplied parameter by providers such as
                    // SqlClient, so null is sent as DBNull.Value, which is SQL NULL.
                    object value = parms[i + 1] ?? DBNull.Value;

                    DbParameter parm = command.CreateParameter();
                    parm.ParameterName = name;
                    parm.Value = value;

                    command.Parameters.Add(parm);
                }
            }
        }
    }
}
