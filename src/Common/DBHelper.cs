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

        public int ExeNonquery(string sql, SqlParameter[] parms)
        {
            using (SqlCommand cmd = CreateCommand(sql, parms))
            {
                cmd.Connection.Open();
                try
                {
                    return cmd.ExecuteNonQuery();
                }
                finally
                {
                    cmd.Parameters.Clear();
                    cmd.Connection.Close();
                }
            }
        }

        public DataSet ExeDataSet(string sql)
        {
            DataSet ds = new DataSet();
            using (SqlCommand cmd = CreateCommand(sql, null))
            {
                new SqlDataAdapter(cmd).Fill(ds);
            }
            return ds;
        }

        public object ExeScalar(string sql)
        {
            using (SqlCommand cmd = CreateCommand(sql, null))
            {
                cmd.Connection.Open();
                try
                {
                    return cmd.ExecuteScalar();
                }
                finally
                {
                    cmd.Connection.Close();
                }
            }
        }

        public SqlDataReader ExeDataReader(string sql)
        {
            SqlCommand cmd = CreateCommand(sql, null);
            cmd.Connection.Open();
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }
    }
}
