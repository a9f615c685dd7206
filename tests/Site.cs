// Test harness: starts the site as a user does (start.sh) on a copy of src/ with its own ports and a fresh
// database, and drives the WebForms pages over HTTP the way a browser does.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Binds SiteFixture to the "site" collection, so every test class marked [Collection("site")]
/// shares one running site and one database. With parallelization off, tests run one after another,
/// which lets them read back their newest row with max(id).
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }

public sealed class SiteFixture : IDisposable
{
    public static readonly string Root = FindRoot();
    /// <summary>
    /// Each fixture gets its own temporary folder named with the first 8 hex digits of a new Guid;
    /// the site copy, the run folder and the database all live under it.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "site-" + Guid.NewGuid().ToString("N")[..8]);
    public string SiteDir => Path.Combine(Dir, "src");
    /// <summary>
    /// Port serves HTTP, SqlPort and LdapPort are written into the copied web.config, and EwsPort
    /// is passed to start.sh.
    /// </summary>
    public readonly int Port = FreePort(), SqlPort = FreePort(), LdapPort = FreePort(), EwsPort = FreePort();
    public string BaseUrl => "http://127.0.0.1:" + Port;
    /// <summary>
    /// The bash process running start.sh; Dispose kills it together with every process it started.
    /// </summary>
    readonly Process proc;

    public SiteFixture()
    {
        // The site runs from this copy, so tests that edit web.config or write files leave src/
        // untouched.
        CopyDir(Path.Combine(Root, "src"), SiteDir);
        string config = Path.Combine(SiteDir, "web.config");
        // Points the two addresses in the copied web.config at this fixture's ports; if either
        // text is absent, Replace leaves the file as it was.
        File.WriteAllText(config, File.ReadAllText(config).Replace("127.0.0.1,14330", "127.0.0.1," + SqlPort).Replace("127.0.0.1:3890", "127.0.0.1:" + LdapPort));
        // stdout is scanned for the ready line and stderr is collected for the error message.
        var psi = new ProcessStartInfo("bash", [Path.Combine(Root, "start.sh")]) { RedirectStandardOutput = true, RedirectStandardError = true };
        psi.Environment["PORT"] = Port.ToString();
        // FCGI_PORT takes a fresh port that no member keeps.
        psi.Environment["FCGI_PORT"] = FreePort().ToString();
        psi.Environment["SITE"] = SiteDir;
        psi.Environment["RUN_DIR"] = Path.Combine(Dir, "run");
        psi.Environment["NO_BUILD"] = "1";
        psi.Environment["EWS_PORT"] = EwsPort.ToString();
        proc = Process.Start(psi);
        var log = new StringBuilder();
        // The handler runs on another thread, hence the lock around the shared StringBuilder.
        proc.ErrorDataReceived += (s, e) => { lock (log) log.AppendLine(e.Data); };
        proc.BeginErrorReadLine();
        string line;
        // Blocks until start.sh prints a line starting with "Site:", which marks the site as up; a
        // null line means the output closed first.
        while ((line = proc.StandardOutput.ReadLine()) != null && !line.StartsWith("Site:")) { }
        // The message carries everything the script wrote to stderr, to show why it stopped.
        if (line == null) throw new Exception("start.sh ended: " + log);
        // Keeps draining stdout in the background; a redirected pipe left unread can fill and
        // stall the script.
        _ = proc.StandardOutput.ReadToEndAsync();
    }

    public string AppData(string file) => Path.Combine(SiteDir, "app_data", file);

    /// <summary>A password as the site stores it (Helper.Encrypt).</summary>
    public static string Hash(string s) => BitConverter.ToString(System.Security.Cryptography.MD5.HashData(Encoding.Unicode.GetBytes(s)));

    /// <summary>A black w×h picture, 24-bit BMP.</summary>
    public static byte[] Bmp(int w, int h)
    {
        // File size is the 54-byte header plus h rows, each w*3 bytes padded up to a multiple of
        // 4. For 400×300, (1200+3)/4*4 = 1200 bytes per row, so 54 + 360000. The pixel bytes stay
        // zero, which is black.
        var b = new byte[54 + (w * 3 + 3) / 4 * 4 * h];
        "BM"u8.CopyTo(b);
        // Bytes 2 to 5 hold the total file size.
        BitConverter.GetBytes(b.Length).CopyTo(b, 2);
        // Offset 10 holds where pixels start (54), 14 the info header size (40), 18 and 22 the
        // width and height, and 26 packs planes = 1 in its low 16 bits and 24 bits per pixel in
        // its high 16 bits.
        foreach (var (at, v) in new[] { (10, 54), (14, 40), (18, w), (22, h), (26, 1 | 24 << 16) }) BitConverter.GetBytes(v).CopyTo(b, at);
        return b;
    }

