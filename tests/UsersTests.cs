/*
 * Drives the user, role and department admin pages over HTTP and checks the results in the
 * database. Test data goes in through SiteFixture.Sql and the local User helper. Pages are loaded
 * with Client.Get and submitted with Client.Post naming the clicked control, and effects are read
 * back with Count or Sql. All tests share one site and database, so each uses its own user,
 * department and role names.
 */
using System.Text;
using Xunit;

[Collection("site")]
public class UsersTests(SiteFixture site)
{
    /// <summary>
    /// Adds a department through the page rather than by SQL, so the department list the other
    /// pages read includes it.
    /// </summary>
    static void AddDept(Client c, string name) => c.Post("/Dotnet/Admin/Users_Dept.aspx", "btn_add", new() { ["txt_catname"] = name, ["txt_orderid"] = "1" });

    /// <summary>
    /// Inserts a user whose password is "123456" in SiteFixture.Hash form, so SignIn(name) works,
    /// and returns the new uid. Values go into the SQL as they are, so quotes must already be
    /// doubled, as in O''Brien.
    /// </summary>
    long User(string name, string display = "", string dept = "", string office = "", string title = "")
    {
        site.Sql($"insert into users_users(username,password,displayname,department,office,title) values('{name}','{SiteFixture.Hash("123456")}','{display}','{dept}','{office}','{title}')");
        return site.Count($"select uid from users_users where username='{name}'");
    }

    [Fact]
    public void UsersAreListedFilteredAndDeletedWithRoles()
    {
        var c = site.SignIn();
        AddDept(c, "列表甲部");
        long one = User("list1", "列表一", "列表甲部");
        // The doubled quote is stored as O'Brien, which the search at the next step looks for with
        // a plain quote.
        User("list2", "列表二 O''Brien", "列表乙部");
        site.Sql($"insert into users_usersinroles(uid,rolename) values({one},'编辑')");
        var p = c.Get("/Dotnet/Admin/users_lists.aspx");
        Assert.Contains("list1", p.Html);
        // Naming ddl_dept as the click posts it as __EVENTTARGET, the way an auto-postback list
        // reloads the grid.
        var byDept = c.Post(p, "ddl_dept", new() { ["ddl_dept"] = "列表甲部" }).Html;
        Assert.Contains("list1", byDept);
        Assert.DoesNotContain("list2", byDept);
        var found = c.Post(p, "btnsearch", new() { ["txt_key"] = "O'Brien" }).Html;
        Assert.DoesNotContain("list1", found);
        Assert.Contains("list2", found);
        // hf_ids carries the ids to delete. The check below adds two counts, so 0 means both the
        // user row and its role rows are gone.
        Assert.Equal("操作成功", c.Post(p, "btn_del", new() { ["hf_ids"] = one.ToString() }).Alert);
        Assert.Equal(0, site.Count($"select (select count(*) from users_users where uid={one})+(select count(*) from users_usersinroles where uid={one})"));
    }

