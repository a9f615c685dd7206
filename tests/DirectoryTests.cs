/*
 * Runs one directory-import scenario for two site areas, each with its own second import page.
 * Users and departments are imported first; then the second page tests an LDAP path with a known
 * and an unknown user and imports again. Rows are reset with direct SQL beforehand so that results
 * can be compared as concatenated strings.
 */
using Xunit;

[Collection("site")]
public class DirectoryTests(SiteFixture site)
{
    void Imports(string area, string users2)
    {
        site.Sql("delete from users_users where username in ('zhangsan','lisi','printer'); delete from users_dept where catname in ('研发部','市场部')");
        // lisi is seeded with an old department and name so the import has to update that row; the
        // expected count of 1 shows that no duplicate is added.
        site.Sql("insert into users_users(username,department,displayname) values('lisi','旧部门','旧名')");
        var c = site.SignIn();
        Assert.StartsWith("操作成功", c.Post($"/{area}/Admin/Imports_AD_Users.aspx", "btn_import").Alert);
        Assert.Equal("张三|研发部|zhangsan@example.org|010-1000|010-1001|201|北京|工程师|示例公司", site.Sql("select displayname||'|'||department||'|'||email||'|'||tel||'|'||fax||'|'||office||'|'||city||'|'||title||'|'||company from users_users where username='zhangsan'"));
        Assert.Equal("李四|市场部|1", site.Sql("select displayname||'|'||department||'|'||count(*) from users_users where username='lisi'"));
        Assert.Equal(0, site.Count("select count(*) from users_users where username='printer'"));
        Assert.StartsWith("操作成功", c.Post($"/{area}/Admin/Imports_AD_Dept.aspx", "btn_import").Alert);
        Assert.Equal("市场部,研发部", site.Sql("select group_concat(catname) from (select catname from users_dept where catname in ('研发部','市场部') order by catname)"));

        string path = $"LDAP://127.0.0.1:{site.LdapPort}/dc=example,dc=org";
        Assert.Equal("恭喜你测试成功，请单击导入数据", c.Post(users2, "btn_test", new() { ["txt_ad"] = path, ["txt_username"] = "lisi" }).Alert);
        Assert.Equal("很遗憾，操作失败", c.Post(users2, "btn_test", new() { ["txt_ad"] = path, ["txt_username"] = "nobody" }).Alert);
        // zhangsan and wangwu are removed so the second import must recreate them; wangwu is
        // expected to come back with an empty email.
        site.Sql("delete from users_users where username in ('zhangsan','wangwu')");
        Assert.Equal("操作完成", c.Post(users2, "btn_imports", new() { ["txt_ad"] = path }).Alert);
        Assert.Equal("张三|研发部|010-1000", site.Sql("select displayname||'|'||department||'|'||tel from users_users where username='zhangsan'"));
        Assert.Equal("王五|研发部|", site.Sql("select displayname||'|'||department||'|'||email from users_users where username='wangwu'"));
    }

    [Fact]
    public void VoteAreaImportsUsersAndDepartments() => Imports("Vote", "/Vote/Admin/Imports_AD_Users2.aspx");

    [Fact]
    public void UsersAreaImportsUsersAndDepartments() => Imports("Dotnet", "/Dotnet/Admin/imports_ad_users2.aspx");
}