    /// <summary>Runs SQL on the stand-in's database file; the first value of the first row.</summary>
    public object Sql(string sql)
    {
        // Opens vote.db under Dir/run, the folder passed to start.sh as RUN_DIR. Default
        // Timeout=30 lets a command wait up to 30 seconds for a lock. A new connection per call
        // keeps nothing open between calls.
        using var db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(Dir, "run", "data", "vote.db") + ";Default Timeout=30");
        db.Open();
        using var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        // ExecuteScalar returns the first column of the first row, or null when there is no row;
        // an insert or update also gives null.
        return cmd.ExecuteScalar();
    }

    /// <summary>
    /// Convert.ToInt64 turns a null result into 0, so a query that finds no row reads as 0 instead
    /// of throwing.
    /// </summary>
    public long Count(string sql) => Convert.ToInt64(Sql(sql));

    /// <summary>A category and a vote in it that becomes the current one; returns (category id, vote id).</summary>
    public (long cat, long sid) NewVote(string name, string voteby = "cookie", int counts = 1, int maxperperson = 0, int theme = 0, string start = "1900-01-01 00:00:00.000", string end = "1900-01-01 00:00:00.000")
    {
        // The name goes into the SQL text as it is, so a single quote in it must already be
        // doubled.
        Sql($"insert into vote_category(name,orderid) values('{name} 分类',0)");
        // The new category's id is read back as the largest id, which holds because tests run one
        // at a time.
        long cat = Count("select max(id) from vote_category");
        // Clearing every iscurrent first leaves the vote inserted next as the only current one.
        Sql("update vote_subject set iscurrent=0");
        Sql($"insert into vote_subject(votename,catid,starttime,endtime,voteby,counts,law,maxperperson,theme,iscurrent) values('{name}',{cat},'{start}','{end}','{voteby}',{counts},'第一条\r\n第二条',{maxperperson},{theme},1)");
        return (cat, Count("select max(id) from vote_subject"));
    }

    /// <summary>Candidates of a vote, in order; their ids.</summary>
    public long[] Candidates(long sid, params string[] names) => names.Select((n, i) =>
    {
        // Candidate i gets department 部门i, orderid i and image paths built from i, so the first
        // name sorts first and gets s0.jpg and b0.jpg.
        Sql($"insert into vote_candidate(sid,username,dept,orderid,image_small,image_big,intro) values({sid},'{n}','部门{i}',{i},'/uploads/s{i}.jpg','/uploads/b{i}.jpg','<p>{n}的介绍</p>')");
        // Read right after each insert, so the returned ids follow the order of names.
        return Count("select max(id) from vote_candidate");
    }).ToArray();

    /// <summary>A client signed in through login.aspx.</summary>
    public Client SignIn(string user = "admin", string password = "123456")
    {
        var c = new Client(this);
        // The response is not checked. Wrong credentials give a client without a session, whose
        // admin pages then redirect to deny.aspx.
        c.Post("/Vote/login.aspx", "btn_login", new() { ["txt_username"] = user, ["txt_password"] = password });
        return c;
    }

    public void Dispose()
    {
        // Kill(true) ends start.sh and the processes under it. Errors are ignored, so a process
        // that already exited does not fail the run.
        try { proc.Kill(true); proc.WaitForExit(10000); } catch { }
        // If the delete fails, the error is swallowed and the folder stays behind.
        try { Directory.Delete(Dir, true); } catch { }
    }

    static string FindRoot()
    {
        var d = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(d, "Site.csproj"))) d = Path.GetDirectoryName(d);
        return d;
    }

    static int FreePort()
    {
        // Port 0 makes the system pick a free port; the listener is stopped at once so the site
        // can bind that port later.
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    static void CopyDir(string from, string to)
    {
        Directory.CreateDirectory(to);
        // File.Copy without overwrite works because the target folder is new; subfolders are
        // copied depth first.
        foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
        foreach (var d in Directory.GetDirectories(from)) CopyDir(d, Path.Combine(to, Path.GetFileName(d)));
    }
}

/// <summary>One answer of the site: its address, HTML and the alerts its scripts raise.</summary>
public sealed class Page
{
    /// <summary>
    /// Url is the address after any redirects, which the tests check with EndsWith.
    /// </summary>
    public string Url, Html;
    public HtmlDocument Doc = new();
    /// <summary>
    /// Parsed once here; Node, RowField and Value all search Doc.
    /// </summary>
    public Page(string url, string html) { Url = url; Html = html; Doc.LoadHtml(html); }

