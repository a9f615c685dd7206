/*
 * Drives the public voting pages through a client that keeps cookies: the theme redirect, vote
 * listings, single-candidate polls keyed by cookie, IP, login name, staff number or machine name,
 * and date limits. It also covers multi-candidate polls with an image code, the IP block list,
 * repeat limits, and the intro and result pages. The Poll helper loads the poll page, fetches and
 * reads the code image with the same client, and then posts. Most checks compare alert text or SQL
 * reads from the shared site fixture.
 */
using System.Net;
using Xunit;

[Collection("site")]
public class VotingTests(SiteFixture site)
{
    [Fact]
    public void DefaultGoesToTheThemeOfTheVote()
    {
        var (_, two) = site.NewVote("风格二", theme: 2);
        var (_, one) = site.NewVote("风格一", theme: 1);
        var c = new Client(site);
        // With a sid, the page redirects to that vote's theme page. Without one, the test expects
        // the vote created last.
        Assert.EndsWith("/Vote/Vote/votes_2.aspx?sid=" + two, c.Get("/Vote/Vote/_default.aspx?sid=" + two).Url);
        Assert.EndsWith("/Vote/Vote/votes_1.aspx?sid=" + one, c.Get("/Vote/Vote/_default.aspx").Url);
    }

    [Fact]
    public void SingleChoicePagesShowVoteAndCandidates()
    {
        var (_, sid) = site.NewVote("单选投票", start: "2026-01-01", end: "2030-12-31");
        var ids = site.Candidates(sid, "赵甲", "钱乙");
        var c = new Client(site);
        var p = c.Get("/Vote/Vote/votes_0.aspx?sid=" + sid);
        Assert.Contains("<h1>单选投票</h1>", p.Html);
        Assert.Contains("第一条<br>第二条", p.Html);
        Assert.Contains("2026-01-01 至 2030-12-31", p.Html);
        // Candidates must be listed in the order they were inserted.
        Assert.True(p.Html.IndexOf("赵甲") < p.Html.IndexOf("钱乙"));
        // The ampersand appears HTML-escaped inside the link markup.
        Assert.Contains($"../poll_0.aspx?sid={sid}&amp;id={ids[1]}", p.Html);
        Assert.Contains($"../intro_0.aspx?sid={sid}&amp;id={ids[0]}", p.Html);
        // Anonymous visitors see a login prompt in the status element, while the signed-in admin
        // sees the management link.
        Assert.Contains("请登录", p.Value("status"));
        var admin = site.SignIn().Get("/Vote/Vote/votes_1.aspx?sid=" + sid);
        Assert.Contains("管理中心", admin.Value("status"));
        Assert.Contains("/uploads/s0.jpg", admin.Html);
    }

    [Fact]
    public void MultipleChoicePagesShowVotedPanelsOnceVoted()
    {
        var (_, sid) = site.NewVote("多选投票", counts: 2, theme: 2);
        site.Candidates(sid, "孙丙", "李丁", "周戊");
        var c = new Client(site);
        var p = c.Get("/Vote/Vote/votes_2.aspx?sid=" + sid);
        // The page shows one ids checkbox per candidate.
        Assert.Equal(3, p.Doc.DocumentNode.SelectNodes("//input[@name='ids']").Count);
        Assert.Contains("每人最多选 2 人", p.Html);
        Assert.NotNull(p.Node("btn_vote"));
        // The hasvote_{sid} cookie alone is enough to switch the page to the already-voted panel
        // without btn_vote.
        c.Cookies.Add(new Cookie("hasvote_" + sid, "1", "/", "127.0.0.1"));
        var voted = c.Get("/Vote/Vote/votes_2.aspx?sid=" + sid);
        Assert.Null(voted.Node("btn_vote"));
        Assert.Contains("您已经投过票了", voted.Html);
    }

    static Dictionary<string, string> Pick(long id) => new() { ["staffs"] = id.ToString() };

    [Fact]
    public void PollCountsCookieAndIpVotes()
    {
        var (_, sid) = site.NewVote("Cookie投票", counts: 1);
        var ids = site.Candidates(sid, "甲", "乙");
        var c = new Client(site);
        // Cookie mode with counts 1 lets one vote through per client, and the second try must be
        // refused.
        string url = $"/Vote/poll_0.aspx?sid={sid}&id={ids[1]}";
        Assert.Equal("投票成功", c.Post(url, "pollBtn").Alert);
        Assert.Equal(1, site.Count($"select polling from vote_candidate where id={ids[1]}"));
        // A vote in cookie mode is stored with a key that ends in _sid_{sid}.
        Assert.Equal(1, site.Count($"select count(*) from vote_votingdetail where sid={sid} and candidateid={ids[1]} and votekey like '%_sid_{sid}'"));
        Assert.Equal("在24小时内，该账户已经达到投票的限制，无法继续投票", c.Post(url, "pollBtn").Alert);

        var (_, ipSid) = site.NewVote("IP投票", voteby: "votebyip", counts: 5, maxperperson: 1);
        var ipIds = site.Candidates(ipSid, "丙");
        string ipUrl = $"/Vote/poll_0.aspx?sid={ipSid}&id={ipIds[0]}";
        Assert.Equal("投票成功", c.Post(ipUrl, "pollBtn").Alert);
        Assert.Equal("同一候选人，最多只能够投1票", new Client(site).Post(ipUrl, "pollBtn").Alert);
        Assert.Equal("127.0.0.1", site.Sql($"select votekey from vote_votingdetail where sid={ipSid}"));
    }

