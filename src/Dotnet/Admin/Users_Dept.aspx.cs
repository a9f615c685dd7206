/*
 * Runs the department admin page: it adds a department, deletes the checked departments, and saves
 * each grid row's sort order in users_dept. Every postback first removes the "deptstring" and
 * "dept" cache entries. After each change the page redirects to its own URL so the grid reloads.
 * The sql field is working space for whichever handler runs.
 */
namespace Dotnet.Admin
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;

    public partial class Users_Dept : AdmBase
    {
        string sql = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {
                // Page_Load runs before the click handlers, so the cache entries are removed on
                // every postback, whether or not a handler changes anything.
                HttpContext.Current.Cache.Remove("deptstring");
                 HttpContext.Current.Cache.Remove("dept");
            }
        }
        protected void btn_add_Click(object sender, EventArgs e)
        {
            sql = @" insert into users_dept (catname,orderid) values(@catname,@orderid) ";
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@catname", txt_catname.Text);
            cmd.Parameters.AddWithValue("@orderid", txt_orderid.Text);
            conn.Open();
            cmd.ExecuteNonQuery();
            conn.Close();
            // Redirecting to the same path and query reloads the page with a GET, so refreshing
            // the browser does not submit the insert again.
            Response.Redirect(Request.Url.PathAndQuery);
        }

        protected void lb_delete_Click(object sender, EventArgs e)
        {
            // hf_ids is read from the raw form as comma-separated ids. For "3, 7,x,12", the part "
            // 7" is trimmed to 7 and "x" is skipped, which gives @id0=3, @id1=7, @id2=12 and the
            // clause in (@id0,@id1,@id2).
            string ids = Request["hf_ids"];
            SqlCommand cmd = new SqlCommand();
            List<string> names = new List<string>();
            foreach (string part in (ids ?? "").Split(','))
            {
                int id;
                if (int.TryParse(part.Trim(), out id))
                {
                    // Names are built from the count of ids accepted so far, so skipped parts
                    // leave no gaps in the numbering.
                    string name = "@id" + names.Count;
                    names.Add(name);
                    cmd.Parameters.AddWithValue(name, id);
                }
            }
            // With no valid id nothing is deleted, but the page still redirects.
            if (names.Count > 0)
            {
                sql = " delete from users_dept where id in (" + string.Join(",", names) + ")";
                cmd.CommandText = sql;
                cmd.Connection = new SqlConnection(Helper.GetCon());
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            Response.Redirect(Request.Url.PathAndQuery);
        }

        protected void lb_update_order_Click(object sender, EventArgs e)
        {
           sql="";
            string id="";
            string v_orderid = "";
            SqlCommand cmd = new SqlCommand();
            foreach (GridViewRow r in GridView1.Rows)
            {
                id = (r.FindControl("hf_id") as HiddenField).Value;
                v_orderid = (r.FindControl("txt_orderid") as TextBox).Text;
                sql += @" update users_dept set orderid=@orderid" + r.RowIndex + " where id=@id" + r.RowIndex + "; ";
                cmd.Parameters.AddWithValue("@orderid" + r.RowIndex, v_orderid);
                cmd.Parameters.AddWithValue("@id" + r.RowIndex, id);
            }
            // sql stays empty only when the grid has no rows, and then no redirect happens.
            if (sql != "")
            {
                cmd.CommandText = sql;
                cmd.Connection = new SqlConnection(Helper.GetCon());
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
                Response.Redirect(Request.Url.PathAndQuery);
            }
        }
    }
}