    /// <summary>
    /// Only a script block whose content starts with alert('...') counts. The capture allows
    /// escaped characters, and Regex.Unescape turns them back, so alert('O\'Brien') reads O'Brien.
    /// Results keep page order.
    /// </summary>
    public IEnumerable<string> Alerts => Regex.Matches(Html, @"<script[^>]*>\s*alert\('((?:[^'\\]|\\.)*)'\)").Select(m => Regex.Unescape(m.Groups[1].Value));
    /// <summary>
    /// Null when the page raised no alert.
    /// </summary>
    public string Alert => Alerts.FirstOrDefault();

    /// <summary>The element whose id ends with the control's id.</summary>
    public HtmlNode Node(string id) => Doc.DocumentNode.Descendants().FirstOrDefault(n => n.Id == id || n.Id.EndsWith("_" + id));

    /// <summary>The name of a field in the table row that shows the given text (a grid's row control).</summary>
    public string RowField(string rowText, string field) =>
        Doc.DocumentNode.SelectNodes("//tr").Where(tr => WebUtility.HtmlDecode(tr.InnerText).Contains(rowText) && tr.SelectNodes(".//tr") == null)
            .SelectMany(tr => tr.Descendants()).Select(n => n.GetAttributeValue("name", "")).First(n => n.EndsWith("$" + field));

    /// <summary>A text box's value, a list's selected value, or an element's text.</summary>
    public string Value(string id)
    {
        // A missing control throws an exception naming the page address.
        var n = Node(id) ?? throw new Exception(id + " not on " + Url);
        // A list reads as a browser shows it: the first option marked selected, else the first
        // option, or null when the list has no options.
        if (n.Name == "select") return (n.SelectNodes(".//option[@selected]")?.FirstOrDefault() ?? n.SelectSingleNode(".//option"))?.GetAttributeValue("value", "");
        if (n.Name == "input") return WebUtility.HtmlDecode(n.GetAttributeValue("value", ""));
        // Other elements, such as labels, give their decoded text without surrounding whitespace.
        return WebUtility.HtmlDecode(n.InnerText).Trim();
    }
}

public sealed class Client
{
    readonly HttpClient http;
    /// <summary>
    /// Carries the sign-in cookies from login.aspx to later requests, so each Client acts as one
    /// browser session.
    /// </summary>
    public readonly CookieContainer Cookies = new();
    readonly string baseUrl;

    public Client(SiteFixture site)
    {
        baseUrl = site.BaseUrl;
        // Redirects are followed, so a page that sends the user to deny.aspx or login.aspx arrives
        // as that page's Url rather than as a redirect status.
        http = new HttpClient(new HttpClientHandler { CookieContainer = Cookies, AllowAutoRedirect = true }) { Timeout = TimeSpan.FromMinutes(5) };
    }

    Page Read(HttpResponseMessage r)
    {
        // .Result blocks. The body is read before the status check so the error message can
        // include it.
        string html = r.Content.ReadAsStringAsync().Result;
        // Any 4xx or 5xx status throws with the status, address and body.
        if ((int)r.StatusCode >= 400) throw new Exception(r.StatusCode + " " + r.RequestMessage.RequestUri + "\n" + html);
        // After redirects, RequestMessage.RequestUri is the last request made, so Url is the page
        // finally shown.
        return new Page(r.RequestMessage.RequestUri.ToString(), html);
    }

    public Page Get(string path) => Read(http.GetAsync(new Uri(new Uri(baseUrl), path)).Result);

    /// <summary>
    /// Unlike Get, a failing status makes GetByteArrayAsync throw HttpRequestException, which
    /// .Result wraps in AggregateException.
    /// </summary>
    public byte[] Bytes(string url) => http.GetByteArrayAsync(new Uri(new Uri(baseUrl), url)).Result;

