/*
 * Checks the site's Excel import and export pages end to end: workbooks are built in memory with
 * NPOI as xls or xlsx, posted as a file upload, and then the page alert and the stored rows are
 * checked. Import tests run the shared refusals, then a normal import, and try the delete-existing
 * option last.
 */
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Xunit;

[Collection("site")]
public class ExcelTests(SiteFixture site)
{
    /// <summary>
    /// Cell text starting with '=' becomes a formula without that sign, and any other text a string
    /// cell; xls selects HSSF, otherwise XSSF.
    /// </summary>
    static byte[] Book(bool xls, string sheet, params string[][] rows)
    {
        IWorkbook wb = xls ? new HSSFWorkbook() : new XSSFWorkbook();
        var s = wb.CreateSheet(sheet);
        for (int r = 0; r < rows.Length; r++)
            for (int c = 0; c < rows[r].Length; c++)
            {
                var cell = (s.GetRow(r) ?? s.CreateRow(r)).CreateCell(c);
                if (rows[r][c].StartsWith('=')) cell.SetCellFormula(rows[r][c][1..]); else cell.SetCellValue(rows[r][c]);
            }
        wb.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll(); // the results Excel saves
        var ms = new MemoryStream();
        wb.Write(ms);
        return ms.ToArray();
    }

    /// <summary>Where signing in leads: deny.aspx (signed in, not an administrator) or back to login.aspx.</summary>
    string SignsIn(string user, string password) => new Client(site).Post("/Vote/login.aspx", "btn_login", new() { ["txt_username"] = user, ["txt_password"] = password }).Url;

    /// <summary>
    /// Builds the upload argument of Post: one form field mapped to a file name and its bytes.
    /// </summary>
    static Dictionary<string, (string, byte[])> File(string field, string name, byte[] data) => new() { [field] = (name, data) };

    /// <summary>The refusals both OLE DB import pages make: no file, not Excel, no such sheet.</summary>
    void Refusals(Client c, string page, string sheetMessage)
    {
        Assert.Equal("请选择上传文件！", c.Post(page, "Button1").Alert);
        Assert.Equal("上传文件扩展必须是(xls/xlsx)文件！", c.Post(c.Get(page), "Button1", null, File("fudExcel", "list.csv", [1, 2])).Alert);
        // A real xlsx whose only sheet is Sheet1 gets past the file checks, so sheetMessage must
        // be the page's refusal for its missing named sheet.
        Assert.Equal(sheetMessage, c.Post(c.Get(page), "Button1", null, File("fudExcel", "list.xlsx", Book(false, "Sheet1", ["a"], ["b"]))).Alert);
    }

    [Fact]
    public void AccountsAreImportedFromTheTemplateSheet()
    {
        var c = site.SignIn();
        const string page = "/Vote/Admin/Userlists_import.aspx";
        Refusals(c, page, "没有找到‘员工模板’工作表");
        site.Sql("insert into users_users(username,displayname) values('imp2','旧名')");
        var book = Book(true, "员工模板", ["登录名", "显示名", "密码", "员工号", "部门", "邮件", "电话"], ["imp1", "导入一", "pw", "E1", "导入部", "i1@example.org", "100"], ["imp2", "", "pw2", "E2", "导入部", "", ""]);
        var done = c.Post(c.Get(page), "Button1", null, File("fudExcel", "staff.xls", book));
        Assert.Equal("导入成功", done.Alert);
        Assert.Contains("../../Dotnet/Admin/users_lists.aspx", done.Html);
        Assert.Equal("导入一|E1|导入部|i1@example.org", site.Sql("select displayname||'|'||staffcode||'|'||department||'|'||email from users_users where username='imp1'"));
        // imp2's display name is empty in the sheet, and the expected result is its login name
        // with a single row, so the existing account is updated rather than duplicated.
        Assert.Equal("imp2|1", site.Sql("select displayname||'|'||count(*) from users_users where username='imp2'"));
        // The delete option with no file still stops at the missing-file refusal; the count that
        // follows shows imp1 was kept.
        Assert.Equal("请选择上传文件！", c.Post(c.Get(page), "Button1", new() { ["cb_deletemember"] = "on" }).Alert);
        Assert.Equal(1, site.Count("select count(*) from users_users where username='imp1'"));
        Assert.EndsWith("/Vote/deny.aspx", SignsIn("imp1", "pw"));
        c.Post(c.Get(page), "Button1", new() { ["cb_deletemember"] = "on" }, File("fudExcel", "staff.xls", book));
        Assert.Equal("admin,imp1,imp2", site.Sql("select group_concat(username) from (select username from users_users order by username)"));
    }

    [Fact]
    public void LeaveIsImportedInMinutes()
    {
        var c = site.SignIn();
        const string page = "/Appleave/AppLeave/ImportData.aspx";
        Refusals(c, page, "没有找到《员工年休假病假》工作表");
        var head = new[] { "登录名", "员工号", "年休假天数", "病假天数", "所属年份" };
        Assert.Equal("操作成功", c.Post(c.Get(page), "Button1", null, File("fudExcel", "leave.xlsx", Book(false, "员工年休假病假", head, ["leave1", "L1", "5", "1.5", "2026"], ["leave2", "L2", "=5+2", "", ""]))).Alert);
        // Uploading leave1 again with 10 and 2 days replaces the earlier row: at 480 minutes a
        // day, 10 days give 4800 and 2 give 960, and the count stays 1.
        c.Post(c.Get(page), "Button1", null, File("fudExcel", "leave.xls", Book(true, "员工年休假病假", head, ["leave1", "L1", "10", "2", "2026"])));
        Assert.Equal("4800|960|2026|1", site.Sql("select annualhours||'|'||sickhours||'|'||year||'|'||count(*) from leave_data where username='leave1' and staffcode='L1'"));
        // leave2's annual days come from the formula's cached result, 7 × 480 = 3360, while its
        // blank sick days and year are stored as 0.
        Assert.Equal("3360|0|0", site.Sql("select annualhours||'|'||sickhours||'|'||year from leave_data where username='leave2'"));
    }

