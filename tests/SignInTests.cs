/*
 * Checks sign-in through login.aspx with fresh clients. Correct credentials land on the admin home
 * and logout ends access. A wrong password raises an alert and grants no access. A user without
 * the administrators role is sent to deny.aspx.
 */
using Xunit;

[Collection("site")]
public class SignInTests(SiteFixture site)
{
    [Fact]
    public void AdminSignsInAndOut()
    {
        var c = new Client(site);
        var home = c.Post("/Vote/login.aspx", "btn_login", new() { ["txt_username"] = "admin", ["txt_password"] = "123456" });
        // Redirects are followed, so Url is the page shown after the login succeeds.
        Assert.EndsWith("/Vote/Admin/Default.aspx", home.Url);
        Assert.Equal("管理首页", home.Value("lbl_current_page_name"));
        var after = c.Get("/Vote/Logout.aspx");
        Assert.EndsWith("/Vote/login.aspx", after.Url);
        Assert.EndsWith("/Vote/deny.aspx", c.Get("/Vote/Admin/Default.aspx").Url);
    }

    [Fact]
    public void WrongPasswordIsRefused()
    {
        var c = new Client(site);
        var page = c.Post("/Vote/login.aspx", "btn_login", new() { ["txt_username"] = "admin", ["txt_password"] = "654321" });
        Assert.Equal("用户名或密码错误", page.Alert);
        Assert.EndsWith("/Vote/deny.aspx", c.Get("/Vote/Admin/Default.aspx").Url);
    }

    [Fact]
    public void UserWithoutAdministratorsRoleIsDenied()
    {
        // Stored in SiteFixture.Hash form so the password matches at login; no role row is added
        // for this user.
        site.Sql($"insert into users_users(username,password) values('clerk','{SiteFixture.Hash("123456")}')");
        var c = site.SignIn("clerk");
        Assert.EndsWith("/Helpdesk/deny.aspx", c.Get("/Helpdesk/Admin/Setting_Tool.aspx").Url);
    }
}
