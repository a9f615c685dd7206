/*
 * Copies every user returned by ADHelper.SearchAdUsers into users_users, matched on username. New
 * usernames are inserted; for existing ones the city, office, phone, fax, email, title,
 * department, company and display name are overwritten. A single open connection and command are
 * reused for all users, and the parameters are rebuilt on each pass.
 */
using System;
using System.Web;
using System.Web.Security;

using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using System.DirectoryServices;
using Vote;
using System.Data.SqlClient;


namespace Vote.Admin
{
    public partial class Imports_AD_Users : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_imports_Click(object sender, EventArgs e)
        {
            var users = ADHelper.SearchAdUsers("");

            
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmdupd = new SqlCommand();
            cmdupd.Connection = conn;
            // Each statement may run for up to 900 seconds.
            cmdupd.CommandTimeout = 900;

            conn.Open();
            foreach (var item in users)
            {
                // Placing the if/else in one batch lets each user be inserted or updated in a
                // single round trip.
                cmdupd.CommandText = @"

                if(not exists( select * from users_users where username=@username ))
                begin  
                   INSERT INTO users_users(username,city,office,tel,fax,email,title,department,company,displayname)
                   values(@username,@city,@office,@tel,@fax,@email,@title,@department,@company,@displayname ) 
                end

                else
                begin
                  update users_users set city=@city,office=@office,tel=@tel,fax=@fax,email=@email,title=@title,department=@department,company=@company,displayname=@displayname where username=@username
                end
  
               ";
            cmdupd.Parameters.AddWithValue("@username", item.Username);
            cmdupd.Parameters.AddWithValue("@city", item.City);
            cmdupd.Parameters.AddWithValue("@office", item.Office);
            cmdupd.Parameters.AddWithValue("@tel", item.Tel);
            cmdupd.Parameters.AddWithValue("@fax", item.Fax);
            cmdupd.Parameters.AddWithValue("@email", item.Email);
            cmdupd.Parameters.AddWithValue("@title", item.Title);
            cmdupd.Parameters.AddWithValue("@department", item.Department);
            cmdupd.Parameters.AddWithValue("@company", item.Company);
            cmdupd.Parameters.AddWithValue("@displayname", item.DisplayName);
            cmdupd.ExecuteNonQuery();
            // The command is reused, so its parameters must be cleared before the next user's
            // values are added.
            cmdupd.Parameters.Clear();
        
        }
        // The connection is closed only after every user has been processed.
        conn.Close();
            Helper.Result(this, "操作成功，重新打开‘用户管理’链接可以看到效果");



        }




    }
}
