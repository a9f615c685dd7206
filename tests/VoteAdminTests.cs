/*
 * Covers the vote admin pages: home and about, categories, vote lists and the current vote, adding
 * and editing votes, candidates, IP blocking and moving users between departments. Each test seeds
 * rows with SiteFixture.Sql or NewVote, drives the pages with a signed-in Client, and reads the
 * stored values back. Because the database is shared, tests find their rows by unique names or by
 * ids read after insert.
 */
using Xunit;

[Collection("site")]
public class VoteAdminTests(SiteFixture site)
{
    [Fact]
    public void HomeShowsVersionAndSitePath()
    {
        var c = site.SignIn();
        var home = c.Get("/Vote/Admin/Default.aspx");
        Assert.Matches(@"^\d+\.\d+\.\d+\.\d+$", home.Value("lt_copyright"));
        // The site path shown must be inside this fixture's copy of src/.
        Assert.StartsWith(site.SiteDir, home.Value("lb_path"));
        Assert.Equal("关于", c.Get("/Vote/Admin/About_Intro.aspx").Value("lbl_current_page_name"));
    }

    [Fact]
    public void CategoriesAreAddedReorderedAndDeleted()
    {
        var c = site.SignIn();
        var p = c.Post("/Vote/Admin/Vote_Category.aspx", "btn_add", new() { ["txt_catname"] = "年度评优", ["txt_orderid"] = "5" });
        long id = site.Count("select id from vote_category where name='年度评优'");
        // RowField finds the full name of this category's order box, so only its order becomes 9.
        p = c.Post(p, "lb_update_order", new() { [p.RowField("年度评优", "txt_orderid")] = "9" });
        Assert.Equal("更新成功", p.Alert);
        Assert.Equal(9, site.Count($"select orderid from vote_category where id={id}"));
        p = c.Post(c.Get("/Vote/Admin/Vote_Category.aspx"), "lb_delete", new() { ["hf_ids"] = id.ToString() });
        Assert.DoesNotContain("年度评优", p.Html);
        Assert.Equal(0, site.Count($"select count(*) from vote_category where id={id}"));
    }

    [Fact]
    public void VotesAreListedFilteredStarredAndDeleted()
    {
        var (cat, sid) = site.NewVote("列表测试甲");
        // Two more votes that are not current; Women''s Day is doubled for SQL and stored as
        // Women's Day.
        site.Sql("insert into vote_subject(votename,catid,iscurrent) values('列表测试乙',0,0); insert into vote_subject(votename,catid,iscurrent) values('Women''s Day',0,0)");
        var c = site.SignIn();
        var p = c.Get("/Vote/Admin/Vote_Lists.aspx");
        Assert.Contains("列表测试甲", p.Html);
        Assert.Contains("列表测试乙", p.Html);
        // Picking the category in DropDownList1 posts back and filters the grid to that category's
        // votes.
        var byCat = c.Post(p, "DropDownList1", new() { ["DropDownList1"] = cat.ToString() }).Node("GridView1").InnerText;
        Assert.Contains("列表测试甲", byCat);
        Assert.DoesNotContain("列表测试乙", byCat);
        Assert.DoesNotContain("列表测试甲", c.Post(p, "btn_search", new() { ["txt_key"] = "测试乙" }).Node("GridView1").InnerText);
        // A search key with an apostrophe must still find its vote.
        Assert.Contains("Women's Day", c.Post(p, "btn_search", new() { ["txt_key"] = "Women's Day" }).Node("GridView1").InnerText);
        // The current vote's row shows the onCorrect image.
        Assert.Contains("images/onCorrect.gif", p.Doc.DocumentNode.SelectSingleNode("//tr[contains(., '列表测试甲')]").OuterHtml);
        long other = site.Count("select id from vote_subject where votename='列表测试乙'");
        // Clicks the image button in 列表测试乙's row, which must make that vote current and clear the
        // previous one.
        p = c.Post(p, p.RowField("列表测试乙", "ImageButton1"));
        Assert.Equal(1, site.Count($"select iscurrent from vote_subject where id={other}"));
        Assert.Equal(0, site.Count($"select iscurrent from vote_subject where id={sid}"));
        Assert.Contains("images/onCorrect.gif", p.Doc.DocumentNode.SelectSingleNode("//tr[contains(., '列表测试乙')]").OuterHtml);
        Assert.Contains("images/star-off.gif", p.Doc.DocumentNode.SelectSingleNode("//tr[contains(., '列表测试甲')]").OuterHtml);
        c.Post(p, "lb_delete", new() { ["hf_ids"] = other.ToString() });
        Assert.Equal(0, site.Count($"select count(*) from vote_subject where id={other}"));
    }