    [Fact]
    public void PollTakesAccountVotes()
    {
        var (_, sid) = site.NewVote("登录投票", voteby: "votebyloginname");
        var ids = site.Candidates(sid, "甲");
        string url = $"/Vote/poll_0.aspx?sid={sid}&id={ids[0]}";
        var anonymous = new Client(site).Get(url);
        // In login-name mode, an anonymous visit only gets an alert and no poll button.
        Assert.Equal("请先单击底部的登录按钮，登录后投票", anonymous.Alert);
        Assert.Null(anonymous.Node("pollBtn"));
        Assert.Equal("投票成功", site.SignIn().Post(url, "pollBtn").Alert);
        // The vote key is the admin's login name.
        Assert.Equal("admin", site.Sql($"select votekey from vote_votingdetail where sid={sid}"));

        var (_, staffSid) = site.NewVote("员工号投票", voteby: "votebyusername", counts: 1);
        var staffIds = site.Candidates(staffSid, "乙");
        // The stored password is the fixture's Hash of p100, and the page is posted the plain
        // text.
        site.Sql($"insert into vote_users(username,staffcode,dept,pwd) values('吴工','S100','生产部','{SiteFixture.Hash("p100")}')");
        site.Sql($"insert into vote_subjects_users(uid,sid) values((select max(id) from vote_users),{staffSid})");
        string staffUrl = $"/Vote/poll_0.aspx?sid={staffSid}&id={staffIds[0]}";
        var c = new Client(site);
        // label1 carries the staff code and label2 the password.
        Assert.Equal("密码错误或者无投票权", c.Post(staffUrl, "pollBtn", new() { ["txt_label1value"] = "S100", ["txt_label2value"] = "wrong" }).Alert);
        Assert.Equal("投票成功", c.Post(staffUrl, "pollBtn", new() { ["txt_label1value"] = "S100", ["txt_label2value"] = "p100" }).Alert);
        Assert.Equal("吴工|S100|生产部", site.Sql($"select username||'|'||staffcode||'|'||dept from vote_votingdetail where sid={staffSid}"));
        Assert.Equal("该账户已经达到投票的限制，无法继续投票", c.Post(staffUrl, "pollBtn", new() { ["txt_label1value"] = "S100", ["txt_label2value"] = "p100" }).Alert);

        var (_, pcSid) = site.NewVote("机器名投票", voteby: "votebypcname");
        var pcIds = site.Candidates(pcSid, "丙");
        // In machine-name mode, the page fills txt_label1value itself, and that value becomes the
        // vote key.
        var pc = c.Get($"/Vote/poll_0.aspx?sid={pcSid}&id={pcIds[0]}");
        Assert.Equal("投票成功", c.Post(pc, "pollBtn").Alert);
        Assert.Equal(pc.Value("txt_label1value"), site.Sql($"select votekey from vote_votingdetail where sid={pcSid}"));
    }

    [Fact]
    public void PollRefusesVotesOutsideTheirDates()
    {
        // One vote starts three days from now and the other ended three days ago; both poll pages
        // must alert and offer no button.
        var (_, early) = site.NewVote("未开始", start: DateTime.Now.AddDays(3).ToString("yyyy-MM-dd"));
        var (_, late) = site.NewVote("已结束", end: DateTime.Now.AddDays(-3).ToString("yyyy-MM-dd"));
        var c = new Client(site);
        var p = c.Get($"/Vote/poll_0.aspx?sid={early}&id={site.Candidates(early, "甲")[0]}");
        Assert.Equal("投票还未开始", p.Alert);
        Assert.Null(p.Node("pollBtn"));
        Assert.Equal("投票已经结束", c.Get($"/Vote/poll_0.aspx?sid={late}&id={site.Candidates(late, "乙")[0]}").Alert);
    }

    /// <summary>
    /// Each entry is a 3-by-5 pattern read row by row, and a digit is the index of the entry it
    /// matches.
    /// </summary>
    static readonly string[] Digits = ["111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001", "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111"];

