/*
 * Popup admin page that assigns users to the vote subject given by `sid` in the query string. The
 * mover control's left list holds users from `vote_users`, filtered by the department dropdown and
 * a name fragment. Users moved to the right list are inserted into `vote_subjects_users` in one
 * batch that skips pairs already present. The page then reloads its opener on the subject's user
 * list and closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Vote.Admin
{
    public partial class Vote_addvoteuser : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!Page.IsPostBack)
            {
                // The department list must be filled before searching, because `SearchUser` reads
                // the selected department.
                BhMover1.LeftItems.Clear();
                InitDept();
                SearchUser();

            }

        }
        protected void Add_Click(object sender, EventArgs e)
        {
            // `int.Parse` throws if `sid` is missing or not a number, so nothing is written then.
            int sid = int.Parse(Request.QueryString["sid"]);
            BhMover1.LeftItems.Clear();
            string ex="";
            int n = 0;
            List<SqlParameter> parms = new List<SqlParameter>();
            foreach (ListItem li in BhMover1.RightItems)
            {
                // Each chosen user gets its own parameter (`@uid0`, `@uid1`, ...), and all share
                // `@sid`. Two users yield two `if not exists … insert` blocks sent together.
                string p = "@uid" + n++;
                parms.Add(new SqlParameter(p, li.Value));
                ex += @"
        
if (not exists(select * from vote_subjects_users where uid="+p+@" and sid=@sid))
begin
  insert into vote_subjects_users(uid,sid)values("+p+@",@sid)
end
            ";
            }
            // With no users chosen the batch is empty and no query runs; the opener is still
            // reloaded.
            if (ex != "")
            {
                parms.Add(new SqlParameter("@sid", sid));
                DBHelper.Instance.ExeNonquery(ex, parms.ToArray());
            }
            Page.RegisterClientScriptBlock("op", "<script>window.opener.location='voteuserbysid.aspx?sid=" + sid + "';window.close();</script>");

        }

        protected void Search_Click(object sender, EventArgs e)
        {

            BhMover1.LeftItems.Clear();
            SearchUser();
        }


        private void SearchUser()
        {

            string dept = ddl_dept.SelectedItem.Value;
            string username = txt_username.Text;
            string sql = " select *  from vote_users  where 1=1 ";
            // An empty department value means no department filter.
            if (dept != "")
            {
                sql += " and dept=N'" + dept.Replace("'", "''") + "' ";

            }
            if (username != "")
            {
                // Matches the name as a substring, using an `N` literal for Unicode text and
                // doubled quotes.
                sql += " and username like N'%" + username.Replace("'", "''") + "%' ";
            }

            sql += "   order by dept asc ";
            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            BhMover1.LeftListDataSource = ds;
            BhMover1.LeftListDataValueField = "id";
            BhMover1.LeftListDataTextField = "username";
            BhMover1.DataBind();
        }


        public void InitDept()
        {

            string sql = " select dept, COUNT(*) c  from vote_users group by dept order by dept asc ";
            string deptv = "";
            string deptn = "";

            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                // The text shows the department with its user count, e.g. `Sales(12)`; the value
                // stays the bare name that `SearchUser` filters on.
                deptn = dr["dept"].ToString() + "(" + dr["c"].ToString() + ")";

                deptv = dr["dept"].ToString();

                ddl_dept.Items.Add(new ListItem(deptn, deptv));
            }

        }

        protected void ddl_dept_SelectedIndexChanged(object sender, EventArgs e)
        {
            SearchUser();
        }
    }
}