    [Fact]
    public void UserIsAddedEditedAndDeleted()
    {
        var c = site.SignIn();
        var fields = new Dictionary<string, string> { ["username"] = "edit1", ["password"] = "pw1", ["displayname"] = "编辑一", ["department"] = "行政部", ["email"] = "e1@example.org", ["sex"] = "女" };
        Assert.Equal("添加成功", c.Post("/Dotnet/Admin/Users_EditUser.aspx", "add", fields).Alert);
        // The same fields posted again must be refused, because the username already exists.
        Assert.Equal("用户名存在", c.Post("/Dotnet/Admin/Users_EditUser.aspx", "add", fields).Alert);
        long uid = site.Count("select uid from users_users where username='edit1'");
        // The password comes back in SiteFixture.Hash form, joined with the other stored fields.
        Assert.Equal(SiteFixture.Hash("pw1") + "|编辑一|行政部|女", site.Sql($"select password||'|'||displayname||'|'||department||'|'||sex from users_users where uid={uid}"));
        site.Sql($"update users_users set avtor='/uploads/O''Brien.jpg' where uid={uid}");
        var edit = c.Get("/Dotnet/Admin/Users_EditUser.aspx?id=" + uid);
        Assert.Equal("e1@example.org", edit.Value("email"));
        Assert.Contains(@"ResetImg('/uploads/O\u0027Brien.jpg'", edit.Html);
        Assert.Equal("更新成功", c.Post(edit, "update", new() { ["displayname"] = "编辑甲" }).Alert);
        Assert.Equal("编辑甲", site.Sql($"select displayname from users_users where uid={uid}"));
        string config = Path.Combine(site.SiteDir, "web.config"), plain = File.ReadAllText(config);
        // Switches web.config to isusead 1 for one update; finally restores the file so later
        // tests see the original setting.
        File.WriteAllText(config, plain.Replace("key=\"isusead\" value=\"0\"", "key=\"isusead\" value=\"1\""));
        try { Assert.StartsWith("更新成功，但是在AD模式下", c.Post(c.Get("/Dotnet/Admin/Users_EditUser.aspx?id=" + uid), "update").Alert); }
        finally { File.WriteAllText(config, plain); }
        // After a delete, the page lands on the edit page without an id.
        Assert.EndsWith("/Dotnet/Admin/Users_EditUser.aspx", c.Post(c.Get("/Dotnet/Admin/Users_EditUser.aspx?id=" + uid), "del").Url);
        Assert.Equal(0, site.Count($"select count(*) from users_users where uid={uid}"));
    }

    [Fact]
    public void RolesAreAddedDeletedAndGiven()
    {
        var c = site.SignIn();
        var roles = c.Post("/Dotnet/Admin/users_role.aspx", "btn_add", new() { ["txt_catname"] = "审核员" });
        c.Post(roles, "btn_add", new() { ["txt_catname"] = "临时角色" });
        long temp = site.Count("select id from users_roles where rolename='临时角色'");
        // lb_delete removes the role listed in hf_ids; the reloaded page must no longer show it.
        Assert.DoesNotContain("临时角色", c.Post(c.Get("/Dotnet/Admin/users_role.aspx"), "lb_delete", new() { ["hf_ids"] = temp.ToString() }).Html);

        long a = User("right1", "权限一"), b = User("right2", "权限二");
        site.Sql($"insert into users_usersinroles(uid,rolename) values({a},'administrators')");
        var one = c.Get("/Dotnet/Admin/users_setright.aspx?id=" + a);
        Assert.Equal("权限一", one.Value("lbl_username"));
        // The page's script lists the user's current roles, here administrators.
        Assert.Contains("_rightlstbox') ,'administrators'", one.Html);
        string right = one.Node("ctlRoles_right").GetAttributeValue("name", "");
        // Button1 replaces the roles of a single user: afterwards only the posted role remains, as
        // the group_concat below shows.
        Assert.Equal("操作成功", c.Post(one, "Button1", new() { [right] = "%E5%AE%A1%E6%A0%B8%E5%91%98:%E5%AE%A1%E6%A0%B8%E5%91%98" }).Alert);
        Assert.Equal("审核员", site.Sql($"select group_concat(rolename) from users_usersinroles where uid={a}"));

        var many = c.Get($"/Dotnet/Admin/users_setright.aspx?uids={a},{b}");
        // With several uids, Button1 adds the role to each: a keeps 审核员 and gains editor, b gets
        // editor, so 3 rows.
        c.Post(many, "Button1", new() { [right] = "editor:editor" });
        Assert.Equal(3, site.Count($"select count(*) from users_usersinroles where uid in ({a},{b})"));
        // reset replaces every role of both users with viewer, leaving one viewer row each.
        c.Post(many, "reset", new() { [right] = "viewer:viewer" });
        Assert.Equal("viewer,viewer", site.Sql($"select group_concat(rolename) from users_usersinroles where uid in ({a},{b})"));
    }

