/*
 * Imports directory user accounts into users_users from the LDAP path typed into txt_ad.
 * btn_test_Click1 checks that path by searching it for one sAMAccountName. btn_imports_Click goes
 * through every person user object and inserts each account whose username is not yet in the
 * table, leaving existing rows unchanged.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data.SqlClient;
using System.DirectoryServices;


namespace Dotnet.Admin
{
    public partial class Imports_AD_Users2 : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_imports_Click(object sender, EventArgs e)
        {

            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand comm = new SqlCommand();
            DirectoryEntry entry = new DirectoryEntry(txt_ad.Text);
            
            DirectorySearcher search = new DirectorySearcher(entry);

            // Requiring both objectClass user and objectCategory person leaves out computer
            // accounts, which also carry objectClass user.
            search.Filter = "(&(objectClass=user)(objectCategory=person)(|(samaccountname=*)))";
            // A nonzero PageSize makes FindAll use a paged search, so results past the server's
            // per-query limit still come back, 1000 per page.
            search.PageSize = 1000;

            SearchResult result = null;
            SearchResultCollection searchResultCollection = search.FindAll();


            conn.Open();

            comm.Connection = conn;
            for (int counter = searchResultCollection.Count, i = 0; i < counter; i++)
            {
                result = searchResultCollection[i];
                // The insert runs only when no row has this username, so running the import again
                // adds new accounts without duplicating or overwriting older ones.
                comm.CommandText = @" 
                    if(not exists( select * from users_users where username=@username ))
                    begin
                    INSERT INTO users_users(username,displayname,email,Department,tel,mobile)
                        values(@username,@displayname,@email,@Department,@tel,@mobile) 
                    end 
                ";

         
                // If reading or inserting an entry throws, for example because it has no
                // sAMAccountName value, that entry is skipped and the loop goes on.
                try {   
                comm.Parameters.Clear();
                comm.Parameters.AddWithValue("@username", result.Properties["sAMAccountname"][0].ToString());
                comm.Parameters.AddWithValue("@displayname", ADHelper.Prop(result, "DisplayName"));
                comm.Parameters.AddWithValue("@email", ADHelper.Prop(result, "mail"));
                comm.Parameters.AddWithValue("@Department", ADHelper.Prop(result, "Department"));
                comm.Parameters.AddWithValue("@tel",ADHelper.Prop(result, "telephonenumber"));
                comm.Parameters.AddWithValue("@mobile", ADHelper.Prop(result, "mobile"));
               
                comm.ExecuteNonQuery();
                }catch{}
               

            }

            conn.Close();

          

            Helper.Result(this, "操作完成");

        }

       

        protected void btn_test_Click1(object sender, EventArgs e)
        {

            DirectoryEntry entry = new DirectoryEntry(txt_ad.Text);
            DirectorySearcher search = new DirectorySearcher(entry);
            // The typed name is escaped so that LDAP filter characters such as * or ( are matched
            // literally instead of acting as wildcards or grouping.
            search.Filter = "(&(objectClass=user)(objectCategory=person)(|(samaccountname=" + EscapeLdapFilter(txt_username.Text) + ")))";

            SearchResult result = null ;
            try { 
                result = search.FindOne();
            }
             catch { }

          
            if (result == null)
            {
                Helper.Result(this, "很遗憾，操作失败");
            }
            else
            {
                Helper.Result(this, "恭喜你测试成功，请单击导入数据");
            }


        }

        private static string EscapeLdapFilter(string value)
        {
            // Each special character becomes a backslash plus its two hex digits. The backslash is
            // replaced first so the backslashes added later are not escaped again, for example
            // a(b* becomes a\28b\2a.
            return (value ?? "").Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }
    }
}
