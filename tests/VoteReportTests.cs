/*
 * Drives the admin reporting pages end to end through the shared site fixture. Each test seeds
 * vote tables with raw SQL, signs in, posts to an admin page and checks labels, grid text or
 * database rows. The tests cover assigning voters, vote totals over a date range, the
 * not-yet-voted report and the lookup from IP to province. The IP test writes a generated location
 * file into the app data folder before posting the button that fills in provinces.
 */
using System.Text;
using Xunit;

[Collection("site")]
public class VoteReportTests(SiteFixture site)
{
    [Fact]
    public void VoteUsersAreAddedByMovingThemRight()
    {
        var (_, sid) = site.NewVote("账户投票", voteby: "votebyusername");
        // The department literal escapes a single quote as two quotes, so the department filter
        // below is tested with a quote in its value.
        site.Sql("insert into vote_users(username,staffcode,dept,pwd) values('郑一','Z1','O''Neil组','1'); insert into vote_users(username,staffcode,dept,pwd) values('郑二','Z2','仓储部','2')");
        // Count is used here to read back the generated user ids, which the mover's right-hand
        // value needs.
        long z1 = site.Count("select id from vote_users where staffcode='Z1'"), z2 = site.Count("select id from vote_users where staffcode='Z2'");
        var c = site.SignIn();
        var add = c.Get("/Vote/Admin/Vote_addvoteuser.aspx?sid=" + sid);
        Assert.Contains("郑一", add.Node("BhMover1_leftlstbox").InnerText);
        // Filtering by the quoted department must leave only 郑一 in the left list.
        var byDept = c.Post(add, "ddl_dept", new() { ["ddl_dept"] = "O'Neil组" });
        Assert.DoesNotContain("郑二", byDept.Node("BhMover1_leftlstbox").InnerText);
        // The right-hand field is posted as name:id pairs separated by commas, with each name as
        // percent-encoded UTF-8.
        var right = new Dictionary<string, string> { ["BhMover1_right"] = $"%E9%83%91%E4%B8%80:{z1},%E9%83%91%E4%BA%8C:{z2}" };
        Assert.Contains("voteuserbysid.aspx?sid=" + sid, c.Post(add, "Close", right).Html);
        // The same pair is posted again from a fresh page, and the assignment count below must
        // still be 2, so repeats add no rows.
        c.Post(c.Get("/Vote/Admin/Vote_addvoteuser.aspx?sid=" + sid), "Close", right);
        Assert.Equal(2, site.Count($"select count(*) from vote_subjects_users where sid={sid}"));
        var list = c.Get("/Vote/Admin/voteuserbysid.aspx?sid=" + sid);
        Assert.Equal("账户投票", list.Value("lbl_votename"));
        Assert.Contains("郑二", list.Node("GridView1").InnerText);
        // The grid filter on the list page uses the same quoted department as the mover page.
        var filtered = c.Post(list, "ddl_dept", new() { ["ddl_dept"] = "O'Neil组" }).Node("GridView1").InnerText;
        Assert.Contains("郑一", filtered);
        Assert.DoesNotContain("郑二", filtered);
    }

