/*
 * Runs the four maintenance buttons of Setting_Tool.aspx in one signed-in session and checks each
 * effect on disk or in the database. In turn it clears temp files, writes a backup that opens as
 * SQLite but cannot be downloaded, empties vote data while keeping accounts, and recreates a
 * dropped table.
 */
using Xunit;

[Collection("site")]
public class SettingToolTests(SiteFixture site)
{
    const string Page = "/Helpdesk/Admin/Setting_Tool.aspx";

    [Fact]
    public void ToolsClearBackUpEmptyAndInstall()
    {
        var c = site.SignIn();
        // A file placed in the site's temp folder gives btn_clear something to remove.
        string temp = Path.Combine(site.SiteDir, "temp", "old.txt");
        File.WriteAllText(temp, "x");
        Assert.Equal("操作成功", c.Post(Page, "btn_clear").Alert);
        Assert.False(File.Exists(temp));

        Assert.StartsWith("操作成功", c.Post(Page, "btn_back").Alert);
        // Single also asserts that this fixture's backup folder holds exactly one backup.
        var backup = Directory.GetFiles(Path.Combine(site.SiteDir, "Helpdesk", "dbback"), "vote_*.bak").Single();
        // A failing status makes GetByteArrayAsync throw, and .Result wraps that in
        // AggregateException, so this asserts the backup cannot be fetched over HTTP.
        Assert.Throws<AggregateException>(() => c.Bytes("/Helpdesk/dbback/" + Path.GetFileName(backup))); // not served
        using (var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + backup))
        {
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = "select username from users_users";
            Assert.Equal("admin", cmd.ExecuteScalar());
        }

        site.Sql("insert into vote_category(name,orderid) values('tool test',1)");
        c.Post(Page, "btn_del");
        Assert.Equal(0, site.Count("select count(*) from vote_category"));
        Assert.Equal(1, site.Count("select count(*) from users_users where username='admin'"));

        // Dropping the table gives btn_install something it must create again.
        site.Sql("drop table vote_ip_block");
        Assert.Equal("操作成功", c.Post(Page, "btn_install").Alert);
        Assert.Equal(1, site.Count("select count(*) from sqlite_master where name='vote_ip_block'"));
    }
}
