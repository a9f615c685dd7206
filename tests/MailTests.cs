using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using netDumbster.smtp;
using Xunit;

[Collection("site")]
public class MailTests(SiteFixture site)
{
    Dictionary<string, string> EmailXml() => XDocument.Load(site.AppData("email.xml")).Descendants("item").ToDictionary(i => (string)i.Element("key"), i => (string)i.Element("value"));

    string AppSetting(string key) => XDocument.Load(Path.Combine(site.SiteDir, "web.config")).Descendants("add").First(a => (string)a.Attribute("key") == key).Attribute("value").Value;

    [Fact]
    public void SmtpSettingsAreSavedAndTestMailIsSent()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        using var smtp = SimpleSmtpServer.Start(port);
        var c = site.SignIn();
        const string page = "/Helpdesk/Admin/Config_Email.aspx";
        var saved = c.Post(page, "save", new() { ["cb_issendmail"] = "on", ["txt_smtp"] = "127.0.0.1", ["txt_port"] = port.ToString(), ["txt_mail"] = "site@example.org", ["txt_friendlyname"] = "内部网站", ["txt_organizer"] = "行政部" });
        Assert.Equal("操作成功", saved.Alert);
        var x = EmailXml();
        Assert.Equal(("127.0.0.1", port.ToString(), "site@example.org", "行政部", "0"), (x["smtp"], x["port"], x["mail"], x["organizer"], x["isssl"]));
        Assert.Equal(("1", "1"), (AppSetting("issendmail"), AppSetting("isusenetsendmail")));
        var again = c.Get(page);
        Assert.Equal(port.ToString(), again.Value("txt_port"));
        Assert.Equal("checked", again.Node("cb_issendmail").GetAttributeValue("checked", ""));
        Assert.Equal("系统已经发送邮件，请检测收件箱", c.Post(again, "test", new() { ["txt_testemail"] = "boss@example.org" }).Alert);
        var mail = smtp.ReceivedEmail.Single();
        Assert.Equal("预定测试邮件", mail.Subject);
        Assert.Equal("boss@example.org", mail.ToAddresses.Single().Address);
        Assert.Equal("site@example.org", mail.FromAddress.Address);
    }

    [Fact]
    public void ExchangeSettingsAreSavedAndTestMailReachesEws()
    {
        var c = site.SignIn();
        const string page = "/Branorex/Admin/Config_Email_EWS.aspx";
        string ews = $"http://127.0.0.1:{site.EwsPort}/EWS/Exchange.asmx";
        var fields = new Dictionary<string, string> { ["cb_issendmail"] = "on", ["txt_ews_exchangewebservice"] = ews, ["ddl_ews_exchangeversion"] = "Exchange2013", ["txt_ews_username"] = "mailer", ["txt_ews_password"] = "pw", ["txt_ews_domain"] = "CORP", ["txt_ews_mail"] = "mailer@example.org", ["txt_organizer"] = "总务" };
        Assert.Equal("保存成功", c.Post(page, "Button1", fields).Alert);
        var x = EmailXml();
        Assert.Equal((ews, "Exchange2013", "mailer", "CORP", "mailer@example.org", "总务"), (x["ews_exchangewebservice"], x["ews_exchangeversion"], x["ews_username"], x["ews_domain"], x["ews_mail"], x["organizer"]));
        Assert.Equal(("1", "0"), (AppSetting("issendmail"), AppSetting("isusenetsendmail")));
        Assert.Equal("请检查邮箱", c.Post(c.Get(page), "btn_test", new() { ["txt_text"] = "boss@example.org" }).Alert);
        var stored = XElement.Load(Directory.GetFiles(Path.Combine(site.Dir, "run", "ews"), "*.xml").Single());
        Assert.Equal(("boss@example.org", "test email", "你能收到此封邮件说明邮件配置正确。"), ((string)stored.Element("to"), (string)stored.Element("subject"), (string)stored.Element("body")));
        Assert.EndsWith("mailer", (string)stored.Attribute("user"));
    }

    [Fact]
    public void PictureUploadFillsTheOpenersSourceBox()
    {
        var c = site.SignIn();
        Assert.Empty(c.Post("/SimpleUpload.aspx", "Button1", null, new() { ["f"] = ("a.txt", "x"u8.ToArray()) }).Doc.DocumentNode.SelectNodes("//script[contains(., 'opener')]") ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>());
        var page = c.Post("/SimpleUpload.aspx", "Button1", null, new() { ["f"] = ("wide.bmp", SiteFixture.Bmp(1200, 300)) });
        var m = System.Text.RegularExpressions.Regex.Match(page.Html, @"window\.opener\.document\.getElementById\('src'\)\.value='([^']+)'; self\.close\(\);");
        Assert.True(m.Success, page.Html);
        var saved = c.Bytes(m.Groups[1].Value);
        Assert.Equal((1000, 250), (BitConverter.ToInt32(saved, 18), Math.Abs(BitConverter.ToInt32(saved, 22))));
    }

    [Fact]
    public void AttachmentUploadFillsTheEditor()
    {
        var c = site.SignIn();
        Assert.Equal("禁止上传.exe类型的文件", c.Post("/SimpleUploadFile.aspx", "Button1", null, new() { ["f"] = ("tool.exe", [1]) }).Alert);
        Assert.Equal("禁止上传类型的文件", c.Post("/SimpleUploadFile.aspx", "Button1", null, new() { ["f"] = ("README", [1]) }).Alert);
        static string Inserted(Page p) => System.Text.RegularExpressions.Regex.Unescape(System.Text.RegularExpressions.Regex.Match(p.Html, @"window\.opener\.tinyMCE\.execCommand\('mceReplaceContent',false,'(.*?)'\s*\)").Groups[1].Value);
        var page = c.Post("/SimpleUploadFile.aspx", "Button1", new() { ["TextBox1"] = "O'Brien 月报" }, new() { ["f"] = ("report.pdf", "%PDF-1.4"u8.ToArray()) });
        var m = System.Text.RegularExpressions.Regex.Match(Inserted(page), @"^ <a  target=_blank href=""([^""]+)""><font color=red>【附件】</font>O&#39;Brien 月报</a>$");
        Assert.True(m.Success, page.Html);
        Assert.Equal("%PDF-1.4", Encoding.ASCII.GetString(c.Bytes(m.Groups[1].Value)));
        var img = c.Post("/SimpleUploadFile.aspx?t=insertimg", "Button1", null, new() { ["f"] = ("photo.png", [137, 80, 78, 71]) });
        Assert.Matches(@"^ <a target=_blank href=""[^""]+\.png""> <img src=[^ ]+\.png style=", Inserted(img));

        var editor = c.Get("/Vote/Admin/Vote_Candidate_Add.aspx");
        Assert.Contains($"tinymce.init({{ selector: '#{editor.Node("intro_content").Id}'", editor.Html);
        Assert.NotNull(editor.Doc.DocumentNode.SelectSingleNode("//input[@id='src']"));
    }
}
