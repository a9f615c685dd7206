/*
 * Searches the directory for person accounts whose account name contains a key, and copies a fixed
 * set of attributes into ADUserInfo objects. SearchAdUsers binds with the path and credentials
 * from app settings and runs one paged search. Each result goes through Prop, which turns absent
 * or empty attributes into empty strings, so every field stays non-null.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.Web.Configuration;

/// <summary>
/// 域用户信息（字段不为 null）
/// </summary>
public class ADUserInfo
{
    public string Username = "";
    public string DisplayName = "";
    public string Email = "";
    public string Tel = "";
    public string Fax = "";
    public string Mobile = "";
    public string Office = "";
    public string City = "";
    public string Title = "";
    public string Department = "";
    public string Company = "";
}

/// <summary>
/// 读取域（LDAP）用户，路径、账户、密码见 web.config 的 adpath、aduser、adpassword
/// </summary>
public class ADHelper
{
    public static string Prop(SearchResult r, string name)
    {
        // Only the first value of a multi-valued attribute is returned.
        return r.Properties.Contains(name) && r.Properties[name].Count > 0 ? r.Properties[name][0].ToString() : "";
    }

    public static List<ADUserInfo> SearchAdUsers(string key)
    {
        DirectoryEntry entry = new DirectoryEntry(WebConfigurationManager.AppSettings["adpath"], WebConfigurationManager.AppSettings["aduser"], WebConfigurationManager.AppSettings["adpassword"]);
        DirectorySearcher ds = new DirectorySearcher(entry);
        // An empty key matches every account with a lone wildcard. Any other key is wrapped in
        // wildcards, so "li" matches any name containing "li".
        ds.Filter = "(&(objectClass=user)(objectCategory=person)(samaccountname=" + (key == "" ? "*" : "*" + key + "*") + "))";
        // A non-zero page size makes the search fetch results page by page instead of stopping at
        // the server's size limit.
        ds.PageSize = 1000;
        List<ADUserInfo> list = new List<ADUserInfo>();
        foreach (SearchResult r in ds.FindAll())
        {
            ADUserInfo u = new ADUserInfo();
            u.Username = Prop(r, "samaccountname");
            u.DisplayName = Prop(r, "displayname");
            u.Email = Prop(r, "mail");
            u.Tel = Prop(r, "telephonenumber");
            u.Fax = Prop(r, "facsimiletelephonenumber");
            u.Mobile = Prop(r, "mobile");
            u.Office = Prop(r, "physicaldeliveryofficename");
            u.City = Prop(r, "l");
            u.Title = Prop(r, "title");
            u.Department = Prop(r, "department");
            u.Company = Prop(r, "company");
            list.Add(u);
        }
        return list;
    }
}