    /// <summary>Posts the page's form back as a browser does: its fields, the changes given (a value null unticks),
    /// and the control clicked (a button, a link button's __doPostBack target or an auto-postback list).</summary>
    public Page Post(Page page, string click, Dictionary<string, string> changes = null, Dictionary<string, (string name, byte[] data)> files = null)
    {
        // Only the first form on the page is posted.
        var form = page.Doc.DocumentNode.SelectSingleNode("//form");
        var fields = new List<KeyValuePair<string, string>>();
        foreach (var n in form.Descendants().Where(n => n.Attributes["name"] != null))
        {
            string name = n.GetAttributeValue("name", ""), type = n.GetAttributeValue("type", "text").ToLower();
            // Buttons and file inputs are skipped. The clicked control is added further down, and
            // files come in through the files argument.
            if (n.Name == "input" && (type is "submit" or "button" or "image" or "file")) continue;
            // Unticked checkboxes and unchosen radios send nothing, as in a browser.
            if (n.Name == "input" && (type is "checkbox" or "radio") && n.Attributes["checked"] == null) continue;
            if (n.Name == "select")
            {
                var opts = n.SelectNodes(".//option")?.ToList() ?? [];
                var sel = opts.Where(o => o.Attributes["selected"] != null).ToList();
                // A single-choice list with nothing marked sends its first option; a multiple list
                // with nothing marked sends nothing.
                if (sel.Count == 0 && opts.Count > 0 && n.Attributes["multiple"] == null) sel.Add(opts[0]);
                // An option's text is used when it has no value attribute.
                foreach (var o in sel) fields.Add(new(name, WebUtility.HtmlDecode(o.GetAttributeValue("value", o.InnerText))));
                continue;
            }
            // A ticked checkbox without a value sends "on" and a textarea sends its text. Other
            // named elements, such as links, send nothing.
            if (n.Name is "input" or "textarea")
                fields.Add(new(name, WebUtility.HtmlDecode(n.Name == "textarea" ? n.InnerText : n.GetAttributeValue("value", type == "checkbox" ? "on" : ""))));
        }
        // Lets callers use a control's short id. For example, key txt_orderid matches any full
        // name ending in $txt_orderid.
        bool Match(string name, string key) => name == key || name.EndsWith("$" + key);
        foreach (var c in changes ?? new())
        {
            // The first matching form name wins. If none matches, the key is sent as given, which
            // is how a full name from RowField is used.
            string name = form.Descendants().Select(n => n.GetAttributeValue("name", "")).FirstOrDefault(nm => nm != "" && Match(nm, c.Key)) ?? c.Key;
            // Existing values are dropped first so the change replaces them. A null value leaves
            // the field out entirely, which unticks a checkbox.
            fields.RemoveAll(f => f.Key == name);
            if (c.Value != null) fields.Add(new(name, c.Value));
        }
        if (click != null)
        {
            // The clicked control is looked up by id suffix, then by name suffix, then by the
            // trimmed text of a link. First throws if nothing matches.
            var target = page.Node(click) ?? form.Descendants().FirstOrDefault(n => Match(n.GetAttributeValue("name", ""), click))
                ?? form.Descendants("a").First(a => a.InnerText.Trim() == click);
            string href = target.GetAttributeValue("href", "");
            // Matches __doPostBack('target','argument') or PostBackOptions("target" in a link's
            // href. Group 1 is the event target and group 2 the argument, which is empty when
            // absent.
            var m = Regex.Match(WebUtility.HtmlDecode(href), @"(?:__doPostBack\('|PostBackOptions\("")([^'""]*)(?:'\s*,\s*'([^']*))?");
            string tname = target.GetAttributeValue("name", "");
            // Event fields already on the page are removed so exactly one __EVENTTARGET is sent.
            fields.RemoveAll(f => f.Key is "__EVENTTARGET" or "__EVENTARGUMENT");
            // A postback link sets the event fields, and an auto-postback list names itself as the
            // target. An image button sends click coordinates name.x and name.y. Any other button
            // sends its own name and value, which tells the server which button was pressed.
            if (m.Success) { fields.Add(new("__EVENTTARGET", m.Groups[1].Value)); fields.Add(new("__EVENTARGUMENT", m.Groups[2].Value)); }
            else if (target.Name == "select") fields.Add(new("__EVENTTARGET", tname));
            else if (target.GetAttributeValue("type", "") == "image") { fields.Add(new(tname + ".x", "1")); fields.Add(new(tname + ".y", "1")); }
            else fields.Add(new(tname, WebUtility.HtmlDecode(target.GetAttributeValue("value", ""))));
        }
        // The form action is resolved against the page's own address; with no action, the page URL
        // is used.
        var url = new Uri(new Uri(page.Url), WebUtility.HtmlDecode(form.GetAttributeValue("action", page.Url)));
        HttpContent content;
        // Without files the fields go url-encoded; with files everything goes as multipart.
        if (files == null) content = new FormUrlEncodedContent(fields);
        else
        {
            var mp = new MultipartFormDataContent();
            foreach (var f in fields) mp.Add(new StringContent(f.Value), f.Key);
            foreach (var f in files)
            {
                // Each file key is matched to a field's full name by suffix; First throws if the
                // form has no such field.
                string name = form.Descendants().Select(n => n.GetAttributeValue("name", "")).First(nm => Match(nm, f.Key));
                // The server receives the given file name, such as notes.txt or face.bmp, with the
                // bytes.
                mp.Add(new ByteArrayContent(f.Value.data), name, f.Value.name);
            }
            content = mp;
        }
        return Read(http.PostAsync(url, content).Result);
    }

    /// <summary>
    /// Fetches the page first, so the post carries its current hidden fields.
    /// </summary>
    public Page Post(string path, string click, Dictionary<string, string> changes = null, Dictionary<string, (string name, byte[] data)> files = null) => Post(Get(path), click, changes, files);
}
