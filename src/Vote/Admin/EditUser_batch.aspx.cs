/*
 * Moves a batch of users into one department. On first load the dropdown is filled from users_dept
 * in orderid order. On update, the comma-separated uids query value is split, one update statement
 * is built for each numeric id, and all of them run as one batch.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.Text;
using Vote;

namespace Vote.Admin
{
    public partial class EditUser_batch : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Text and value are both catname, so the department name itself is what gets
                // stored on the user.
                DataSet ds = Vote.DBHelper.Instance.ExeDataSet(" select catname from users_dept order by orderid asc");

                ddl_dept.DataSource = ds;
                ddl_dept.DataTextField = "catname";
                ddl_dept.DataValueField = "catname";
                ddl_dept.DataBind();
            
            }
        }

     
        protected void update_Click(object sender, EventArgs e)
        {


            StringBuilder   strSql = new StringBuilder();

            string uids = "";
            string dept = ddl_dept.SelectedItem.Value;

            if (!string.IsNullOrEmpty(Request.QueryString["uids"]))
            {

               

                    uids = Request.QueryString["uids"];
                   
                    // For uids=3,x,7 updates are built for 3 and 7 only, because "x" fails
                    // TryParse.
                    string[] str_uid = uids.Split(',');
                    foreach (string row in str_uid)
                    {
                        int uid;
                        if (int.TryParse(row, out uid))
                            strSql.Append("  update users_users set    department=N'" + dept.Replace("'", "''") + "'   where uid=" + uid);

                    }
                
            }


            // With no valid ids nothing is run and no message is shown.
            if (strSql.ToString() !="")
            {
                Vote.DBHelper.Instance.ExeNonquery(strSql.ToString());
                Helper.Result(this, "操作成功");
            }

        }

    }
}
