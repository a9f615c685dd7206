/*
 * Renders a department drop-down as raw HTML into a Literal, with names attribute-encoded.
 * Choosing an option copies its value into the "dept" control found in the Literal's naming
 * container, or into the element with id "dept" when no such control exists.
 */
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

/// <summary>
/// 投票管理用到的界面方法
/// </summary>
public class VoteHelper
{
    /// <summary>
    /// 部门选择列表，选中后填入页面的 dept 文本框
    /// </summary>
    public static void SetPopDept(Literal lt)
    {
        Control box = lt.NamingContainer.FindControl("dept");
        string target = box == null ? "dept" : box.ClientID;
        DataSet ds = Vote.DBHelper.Instance.ExeDataSet(" select catname from users_dept order by orderid asc, id asc ");
        string html = "<select id=\"pop_dept\" onchange=\"document.getElementById('" + target + "').value=this.value;\"><option value=\"\">--</option>";
        foreach (DataRow dr in ds.Tables[0].Rows)
        {
            string name = HttpUtility.HtmlAttributeEncode(dr["catname"].ToString());
            html += "<option value=\"" + name + "\">" + name + "</option>";
        }
        lt.Text = html + "</select>";
    }
}
