/*
 * Shared helpers: connection strings, a 30-minute data cache, client-side alerts and redirects,
 * MD5 hashing, reading and editing appSettings in web.config as raw XML, and sending mail over
 * SMTP or through an Exchange Web Services SOAP request. Both mail senders read their settings
 * from the first table of ~/app_data/email.xml through ReadConfigValue.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Xml;

/// <summary>
/// 公共方法：连接串、缓存、提示、加密、配置、邮件
/// </summary>
public class Helper
{
    public static string GetCon()
    {
        return GetCon("connectionString");
    }

    public static string GetCon(string name)
    {
        // Names match without regard to case; an unknown name returns null instead of throwing.
        foreach (ConnectionStringSettings cs in ConfigurationManager.ConnectionStrings)
        {
            if (string.Equals(cs.Name, name, StringComparison.OrdinalIgnoreCase))
                return cs.ConnectionString;
        }
        return null;
    }

    public static object GetCache(string key, string sql)
    {
        Cache cache = HttpRuntime.Cache;
        object o = cache[key];
        if (o == null)
        {
            o = Vote.DBHelper.Instance.ExeDataSet(sql);
            // The SQL runs only on a cache miss, and the entry has an absolute 30-minute expiry,
            // so callers may see data up to 30 minutes old.
            cache.Insert(key, o, null, DateTime.Now.AddMinutes(30), Cache.NoSlidingExpiration);
        }
        return o;
    }

    private static string JsString(string s)
    {
        // Backslashes are escaped first, so the backslashes added before quotes and line breaks
        // are not doubled again. The result fits inside a single-quoted JavaScript string.
        return (s ?? "").Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", "\\r").Replace("\n", "\\n");
    }

    private static void Script(Page page, string js)
    {
        // The key includes the script's hash, so different messages on one page register
        // separately, while an identical script is emitted only once.
        page.ClientScript.RegisterStartupScript(typeof(Helper), "result" + js.GetHashCode(), "<script>" + js + "</script>");
    }

    public static void Result(Page page, string msg)
    {
        Script(page, "alert('" + JsString(msg) + "');");
    }

    public static void Result(Page page, string msg, string url)
    {
        Script(page, "alert('" + JsString(msg) + "');location.href='" + JsString(url) + "';");
    }

    public static void ResultRefresh(Page page, string msg)
    {
        // Setting location.href to itself reloads the page with a GET after the alert closes, so
        // the form is not posted again.
        Script(page, "alert('" + JsString(msg) + "');location.href=location.href;");
    }

    public static void Refresh()
    {
        // Redirect with its default argument ends the request by aborting the thread, so code
        // after this call does not run.
        HttpContext.Current.Response.Redirect(HttpContext.Current.Request.Url.PathAndQuery);
    }

    public static string Encrypt(string s)
    {
        using (MD5 md5 = MD5.Create())
        {
            // Hashes the UTF-16 bytes and returns uppercase hex pairs joined by hyphens, 47
            // characters for the 16-byte hash. Null hashes like an empty string.
            return BitConverter.ToString(md5.ComputeHash(Encoding.Unicode.GetBytes(s ?? "")));
        }
    }

    private static string WebconfigPath
    {
        get { return HttpContext.Current.Server.MapPath("~/web.config"); }
    }

    public static string GetWebconfig(string key)
    {
        XmlDocument doc = new XmlDocument();
        doc.Load(WebconfigPath);
        // Reads the file from disk on every call rather than the loaded configuration; a missing
        // key gives an empty string.
        XmlElement add = doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']") as XmlElement;
        return add == null ? "" : add.GetAttribute("value");
    }

    public static void UpdateWebconfig(string key, string value)
    {
        XmlDocument doc = new XmlDocument();
        // Keeps the file's existing formatting when it is saved. Saving web.config makes ASP.NET
        // restart the application.
        doc.PreserveWhitespace = true;
        doc.Load(WebconfigPath);
        XmlElement add = doc.SelectSingleNode("/configuration/appSettings/add[@key='" + key + "']") as XmlElement;
        add.SetAttribute("value", value);
        doc.Save(WebconfigPath);
    }

    public static bool IsUseAd
    {
        get { return GetWebconfig("isusead") == "1"; }
    }

    public static DataSet Readxml(string path)
    {
        DataSet ds = new DataSet();
        ds.ReadXml(HttpContext.Current.Server.MapPath(path));
        return ds;
    }

    public static DataTable ReadConfigXml(string path)
    {
        return Readxml(path).Tables[0];
    }

    public static object ReadConfigValue(DataTable table, string key)
    {
        foreach (DataRow row in table.Rows)
        {
            // The first column is the key and the second the value; the first matching row wins,
            // and no match returns null.
            if (row[0].ToString() == key)
                return row[1];
        }
        return null;
    }

    public static void SendmailViaNet(string to, string subject, string body)
    {
        DataTable c = ReadConfigXml("~/app_data/email.xml");
        MailMessage mail = new MailMessage(new MailAddress(ReadConfigValue(c, "mail") + "", ReadConfigValue(c, "friendlyname") + ""), new MailAddress(to));
        mail.Subject = subject;
        mail.Body = body;
        mail.BodyEncoding = Encoding.UTF8;
        // A missing or non-numeric port makes int.Parse throw before anything is sent.
        SmtpClient smtp = new SmtpClient(ReadConfigValue(c, "smtp") + "", int.Parse(ReadConfigValue(c, "port") + ""));
        smtp.EnableSsl = ReadConfigValue(c, "isssl") + "" == "1";
        // Credentials are set only when a user name is configured.
        if (ReadConfigValue(c, "username") + "" != "")
            smtp.Credentials = new NetworkCredential(ReadConfigValue(c, "username") + "", ReadConfigValue(c, "password") + "");
        smtp.Send(mail);
    }

    public static void SendmailViaEWS(string to, string subject, string body)
    {
        DataTable c = ReadConfigXml("~/app_data/email.xml");
        string x = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
            + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:t=\"http://schemas.microsoft.com/exchange/services/2006/types\" xmlns:m=\"http://schemas.microsoft.com/exchange/services/2006/messages\">"
            + "<soap:Header><t:RequestServerVersion Version=\"" + XmlEscape(ReadConfigValue(c, "ews_exchangeversion") + "") + "\" /></soap:Header>"
            + "<soap:Body><m:CreateItem MessageDisposition=\"SendOnly\"><m:Items><t:Message>"
            + "<t:Subject>" + XmlEscape(subject) + "</t:Subject><t:Body BodyType=\"HTML\">" + XmlEscape(body) + "</t:Body>"
            + "<t:ToRecipients><t:Mailbox><t:EmailAddress>" + XmlEscape(to) + "</t:EmailAddress></t:Mailbox></t:ToRecipients>"
            + "</t:Message></m:Items></m:CreateItem></soap:Body></soap:Envelope>";
        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(ReadConfigValue(c, "ews_exchangewebservice") + "");
        req.Method = "POST";
        req.ContentType = "text/xml; charset=utf-8";
        req.Credentials = new NetworkCredential(ReadConfigValue(c, "ews_username") + "", ReadConfigValue(c, "ews_password") + "", ReadConfigValue(c, "ews_domain") + "");
        byte[] data = Encoding.UTF8.GetBytes(x);
        using (Stream s = req.GetRequestStream())
        {
            s.Write(data, 0, data.Length);
        }
        using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
        using (StreamReader r = new StreamReader(resp.GetResponseStream()))
        {
            string answer = r.ReadToEnd();
            // Success is recognised only by a success ResponseClass in the reply; any other reply
            // becomes the exception message. GetResponse itself throws on HTTP error statuses.
            if (answer.IndexOf("ResponseClass=\"Success\"") < 0)
                throw new InvalidOperationException(answer);
        }
    }

    private static string XmlEscape(string s)
    {
        return System.Security.SecurityElement.Escape(s ?? "");
    }
}
