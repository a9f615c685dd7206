/*
 * Lists users in ListView1, with a department filter filled by UsersHelper.BindDept, and deletes
 * the users whose ids the page posts in hf_ids.
 */
using System;
using Vote;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using DNTCommon;
using Dotnetcms.Controls;


namespace Dotnet.Admin
{
    public partial class Users_Lists : AdmBase
    {

        public string _sql = "";

        protected void Page_Load(object sender, EventArgs e)
        {
          

            if (!Page.IsPostBack)
            {

                UsersHelper.BindDept(ddl_dept, true);
            }
            
        }

        //批量删除用户
        protected void btn_del_Click(object sender, EventArgs e)
        {

      
            string ids = Request["hf_ids"];

            // Only a digit list such as 5,9 goes on; null, empty or any other value returns
            // without deleting anything.
            if (ids == "" || !Regex.IsMatch(ids ?? "", @"^\d+(,\d+)*$"))
                return;

            string _sql = "";
            // The user rows and their role links are removed in one batch, and the list is then
            // rebound so the deleted users drop out of view.
            _sql = _sql + " delete from users_users   where uid in (" + ids + ") ; ";
            _sql = _sql + " delete from users_usersinroles where uid in (" + ids + ") ";  
         if (_sql != "")
            {
                DBHelper.Instance.ExeNonquery(_sql);
                ListView1.DataBind();
                Helper.Result(this, "操作成功");
            }

        }


  

        protected void btnsearch_Click(object sender, EventArgs e)
        {
        }
    }
}
