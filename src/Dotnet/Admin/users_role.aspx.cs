/*
 * Adds and deletes users_roles entries and redirects to the same URL after each change, so
 * refreshing does not post again. Every postback also removes the cached role item.
 */
using System;
using Vote;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

using DNTCommon;


namespace Dotnet.Admin
{
    public partial class Users_Role : System.Web.UI.Page
    {
        private string sql="";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Page.IsPostBack)
            {

                Cache.Remove("role"); 
            }
        }

        protected void lb_delete_Click(object sender, EventArgs e)
        {
            string id = Request["hf_ids"];
            // Only a digit list such as 2,7 is deleted; any other input goes on to the redirect
            // with no change.
            if (Regex.IsMatch(id ?? "", @"^\d+(,\d+)*$"))
            {
                sql = " delete from users_roles where id in ("+id+")";
                DBHelper.Instance.ExeNonquery(sql);
            }

            Response.Redirect(Request.Url.PathAndQuery);
        }

        protected void btn_add_Click(object sender, EventArgs e)
        {
             SqlParameter[] prams={
                                      new SqlParameter("@rolename",txt_catname.Text )
                                  };
             // The role name is passed as a parameter, so quotes in it need no escaping.
             sql = " insert into users_roles (rolename) values(@rolename) ";
             DBHelper.Instance.ExeNonquery(sql,prams);

                Response.Redirect(Request.Url.PathAndQuery);
        }
    }
}
