/*
 * Inserts a meta tag at index 0 of the page head, so it comes before the other head controls;
 * pages without a server-side head are left unchanged.
 */
using System.Web.UI;
using System.Web.UI.HtmlControls;

/// <summary>
/// 在页面头部加上程序说明
/// </summary>
public class CopyRight
{
    public static void Check(Page page)
    {
        if (page.Header == null)
            return;
        HtmlMeta meta = new HtmlMeta();
        meta.HttpEquiv = "官方说明";
        meta.Content = "本程序由示例团队开发";
        page.Header.Controls.AddAt(0, meta);
    }
}