    [Fact]
    public void VoteUsersAreBulkCopied()
    {
        var c = site.SignIn();
        const string page = "/Vote/Admin/Vote_Users_Imports.aspx";
        // The old voter row shows that a plain import keeps existing rows.
        site.Sql("insert into vote_users(username,staffcode) values('旧用户','OLD')");
        var book = Book(false, "Sheet1", ["姓名", "员工号", "部门", "密码"], ["投票甲", "V1", "一部", "p1"], ["投票乙", "V2", "二部", "p2"]);
        Assert.Equal("上传文件扩展必须是(xls/xlsx)文件！", c.Post(page, "Button1", null, File("fudExcel", "voters.csv", [1, 2])).Alert);
        Assert.Equal("导入成功", c.Post(page, "Button1", null, File("fudExcel", "voters.xlsx", book)).Alert);
        // The password column is expected to hold SiteFixture.Hash of the sheet value, not the
        // text as typed.
        Assert.Equal("投票甲|V1|一部|" + SiteFixture.Hash("p1"), site.Sql("select username||'|'||staffcode||'|'||dept||'|'||pwd from vote_users where staffcode='V1'"));
        Assert.Equal(1, site.Count("select count(*) from vote_users where staffcode='OLD'"));
        // A sheet without the department column is refused before the delete option takes effect,
        // as the unchanged OLD count then shows.
        Assert.Equal("Excel缺少“部门”列", c.Post(c.Get(page), "Button1", new() { ["cb_del"] = "on" }, File("fudExcel", "voters.xlsx", Book(false, "Sheet1", ["姓名", "员工号", "密码"], ["投票丙", "V3", "p3"]))).Alert);
        Assert.Equal(1, site.Count("select count(*) from vote_users where staffcode='OLD'"));
        c.Post(c.Get(page), "Button1", new() { ["cb_del"] = "on" }, File("fudExcel", "voters.xlsx", book));
        Assert.Equal("V1,V2", site.Sql("select group_concat(staffcode) from (select staffcode from vote_users order by id)"));
    }

    [Fact]
    public void UsersAreExportedAndImported()
    {
        var c = site.SignIn();
        site.Sql("insert into users_users(username,displayname,department) values('export1','导出一','导出部')");
        var file = c.Post("/Dotnet/Admin/User_Export_Data.aspx?types=users", "Button1");
        // The final URL names users_ plus 14 digits and .xlsx under /Dotnet/temp; that file is
        // downloaded and its first sheet read back.
        Assert.Matches(@"/Dotnet/temp/users_\d{14}\.xlsx$", file.Url);
        var sheet = new XSSFWorkbook(new MemoryStream(c.Bytes(file.Url))).GetSheetAt(0);
        Assert.Equal("用户名", sheet.GetRow(0).GetCell(1).StringCellValue);
        // Row 0 is the header, so data rows run from 1 to LastRowNum inclusive; cells 1 and 9 hold
        // user name and department.
        var rows = Enumerable.Range(1, sheet.LastRowNum).Select(r => sheet.GetRow(r)).ToList();
        Assert.Contains(rows, r => r.GetCell(1).StringCellValue == "export1" && r.GetCell(9).StringCellValue == "导出部");

        var head = new[] { "UID", "用户名", "显示名", "员工号", "电话", "传真", "邮件", "私人手机", "职务", "部门", "性别", "公司组织", "自我简介", "密码" };
        // Only name, display name, staff code, department, gender and password are filled; an
        // empty password checks the 123456 default that the alert announces.
        string[] User(string name, string pwd) => ["", name, name + "显示", "C" + name, "", "", "", "", "", "导入部", "男", "", "", pwd];
        const string page = "/Dotnet/Admin/users_import_data.aspx?types=users";
        Assert.Equal("上传文件扩展必须是(xls/xlsx)文件！", c.Post(page, "Button1", null, File("FileUpload1", "users.csv", [1, 2])).Alert);
        Assert.Equal("操作成功，如果新用户未设置密码，系统将统一重置为123456", c.Post(page, "Button1", null, File("FileUpload1", "users.xlsx", Book(false, "users", head, User("new1", "pw1"), User("new2", "")))).Alert);
        Assert.EndsWith("/Vote/deny.aspx", SignsIn("new1", "pw1"));
        Assert.EndsWith("/Vote/deny.aspx", SignsIn("new2", "123456"));
        Assert.Equal("导入部", site.Sql("select department from users_users where username='new1'"));

        var emptied = c.Post(c.Get(page), "Button1", new() { ["cb_del"] = "on" }, File("FileUpload1", "users.xlsx", Book(false, "users", head, User("only1", ""))));
        // The delete-first sheet has no admin row, so the page rebuilds admin; the last check
        // confirms it is back in the administrators role.
        Assert.Equal("导入清空了管理员管理员账户，系统将自动建立admin并重置其密码为123456", emptied.Alert);
        Assert.Equal("admin,only1", site.Sql("select group_concat(username) from (select username from users_users order by username)"));
        Assert.Equal(1, site.Count("select count(*) from users_usersinroles where rolename='administrators' and uid=(select uid from users_users where username='admin')"));
    }
}
