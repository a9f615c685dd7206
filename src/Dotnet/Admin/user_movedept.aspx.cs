/*
 * Moves the users whose uids come in the query string into the department chosen in ddl_dept,
 * which is filled by UsersHelper.BindDept on the first load.
 */
using System;
using Vote;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using DNTCommon;


namespace Dotnet.Admin
{
    public partial class User_MoveDept : AdmBase
    {
       

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {

                UsersHelper.BindDept(ddl_dept,false);
            }
            
        }


        protected void update_Click(object sender, EventArgs e)
        {

            // The uids value must be a comma-separated list of digits such as 3,17,42, because it
            // goes straight into the IN clause; any other value makes the click do nothing.
            if (!String.IsNullOrEmpty(Request.QueryString["uids"]) && Regex.IsMatch(Request.QueryString["uids"], @"^\d+(,\d+)*$"))
            {
                string ids = Request.QueryString["uids"];
                string _sql = "  update users_users set    department=N'" + ddl_dept.SelectedItem.Value.Replace("'", "''") + "'   where uid in (" + ids + ");";
                DBHelper.Instance.ExeNonquery(_sql);
                Helper.Result(this, "操作成功");
            }
            
        }


    }
}