    [Fact]
    public void QueryShowsUsersOfDepartmentOrRole()
    {
        var c = site.SignIn();
        AddDept(c, "查询部");
        long uid = User("query1", "查询一", "查询部");
        User("query2", "查询二", "别的部");
        // The role row is added too, so the role list on the query page offers 查询角色.
        site.Sql($"insert into users_usersinroles(uid,rolename) values({uid},'查询角色'); insert into users_roles(rolename) values('查询角色')");
        var dept = c.Get("/Dotnet/Admin/users_query.aspx?t=dept&name=" + Uri.EscapeDataString("查询部"));
        Assert.Contains("query1", dept.Node("GridView1").InnerText);
        Assert.DoesNotContain("query2", dept.Node("GridView1").InnerText);
        // Only query1 belongs to 查询部, so the page's total reads 1.
        Assert.Contains("共 1 人", dept.Html);
        var role = c.Post(c.Get("/Dotnet/Admin/users_query.aspx?t=role"), "lb_lists", new() { ["lb_lists"] = "查询角色" });
        Assert.Contains("query1", role.Node("GridView1").InnerText);
    }

    [Fact]
    public void DepartmentsAreManagedRebuiltAndUsersMoved()
    {
        var c = site.SignIn();
        AddDept(c, "部门管理甲");
        var p = c.Get("/Dotnet/Admin/Users_Dept.aspx");
        // RowField finds the full name of the order box in this department's row, so only that
        // row's order changes to 8.
        p = c.Post(p, "lb_update_order", new() { [p.RowField("部门管理甲", "txt_orderid")] = "8" });
        Assert.Equal(8, site.Count("select orderid from users_dept where catname='部门管理甲'"));
        long id = site.Count("select id from users_dept where catname='部门管理甲'");
        c.Post(p, "lb_delete", new() { ["hf_ids"] = id.ToString() });
        Assert.Equal(0, site.Count("select count(*) from users_dept where catname='部门管理甲'"));

        AddDept(c, "移入部");
        long u = User("move1", "移动一", "原部门");
        Assert.Equal("操作成功", c.Post($"/Dotnet/Admin/user_movedept.aspx?uids={u}", "update", new() { ["ddl_dept"] = "移入部" }).Alert);
        Assert.Equal("移入部", site.Sql($"select department from users_users where uid={u}"));

        // Each reset page must drop a department no user belongs to and leave one department for
        // each distinct non-empty user department. The empty department is inserted again before
        // each page.
        foreach (var (page, button) in new[] { ("/Dotnet/Admin/Users_Dept_reset.aspx", "Button2"), ("/Branorex/Admin/Dept_Reset.aspx", "Button2"), ("/Branorex/Admin/Reset_Dept.aspx", "Button1") })
        {
            site.Sql("insert into users_dept(catname) values('没人的部门')");
            Assert.Equal("操作成功", c.Post(page, button).Alert);
            Assert.Equal(0, site.Count("select count(*) from users_dept where catname='没人的部门'"));
            Assert.Equal(site.Count("select count(distinct department) from users_users where department!=''"), site.Count("select count(*) from users_dept where catname!=''"));
        }
    }

    [Fact]
    public void PinyinInitialsComeFromDisplayNames()
    {
        // The pinyin initials of the four characters in 张三王鑫 are Z, S, W and X, giving ZSWX.
        long uid = User("py1", "张三王鑫");
        var p = site.SignIn().Post("/Dotnet/Admin/xfpinyin.aspx", "btn_fix_pin");
        Assert.Equal("操作成功", p.Alert);
        Assert.Equal("ZSWX", site.Sql($"select pinyin from users_users where uid={uid}"));
        Assert.Contains("ZSWX", p.Node("GridView1").InnerText);
    }