    [Fact]
    public void VoteIsAddedAndEdited()
    {
        site.Sql("insert into vote_category(name,orderid) values('新增投票分类',0)");
        long cat = site.Count("select max(id) from vote_category");
        var c = site.SignIn();
        // An empty txt_start and a date-only txt_end test how dates are stored; see the expected
        // text below.
        var p = c.Post("/Vote/Admin/vote_addnew.aspx", "btn_add", new()
        {
            ["txt_votename"] = "最佳员工", ["ddl_category"] = cat.ToString(), ["txt_start"] = "", ["txt_end"] = "2030-01-31",
            ["rbl_voteby"] = "votebyip", ["txt_counts"] = "3", ["txt_timeduring"] = "12", ["txt_law"] = "每人三票", ["rbl_theme"] = "2",
        });
        Assert.Equal("操作成功", p.Alert);
        Assert.Contains("Vote_Lists.aspx", p.Html);
        long id = site.Count("select id from vote_subject where votename='最佳员工'");
        // The empty start is stored as 1900-01-01 00:00:00.000, txt_end gains a midnight time, and
        // txt_timeduring 12 lands in maxperperson.
        Assert.Equal("1900-01-01 00:00:00.000|2030-01-31 00:00:00.000|votebyip|3|12|2|每人三票",
            site.Sql($"select starttime||'|'||endtime||'|'||voteby||'|'||counts||'|'||maxperperson||'|'||theme||'|'||law from vote_subject where id={id}"));
        var edit = c.Get("/Vote/Admin/vote_addnew.aspx?id=" + id);
        Assert.Equal("最佳员工", edit.Value("txt_votename"));
        Assert.Equal("2030-01-31", edit.Value("txt_end"));
        // Fields not listed keep the values the edit page loaded, so only name, voteby and
        // maxperperson change.
        c.Post(edit, "btn_add", new() { ["txt_votename"] = "最佳员工2", ["rbl_voteby"] = "votebyusername", ["txt_maxperperson"] = "2" });
        Assert.Equal("最佳员工2|votebyusername|2", site.Sql($"select votename||'|'||voteby||'|'||maxperperson from vote_subject where id={id}"));
    }

    [Fact]
    public void CandidatesAreOrderedCountedAndDeleted()
    {
        var (_, sid) = site.NewVote("候选人列表");
        site.Sql($"insert into vote_candidate(sid,username,orderid) values({sid},'张一',1); insert into vote_candidate(sid,username,orderid) values({sid},'李二',2)");
        var c = site.SignIn();
        var p = c.Get("/Vote/Admin/Vote_Candidate_Lists.aspx");
        Assert.Contains("张一", p.Html);
        // RowField picks 张一's order box; 李二's polling box is changed the same way on the next
        // post.
        p = c.Post(p, "lb_update_order", new() { [p.RowField("张一", "txt_orderid")] = "7" });
        Assert.Equal("更新成功", p.Alert);
        p = c.Post(p, "lb_polling", new() { [p.RowField("李二", "txt_polling")] = "42" });
        Assert.Equal("7|42", site.Sql($"select (select orderid from vote_candidate where username='张一' and sid={sid})||'|'||(select polling from vote_candidate where username='李二' and sid={sid})"));
        long id = site.Count($"select id from vote_candidate where username='张一' and sid={sid}");
        p = c.Post(p, "lb_delete", new() { ["hf_ids"] = id.ToString() });
        Assert.DoesNotContain("张一", p.Html);
        Assert.Equal(1, site.Count($"select count(*) from vote_candidate where sid={sid}"));
    }