    [Fact]
    public void VoteDataCountsVotesVotersAndTopIps()
    {
        var (_, sid) = site.NewVote("数据投票");
        // The timestamps use the millisecond format that the stored vote dates use, and the second
        // one is thirty days back.
        string today = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), old = DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd HH:mm:ss.fff");
        // Two identical k1 votes share one IP, k2 has its own IP, and the k3 vote is thirty days
        // old, so the default date range should leave it out.
        foreach (var (key, ip, date) in new[] { ("k1", "1.1.1.1", today), ("k1", "1.1.1.1", today), ("k2", "2.2.2.2", today), ("k3", "3.3.3.3", old) })
            site.Sql($"insert into vote_votingdetail(sid,candidateid,votekey,voteip,votedate) values({sid},1,'{key}','{ip}','{date}')");
        var c = site.SignIn();
        var p = c.Post("/Vote/Admin/Vote_Data.aspx", "Button1", new() { ["ddl_votesubject"] = sid.ToString() });
        // Without the old row there are three votes, and two distinct vote keys (k1 and k2) count
        // as people.
        Assert.Equal("3", p.Value("lbl_total"));
        Assert.Equal("2", p.Value("lbl_people"));
        var grid = p.Node("GridView1").InnerText;
        Assert.True(grid.IndexOf("1.1.1.1") < grid.IndexOf("2.2.2.2"));
        Assert.DoesNotContain("3.3.3.3", grid);
        // Moving the start date forty days back brings the old row in, so the total becomes 4.
        var all = c.Post(p, "Button1", new() { ["txt_dt1"] = DateTime.Now.AddDays(-40).ToString("yyyy-MM-dd") });
        Assert.Equal("4", all.Value("lbl_total"));
    }

    [Fact]
    public void ReportingCountsWhoHasNotVoted()
    {
        var (_, sid) = site.NewVote("报告投票", voteby: "votebyusername");
        foreach (var code in new[] { "R1", "R2", "R3" })
        {
            site.Sql($"insert into vote_users(username,staffcode,dept,pwd) values('员工{code}','{code}','报告部','x')");
            // max(id) picks the user inserted just before, so each staff member is assigned to the
            // vote as it is created.
            site.Sql($"insert into vote_subjects_users(uid,sid) values((select max(id) from vote_users),{sid})");
        }
        // R1 votes for two candidates, so the page should count 2 votes but only 1 voter.
        site.Sql($"insert into vote_votingdetail(sid,candidateid,votekey,votedate) values({sid},1,'R1','2026-12-01'); insert into vote_votingdetail(sid,candidateid,votekey,votedate) values({sid},2,'R1','2026-12-01')");
        var p = site.SignIn().Post("/Vote/Admin/Vote_Reporting.aspx", "ddl_votesubject", new() { ["ddl_votesubject"] = sid.ToString() });
        // The labels read votes, voters, assigned people and people who have not voted; the grid
        // lists only those who have not voted.
        Assert.Equal("2|1|3|2", string.Join("|", p.Value("lbl_total"), p.Value("lbl_people"), p.Value("lbl_totalpeople"), p.Value("lbl_unvotepeople")));
        var list = p.Node("GridView1").InnerText;
        Assert.Contains("员工R2", list);
        Assert.DoesNotContain("员工R1", list);
    }

    /// <summary>A small QQWry.dat: three ranges, one plain record, one in redirect mode 1, one in mode 2.</summary>
    static byte[] QQWry()
    {
        // The gb2312 encoding is only available after the code pages provider is registered.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var gbk = Encoding.GetEncoding("gb2312");
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // Writes a 24-bit little-endian integer, the width this format uses for offsets.
        void U24(int v) => w.Write(new[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16) });
        // Strings are stored as GBK bytes ending in a zero byte.
        void Z(string s) => w.Write(gbk.GetBytes(s + "\0"));
        // Eight placeholder header bytes are rewritten at the end, once the index position is
        // known.
        w.Write(0L);
        // These shared strings are written first so that the redirect records below can point back
        // to their offsets.
        int shanghai = (int)ms.Position; Z("上海市"); Z("移动");
        int tianjin = (int)ms.Position; Z("天津市");
        var index = new List<(uint, int)>();
        // Each record starts with the 4-byte end IP of its range, then the location; the index
        // keeps the range start and the record offset.
        index.Add((0x01000000, (int)ms.Position)); w.Write(0x010000FFu); Z("北京市"); Z("联通");
        // Mode byte 1 points to a spot where both strings are read, which gives "上海市 移动".
        index.Add((0x02000000, (int)ms.Position)); w.Write(0x020000FFu); w.Write((byte)1); U24(shanghai);
        // Mode byte 2 points only to the first string, and the second string "电信" follows inline.
        index.Add((0x03000000, (int)ms.Position)); w.Write(0x030000FFu); w.Write((byte)2); U24(tianjin); Z("电信");
        int first = (int)ms.Position;
        // Each index entry takes 7 bytes: a 4-byte start IP plus a 24-bit record offset.
        foreach (var (start, offset) in index) { w.Write(start); U24(offset); }
        ms.Position = 0;
        w.Write(first);
        // The header holds the offsets of the first and last index entries. With three 7-byte
        // entries, the last one starts at first + 14.
        w.Write(first + 14);
        return ms.ToArray();
    }

    [Fact]
    public void IpAnalysisFiltersPagesAndFindsProvinces()
    {
        var (_, sid) = site.NewVote("IP分析投票");
        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        foreach (var ip in new[] { "1.0.0.5", "2.0.0.9", "3.0.0.1", "9.9.9.9" })
            site.Sql($"insert into vote_votingdetail(sid,candidateid,votekey,voteip,votedate) values({sid},1,'{ip}','{ip}','{now}')");
        var c = site.SignIn();
        var p = c.Post("/Vote/Admin/ip_fx.aspx", "ddl_votesubject", new() { ["ddl_votesubject"] = sid.ToString() });
        // With the file removed, the page must refuse to generate provinces and show an alert
        // instead.
        File.Delete(site.AppData("qqwry.dat"));
        Assert.Equal("请先下载纯真IP数据库，然后将 qqwry.dat 复制到 app_data  目录下", c.Post(p, "btn_gen_pro").Alert);
        File.WriteAllBytes(site.AppData("qqwry.dat"), QQWry());
        Assert.Equal("生成成功，现在可以查看了", c.Post(p, "btn_gen_pro").Alert);
        Assert.Equal("北京市 联通|上海市 移动|天津市 电信|", site.Sql($"select group_concat(province,'|') from (select province from vote_votingdetail where sid={sid} order by voteip)"));
        var one = c.Post(p, "Button1", new() { ["txt_ip"] = "2.0.0" }).Node("gv_list").InnerText;
        Assert.Contains("上海市 移动", one);
        Assert.DoesNotContain("1.0.0.5", one);

        // Twenty-one more rows make 25 votes in total, so the list has to be paged.
        for (int i = 0; i < 21; i++) site.Sql($"insert into vote_votingdetail(sid,candidateid,votekey,voteip,votedate) values({sid},1,'k','5.5.5.{i}','{now}')");
        // This posts from the page without the IP filter, so every vote is listed.
        p = c.Post(p, "Button1");
        Assert.DoesNotContain("1.0.0.5", p.Node("gv_list").InnerText);
        var page2 = c.Post(p, "2");
        Assert.Contains("1.0.0.5", page2.Node("gv_list").InnerText);
    }
}