    /// <summary>Reads the four digits of the verification-code image, as a person reads them.</summary>
    static string ReadCode(byte[] bmp)
    {
        // Reads the standard BMP header: pixel data offset at 10, width at 18, height at 22, and
        // bits per pixel at 28, turned into bytes.
        int off = BitConverter.ToInt32(bmp, 10), w = BitConverter.ToInt32(bmp, 18), h = BitConverter.ToInt32(bmp, 22), bpp = BitConverter.ToInt16(bmp, 28) / 8;
        // Rows are padded to a multiple of four bytes; for example, width 77 at 3 bytes gives 231,
        // which rounds up to 232.
        int stride = (w * bpp + 3) / 4 * 4;
        // A positive height means rows are stored bottom-up, so y is flipped. Only the first
        // channel byte is tested for darkness.
        bool Dark(int x, int y) => bmp[off + (h > 0 ? h - 1 - y : y) * stride + x * bpp] < 128;
        // Digit i starts at x = 5 + 18i. Cell c sits in column c%3 and row c/3, each 4 pixels, and
        // is sampled 2 pixels in; for example, digit 1, cell 4 samples (29, 11). A pattern with no
        // match gives -1.
        return string.Concat(Enumerable.Range(0, 4).Select(i => Array.IndexOf(Digits, string.Concat(Enumerable.Range(0, 15).Select(c => Dark(5 + i * 18 + c % 3 * 4 + 2, 5 + c / 3 * 4 + 2) ? '1' : '0')))));
    }

    Page Poll(Client c, long sid, long[] ids, string code = null)
    {
        // Candidate ids are joined with an encoded semicolon.
        var p = c.Get($"/Vote/Vote/Multi_Poll.aspx?sid={sid}&ids={string.Join("%3b", ids)}");
        // The image comes from the same client after the page load, so it is fetched with that
        // client's cookies.
        string real = ReadCode(c.Bytes("/Vote/Vote/GetCode.ashx"));
        // A given code replaces the one read from the image, which tests the wrong-code path.
        return c.Post(p, "pollBtn", new() { ["VerifyCode"] = code ?? real });
    }

    [Fact]
    public void MultiPollChecksCodeBlockAndRepeats()
    {
        var (_, sid) = site.NewVote("多选计票", counts: 2, maxperperson: 24, theme: 2);
        var ids = site.Candidates(sid, "甲", "乙", "丙");
        var c = new Client(site);
        // "0000x" cannot equal a reading made only of digits.
        Assert.Equal("验证码错误，请单击验证码重新输入", Poll(c, sid, ids[..2], "0000x").Alert);
        Assert.Equal("投票成功", Poll(c, sid, ids[..2]).Alert);
        // Only the first two candidates receive a vote.
        Assert.Equal("1|1|0", site.Sql($"select group_concat(polling,'|') from (select polling from vote_candidate where sid={sid} order by id)"));
        var again = c.Get($"/Vote/Vote/Multi_Poll.aspx?sid={sid}&ids={ids[2]}");
        // The repeat is refused when the page loads, before any post.
        Assert.Equal("24小时只能投一次，您已经投过了", again.Alert);
        Assert.Null(again.Node("pollBtn"));
        Assert.Contains("您已经投过票了", c.Get("/Vote/Vote/votes_2.aspx?sid=" + sid).Html);

        // The block row is removed in finally so that other tests sharing the site database can
        // still vote from this IP.
        site.Sql("insert into vote_ip_block(ip) values('127.0.0.1')");
        try { Assert.Equal("系统检测到该IP投票异常，已经暂停该IP进行投票", Poll(new Client(site), sid, ids[2..]).Alert); }
        finally { site.Sql("delete from vote_ip_block where ip='127.0.0.1'"); }

        var (_, ipSid) = site.NewVote("IP多选", voteby: "votebyip", counts: 2, maxperperson: 60, theme: 2);
        var ipIds = site.Candidates(ipSid, "丁");
        Assert.Equal("投票成功", Poll(new Client(site), ipSid, ipIds).Alert);
        // The vote moves 90 minutes earlier, which keeps it inside the 60-hour window, so the
        // repeat must still be refused.
        site.Sql($"update vote_votingdetail set votedate=strftime('%Y-%m-%d %H:%M:%f', votedate, '-90 minutes') where sid={ipSid}");
        Assert.Equal("该IP已经进行投票，60小时只能投一次。!", Poll(new Client(site), ipSid, ipIds).Alert);
    }

    [Fact]
    public void IntroAndResultShowCandidates()
    {
        var (_, sid) = site.NewVote("结果投票");
        var ids = site.Candidates(sid, "冯一", "陈二");
        // Giving the second candidate 5 votes must place it first on the result page.
        site.Sql($"update vote_candidate set polling=5 where id={ids[1]}");
        var c = new Client(site);
        var intro = c.Get($"/Vote/intro_0.aspx?sid={sid}&id={ids[0]}");
        Assert.Contains("<h1>冯一</h1>", intro.Html);
        Assert.Contains("<p>冯一的介绍</p>", intro.Html);
        Assert.Contains("/uploads/b0.jpg", intro.Html);
        // The result page without a sid is expected to show the same, most recent vote.
        foreach (var result in new[] { c.Get("/Vote/result_0.aspx?sid=" + sid), c.Get("/Vote/result_0.aspx") })
        {
            Assert.Contains("<h1>结果投票</h1>", result.Html);
            Assert.Matches(@"<title>\s*结果投票\s*</title>", result.Html);
            Assert.True(result.Html.IndexOf("陈二") < result.Html.IndexOf("冯一"));
        }
    }
}
