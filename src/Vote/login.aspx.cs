/*
 * Signs users in with forms authentication: the trimmed username and the Helper.Encrypt form of
 * the password must match a users_users row, and the stored username becomes a session-only auth
 * cookie. Logout drops the cookie and goes back to login.aspx.
 */
using System;
using System.Data.SqlClient;
using System.Web.Security;
using System.Web.UI.WebControls;

namespace Vote
{
    /// <summary>
    /// 登录：用户名和密码（Helper.Encrypt）与 users_users 相符即登录
    /// </summary>
    public class Login : System.Web.UI.Page
    {
        protected TextBox txt_username;
        protected TextBox txt_password;
        protected Button btn_login;

        protected void btn_login_Click(object sender, EventArgs e)
        {
            object username = DBHelper.Instance.ExeScalar(" select username from users_users where username=@username and password=@password ",
                new SqlParameter[] { new SqlParameter("@username", txt_username.Text.Trim()), new SqlParameter("@password", Helper.Encrypt(txt_password.Text)) });
            if (username == null)
            {
                Helper.Result(this, "用户名或密码错误");
                return;
            }
            FormsAuthentication.SetAuthCookie(username.ToString(), false);
            string url = Request.QueryString["ReturnUrl"] + "";
            Response.Redirect(url.StartsWith("/") && !url.StartsWith("//") ? url : "Admin/Default.aspx");
        }
    }

    /// <summary>
    /// 退出登录
    /// </summary>
    public class Logout : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            FormsAuthentication.SignOut();
            Response.Redirect("login.aspx");
        }
    }
}