    [Fact]
    public void CandidateIsAddedRefusedTwiceEditedAndDeleted()
    {
        var (_, sid) = site.NewVote("候选人维护");
        site.Sql("insert into users_dept(catname,orderid) values('研发部',1)");
        var c = site.SignIn();
        c.Get($"/Vote/poll_0.aspx?sid={sid}&id={site.Candidates(sid, "赵六")[0]}");
        var p = c.Get("/Vote/Admin/Vote_Candidate_Add.aspx");
        // The department list on the add page must include the department inserted above.
        Assert.NotNull(p.Doc.DocumentNode.SelectSingleNode("//select[@id='pop_dept']/option[@value='研发部']"));
        Assert.Equal("textarea", p.Node("intro_content").Name);
        Assert.Contains("SimpleUploadFile.aspx", p.Node("intro_pnlmodule").InnerHtml);
        var fields = new Dictionary<string, string> { ["username"] = "王五", ["staffcode"] = "A001", ["dept"] = "研发部", ["content"] = "<p>十年老员工</p>", ["orderid"] = "3" };
        // Adding the same candidate a second time, from a fresh page, must be refused with a
        // different alert.
        Assert.Equal("操作成功,您可以继续添加候选人", c.Post(p, "createBTN", fields).Alert);
        Assert.Equal("用户名已经存在", c.Post(c.Get("/Vote/Admin/Vote_Candidate_Add.aspx"), "createBTN", fields).Alert);
        long id = site.Count($"select id from vote_candidate where username='王五' and sid={sid}");
        // The new candidate must appear in the staffs list of the public poll page.
        Assert.Contains("王五", c.Get($"/Vote/poll_0.aspx?sid={sid}&id={id}").Node("staffs").InnerText);
        Assert.Equal("A001|研发部|<p>十年老员工</p>|3", site.Sql($"select staffcode||'|'||dept||'|'||intro||'|'||orderid from vote_candidate where id={id}"));
        var edit = c.Get("/Vote/Admin/Vote_Candidate_Add.aspx?id=" + id);
        // The intro HTML comes back as the textarea's text.
        Assert.Equal("<p>十年老员工</p>", edit.Value("intro_content"));
        Assert.Equal("操作成功", c.Post(edit, "updateBTN", new() { ["staffcode"] = "A002" }).Alert);
        Assert.Equal("A002", site.Sql($"select staffcode from vote_candidate where id={id}"));
        // cancelBTN on an existing candidate deletes it, as the count below shows.
        c.Post(c.Get("/Vote/Admin/Vote_Candidate_Add.aspx?id=" + id), "cancelBTN");
        Assert.Equal(0, site.Count($"select count(*) from vote_candidate where id={id}"));
    }

    [Fact]
    public void IpIsBlockedAndListed()
    {
        var c = site.SignIn();
        var p = c.Post("/Vote/Admin/ip_block.aspx", "Button1", new() { ["txt_ip"] = "10.9.8.7" });
        Assert.Contains("10.9.8.7", p.Node("GridView1").InnerText);
        // The IP must be both shown in the grid and stored in vote_ip_block.
        Assert.Equal(1, site.Count("select count(*) from vote_ip_block where ip='10.9.8.7'"));
    }

    [Fact]
    public void UsersAreMovedToDepartment()
    {
        site.Sql("insert into users_dept(catname,orderid) values('市场部',2)");
        site.Sql("insert into users_users(username,department) values('batch1','旧部门'); insert into users_users(username,department) values('batch2','旧部门')");
        // group_concat joins the two uids with commas, the form the uids query string takes.
        string uids = site.Sql("select group_concat(uid) from users_users where username like 'batch%'").ToString();
        var c = site.SignIn();
        var p = c.Post("/Vote/Admin/EditUser_batch.aspx?uids=" + uids, "Button1", new() { ["ddl_dept"] = "市场部" });
        Assert.Equal("操作成功", p.Alert);
        // Both users must now be in the chosen department.
        Assert.Equal(2, site.Count("select count(*) from users_users where username like 'batch%' and department='市场部'"));
    }
}
