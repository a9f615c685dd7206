/*
 * Runs SQL against the connection string from Helper.GetCon through one shared instance. Each
 * command gets its own new connection and a 900-second timeout. Run opens the connection, calls
 * the delegate and closes it even when the delegate throws. ExeDataSet lets the adapter handle the
 * connection, and ExeDataReader leaves it open for the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Vote
{
    /// <summary>
    /// 数据库访问：连接串来自 Helper.GetCon()
    /// </summary>
    public class DBHelper
    {
        private static readonly DBHelper instance = new DBHelper();

        public static DBHelper Instance
        {
            get { return instance; }
        }

        private SqlCommand CreateCommand(string sql, SqlParameter[] parms)
        {
            SqlCommand cmd = new SqlCommand(sql, new SqlConnection(Helper.GetCon()));
            // The timeout is in seconds, so a command may run up to fifteen minutes.
            cmd.CommandTimeout = 900;
            if (parms != null)
            {
                cmd.Parameters.AddRange(parms);
            }
            return cmd;
        }

        public int ExeNonquery(string sql)
        {
            return ExeNonquery(sql, null);
        }

        /// <summary>
        /// 打开连接执行 work，之后关闭连接
        /// </summary>
        private T Run<T>(string sql, SqlParameter[] parms, Func<SqlCommand, T> work)
        {
            using (SqlCommand cmd = CreateCommand(sql, parms))
            {
                cmd.Connection.Open();
                try
                {
                    return work(cmd);
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }
        }

        public int ExeNonquery(string sql, SqlParameter[] parms)
        {
            return Run(sql, parms, cmd => cmd.ExecuteNonQuery());
        }

        public DataSet ExeDataSet(string sql, SqlParameter[] parms = null)
        {
            DataSet ds = new DataSet();
            using (SqlCommand cmd = CreateCommand(sql, parms))
            {
                // Fill opens the closed connection itself and closes it again afterwards.
                new SqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }

        public object ExeScalar(string sql, SqlParameter[] parms = null)
        {
            return Run(sql, parms, cmd => cmd.ExecuteScalar());
        }

        public SqlDataReader ExeDataReader(string sql, SqlParameter[] parms = null)
        {
            SqlCommand cmd = CreateCommand(sql, parms);
            cmd.Connection.Open();
            // CloseConnection ties the connection to the reader: the caller must dispose the
            // reader, and that closes the connection.
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
