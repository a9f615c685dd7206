// Stand-in for Exchange Web Services: an HTTP listener that asks for credentials (Basic, as the real server can),
// takes CreateItem requests and stores each message as a file <n>.xml (user, to, subject, body) in its folder.
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace Stubs.Ews;

public static class EwsServer
{
    static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/", Types = "http://schemas.microsoft.com/exchange/services/2006/types", Messages = "http://schemas.microsoft.com/exchange/services/2006/messages";

    public static void Serve(int port, string dir)
    {
        Directory.CreateDirectory(dir);
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Console.WriteLine("Exchange Web Services stand-in on http://127.0.0.1:" + port + "/EWS/Exchange.asmx, messages in " + dir);
        while (true)
        {
            var ctx = listener.GetContext();
            try { Handle(ctx, dir); }
            catch (Exception e) { Answer(ctx, 500, Fault(e.Message)); }
        }
    }

    static void Handle(HttpListenerContext ctx, string dir)
    {
        string auth = ctx.Request.Headers["Authorization"];
        if (auth == null || !auth.StartsWith("Basic "))
        {
            ctx.Response.AddHeader("WWW-Authenticate", "Basic realm=\"EWS\"");
            Answer(ctx, 401, "");
            return;
        }
        // Only the name before ':' is kept and the password is never checked, so any Basic
        // credentials pass here, while Exchange rejects wrong ones with 401.
        string user = Encoding.UTF8.GetString(Convert.FromBase64String(auth[6..])).Split(':')[0];
        var message = XDocument.Load(ctx.Request.InputStream).Descendants(Messages + "CreateItem").Descendants(Types + "Message").FirstOrDefault();
        // Every operation other than CreateItem with a Message gets this fault with status 500,
        // while Exchange serves the others.
        if (message == null) { Answer(ctx, 500, Fault("Only CreateItem with a Message is served.")); return; }
        var stored = new XElement("message", new XAttribute("user", user),
            new XElement("to", string.Join(";", message.Descendants(Types + "ToRecipients").Descendants(Types + "EmailAddress").Select(e => e.Value))),
            new XElement("subject", (string)message.Element(Types + "Subject")),
            new XElement("body", (string)message.Element(Types + "Body")));
        stored.Save(Path.Combine(dir, DateTime.Now.Ticks + ".xml"));
        Answer(ctx, 200, new XDocument(new XElement(Soap + "Envelope", new XElement(Soap + "Body",
            new XElement(Messages + "CreateItemResponse", new XElement(Messages + "ResponseMessages",
                new XElement(Messages + "CreateItemResponseMessage", new XAttribute("ResponseClass", "Success"),
                    new XElement(Messages + "ResponseCode", "NoError"), new XElement(Messages + "Items"))))))).ToString());
    }

    static string Fault(string text) => new XElement(Soap + "Envelope", new XElement(Soap + "Body", new XElement(Soap + "Fault", new XElement("faultstring", text)))).ToString();

    static void Answer(HttpListenerContext ctx, int status, string xml)
    {
        var data = Encoding.UTF8.GetBytes(xml);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "text/xml; charset=utf-8";
        ctx.Response.OutputStream.Write(data);
        ctx.Response.Close();
    }
}
