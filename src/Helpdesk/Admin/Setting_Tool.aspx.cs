/*
 * Database and file maintenance tools for administrators. One button empties the application's
 * temp folder. Another truncates every user table except those listed in ~/app_data/keep_db.txt. A
 * third backs the database up to a dbback folder, and the last runs the ~/app_data script named
 * after the database, split into commands at GO lines.
 */
using System;
using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Text;
using System.IO;

namespace Helpdesk.Admin
{
    public partial class Setting_Tool :AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }

        protected void btn_clear_ext_Click(object sender, EventArgs e)
        {
            // Deleting the folder recursively and then recreating it leaves an empty temp folder;
            // the second check also creates the folder if it did not exist at all.
            string path = Server.MapPath(AppHelper.GetAppPath() + "temp");
            if (System.IO.Directory.Exists(path))
            {
                System.IO.Directory.Delete(path, true);
            }
            if (!System.IO.Directory.Exists(path))
            {
                System.IO.Directory.CreateDirectory(path);
            }

            Helper.Result(this, "操作成功");
        }

        /// <summary>
        /// 清空数据库 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btn_del_ext_Click(object sender, EventArgs e)
        {
            // GetTable returns every truncate statement in one string, and it is run as a single
            // batch.
            string s = GetTable();
            Vote.DBHelper.Instance.ExeNonquery(s);
            Helper.Refresh();

        }

        public string GetTable()
        {


            // keep_db.txt holds one table name per line.
            string keepdb = System.IO.File.ReadAllText(Server.MapPath("~/app_data/keep_db.txt"));
            string Sql = "";
            // Entries in sysobjects with type 'U' are user tables.
            var dr = Vote.DBHelper.Instance.ExeDataReader(@" select name from sysobjects where type='U' ");
            string tablename = "";
            while (dr.Read())
            {
                // Names are lowercased before the lookup, so entries in keep_db.txt only match
                // when they are written in lowercase.
                tablename = dr["name"].ToString().ToLower();

                // Splitting on both \r and \n leaves empty entries for Windows line endings; these
                // never match a table name, so they have no effect.
                if (Array.IndexOf(keepdb.Split('\r', '\n'), tablename) >= 0)
                {
                    //不清空数据库，因为此数据必须保留了
                }
                else
                {
                    // Each table that is not kept adds its own statement, separated by a
                    // semicolon.
                    Sql += " truncate table " + tablename + " ; ";

                }
            }
            dr.Close();
            return Sql;
        }

        protected void btn_back_ext_Click(object sender, EventArgs e)
        {
            if (!System.IO.Directory.Exists(Server.MapPath("../dbback")))
            {
                System.IO.Directory.CreateDirectory(Server.MapPath("../dbback"));
            }
            // The backup file name carries a timestamp down to the second, so each backup gets its
            // own file.
            string dbbackpath = "../dbback/vote_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".bak";
            SqlConnection con = new SqlConnection(Helper.GetCon());
            // The database name is read from the connection string; the connection is never
            // opened.
            string dbname = con.Database;
            // The backup path is resolved on the web server and handed to SQL Server, which writes
            // the file itself.
            string Sql = " use " + dbname + "; backup database " + dbname + " to disk='" + Server.MapPath(dbbackpath) + "'";
           
            Vote.DBHelper.Instance.ExeNonquery(Sql);
              
            Helper.Result(this, "操作成功,数据库会保存在服务器dbback文件夹下");
        }

        protected void btn_install_ext_Click(object sender, EventArgs e)
        {

            SqlConnection cn = new SqlConnection(Helper.GetCon());
            // The install script must be named after the database in the connection string, for
            // example a database named vote needs app_data/vote.sql.
            string dbfilename = cn.Database + ".sql";


            try
            {
                using (StreamReader sr = new StreamReader(Server.MapPath("~/app_data/" + dbfilename)))
                {
                    cn.Open();
                    // Each pass of the outer loop collects lines up to a GO line or the end of the
                    // file and runs them as one command, so a script of the form "CREATE TABLE a …
                    // / GO / CREATE TABLE b …" runs as two commands.
                    while (!sr.EndOfStream)
                    {
                        StringBuilder sb = new StringBuilder();
                        SqlCommand cmd = cn.CreateCommand();
                        while (!sr.EndOfStream)
                        {
                            string s = sr.ReadLine();
                            // GO is matched after trimming and ignoring case, and the GO line
                            // itself is not added to the command.
                            if (s != null && s.ToUpper().Trim().Equals("GO"))
                                break;
                            sb.AppendLine(s);
                        }

                        cmd.CommandText = sb.ToString();
                        // CommandTimeout is given in seconds, so each chunk may run for up to 3000
                        // seconds.
                        cmd.CommandTimeout = 3 * 1000;
                        cmd.ExecuteNonQuery();
                    }

                }
                Helper.Result(this, "操作成功");
            }
            catch (Exception ex)
            {
                // Chunks that ran before the failing one remain applied; the error text is written
                // into the page.
                Response.Write(string.Format("An error occured: {0}", ex.ToString()));
            }
            finally
            {
                // The connection is closed whether or not the script succeeded.
                if (cn != null)
                {
                    try
                    {
                        cn.Close();
                        cn.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Response.Write(string.Format("Could not close the connection.  Error was {0}", ex.ToString()));
                    }
                }

            }





        }

    }
}
