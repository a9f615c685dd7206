/*
 * Copies each user returned by ADHelper.SearchAdUsers("") into users_users, matched on username. A
 * new username is inserted with all eleven fields, and an existing one is updated in place. A
 * single open connection and one reused command serve every user, with the parameters cleared
 * after each one, and the page then shows a message.
 */
namespace Dotnet.Admin
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;

    public partial class Imports_AD_Users : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_imports_Click(object sender, EventArgs e)
        {
             
            System.Collections.Generic.List<ADUserInfo> ad_list = ADHelper.SearchAdUsers("");
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            // The 900-second timeout applies to each execution, not to the whole loop.
            cmd.CommandTimeout = 900;
            conn.Open();

            foreach (ADUserInfo p in ad_list)
            {
                // Insert-or-update per username in one batch. Mobile is written only on insert,
                // because the update branch sets every other inserted column but leaves mobile as
                // it is stored.
                cmd.CommandText = @"

                if(not exists( select * from users_users where username=@username ))
                begin  
                   INSERT INTO users_users(username,city,office,tel,fax,email,title,department,company,displayname,mobile)
                   values(@username,@city,@office,@tel,@fax,@email,@title,@department,@company,@displayname,@mobile) 
                end
 
                else
                begin
                  update users_users set city=@city,office=@office,tel=@tel,fax=@fax,email=@email,title=@title,department=@department,company=@company,displayname=@displayname where username=@username
                end
  
               ";
                cmd.Parameters.AddWithValue("@username", p.Username);
                cmd.Parameters.AddWithValue("@city", p.City);
                cmd.Parameters.AddWithValue("@office", p.Office);
                cmd.Parameters.AddWithValue("@tel", p.Tel);
                cmd.Parameters.AddWithValue("@fax", p.Fax);
                cmd.Parameters.AddWithValue("@email", p.Email);
                cmd.Parameters.AddWithValue("@title", p.Title);
                cmd.Parameters.AddWithValue("@department", p.Department);
                cmd.Parameters.AddWithValue("@company", p.Company);
                cmd.Parameters.AddWithValue("@displayname", p.DisplayName);
                cmd.Parameters.AddWithValue("@mobile", p.Mobile);
                cmd.ExecuteNonQuery();
                // Clearing is needed because the next user reuses this command with the same
                // parameter names.
                cmd.Parameters.Clear();
            }
            conn.Close();
            Helper.Result(this, "操作成功，重新打开‘用户管理’链接可以看到效果");
        }
    }
}
