/*
 * Imports users directly from a directory path typed in by the administrator. The test button
 * looks up a single account by sAMAccountName to confirm that the path works. The import lists
 * every person-type user object and inserts each username not yet present in users_users, together
 * with display name, mail, department and phone. Unlike Imports_AD_Users, existing rows are left
 * unchanged.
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
    public partial class Imports_AD_Users2 : AdmBase
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void btn_imports_Click(object sender, EventArgs e)
        {
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmdupd = new SqlCommand();


            // The text box value is used directly as the DirectoryEntry path.
            DirectoryEntry entry = new DirectoryEntry(txt_ad.Text);
            DirectorySearcher ds = new DirectorySearcher(entry);

            // Filter for user data:OK for Windows 2000
            ds.Filter = "(&(objectClass=user)(objectCategory=person)(|(samaccountname=*)))";
            // A non-zero PageSize turns on paged searching, so results beyond the server's size
            // limit are returned in pages of 1000.
            ds.PageSize = 1000;

            SearchResult result = null;

            SearchResultCollection src = ds.FindAll();

            conn.Open();

            cmdupd.Connection = conn;
            // m holds Count so that it is read only once.
            for (int i = 0, m = src.Count; i < m; i++)
            {
                result = src[i];
                // Only missing usernames are inserted; existing rows keep their current values.
                cmdupd.CommandText = @" 
                    if(not exists( select * from users_users where username=@username ))
                    begin
                    INSERT INTO users_users(username,displayname,email,Department,tel)
                        values(@username,@displayname,@email,@Department,@tel) 
                    end 
                ";
                // A failure on one entry, such as a missing sAMAccountName making [0] throw or a
                // database error, is swallowed, and the loop moves on to the next entry.
                try
                {
                    // Clearing comes first because the command carries the previous entry's
                    // parameters.
                    cmdupd.Parameters.Clear();
                    cmdupd.Parameters.AddWithValue("@username", result.Properties["sAMAccountname"][0].ToString());
                    cmdupd.Parameters.AddWithValue("@displayname", ADHelper.Prop(result, "DisplayName"));
                    cmdupd.Parameters.AddWithValue("@email", ADHelper.Prop(result, "mail"));
                    cmdupd.Parameters.AddWithValue("@Department", ADHelper.Prop(result, "Department"));
                    cmdupd.Parameters.AddWithValue("@tel", ADHelper.Prop(result, "telephonenumber"));

                    cmdupd.ExecuteNonQuery();
                }
                catch
                {

                }
                
            }
            conn.Close();
            Helper.Result(this, "操作完成");

        }

        protected void btn_test_Click1(object sender, EventArgs e)
        {
            DirectoryEntry entry = new DirectoryEntry(txt_ad.Text);
            DirectorySearcher ds = new DirectorySearcher(entry);

            // Filter for user data:OK for Windows 2000
            string username = txt_username.Text.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
            // The username has backslash, *, (, ) and NUL replaced with the LDAP filter escapes
            // \5c, \2a, \28, \29 and \00, backslash first so the added backslashes are not escaped
            // again; for example a(b becomes a\28b and * no longer acts as a wildcard.
            ds.Filter = "(&(objectClass=user)(objectCategory=person)(|(samaccountname=" + username + ")))";

            SearchResult result = null;
            try
            {
                // A bad path or unreachable server throws here; the throw is swallowed, so result
                // stays null and the failure message is shown.
                result = ds.FindOne();
            }
            catch { }

            // A null result covers both "no such account" and a failed search.
            if (result == null)
            {
                Helper.Result(this, "很遗憾，操作失败");
            }
            else
            {
                Helper.Result(this, "恭喜你测试成功，请单击导入数据");
            }
        }


    }
}