    [Fact]
    public void PictureIsUploadedCroppedAndThumbnailed()
    {
        var c = site.SignIn();
        var form = c.Get("/Dotnet/Admin/uploads.aspx");
        // A text file is not taken; the post stays on uploads.aspx.
        Assert.EndsWith("/uploads.aspx", c.Post(form, "Button1", null, new() { ["f"] = ("notes.txt", Encoding.UTF8.GetBytes("text")) }).Url);
        // A 400×300 bitmap is taken, and the post moves on to the crop page.
        var crop = c.Post(form, "Button1", null, new() { ["f"] = ("face.bmp", SiteFixture.Bmp(400, 300)) });
        Assert.EndsWith("/Dotnet/Admin/uploads2.aspx", crop.Url);
        // The crop box is 100 wide and 125 high, the same proportions as the 200 by 250 thumbnail
        // checked below.
        var done = c.Post(crop, "Button1", new() { ["x1"] = "10", ["y1"] = "20", ["x2"] = "110", ["y2"] = "145" });
        var m = System.Text.RegularExpressions.Regex.Match(done.Html, @"window\.opener\.ResetImg\('([^']+)','([^']+)'\)");
        Assert.True(m.Success, done.Html);
        var thumb = c.Bytes(m.Groups[1].Value);
        // Finds the JPEG SOF0 marker FF C0. The range stops 9 bytes short so that sof + 8 stays
        // inside the array.
        int sof = Enumerable.Range(0, thumb.Length - 9).First(i => thumb[i] == 0xFF && thumb[i + 1] == 0xC0);
        // Reads two big-endian 16-bit fields, height at sof+5 and width at sof+7, so the tuple is
        // (height 250, width 200).
        Assert.Equal((250, 200), (thumb[sof + 5] << 8 | thumb[sof + 6], thumb[sof + 7] << 8 | thumb[sof + 8]));
        // The second path in the script call is the large picture, which must exist in the site
        // copy.
        Assert.True(File.Exists(Path.Combine(site.SiteDir, m.Groups[2].Value.TrimStart('/'))));
    }

    [Fact]
    public void OwnProfileIsEdited()
    {
        // An anonymous visit is redirected to the Book login page.
        Assert.EndsWith("/Book/login.aspx", new Client(site).Get("/Book/MyProfile.aspx").Url);
        User("self1", "自己", "自己部");
        var c = site.SignIn("self1");
        var p = c.Get("/Book/MyProfile.aspx");
        Assert.Equal("自己部", p.Value("department"));
        var saved = c.Post(p, "submit", new() { ["txt_displayname"] = "自己改", ["mobile"] = "13800000000" });
        // Both alerts on the saved page must appear, in this order.
        Assert.Equal(["操作成功", "更新成功"], saved.Alerts);
        Assert.Equal("自己改|13800000000", site.Sql("select displayname||'|'||mobile from users_users where username='self1'"));
    }

    [Fact]
    public void DirectoryGroupsPeople()
    {
        User("dir1", "通讯一", "通讯甲部", "101室", "经理");
        User("dir2", "通讯二", "通讯乙部", "102室", "专员");
        site.Sql("insert into users_dept(catname) values('通讯甲部'); insert into users_dept(catname) values('通讯乙部')");
        var c = site.SignIn();
        var p = c.Get("/Branorex/Admin/Dept_User.aspx");
        Assert.Contains("通讯二", p.Node("people").InnerText);
        // No control has this id or name, so Post clicks the link whose text is the department
        // name.
        var group = c.Post(p, "通讯甲部").Node("people").InnerText;
        Assert.Contains("通讯一", group);
        Assert.DoesNotContain("通讯二", group);
        // Changing the radio list to office regroups the directory by office.
        var offices = c.Post(p, "rbl_types", new() { ["rbl_types"] = "office" });
        Assert.Contains("102室", offices.Doc.DocumentNode.SelectSingleNode("//td[@valign='top']").InnerText);
    }
}
