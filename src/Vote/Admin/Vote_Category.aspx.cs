/*
 * Admin page for vote categories: the grid is bound in markup, and this code deletes checked
 * categories, saves the per-row order values in one batch, and inserts new categories. Delete and
 * insert redirect to the same URL, so the page reloads with fresh data.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Security;
using System.Data.SqlClient;
using System.Web.UI.WebControls;
namespace Vote.Admin
{
public partial class Vote_Category :  System.Web.UI.Page
{
    protected void Page_Load(object sender, EventArgs e)
    {
         
    }

     
    string sql = "";

    protected void lb_delete_Click(object sender, EventArgs e)
    {
        string ids = SafeIds(Request["hf_ids"]);
        sql = " delete from vote_category where id in (" + ids + ")";
        if (ids != "")
            DBHelper.Instance.ExeNonquery(sql);

        Response.Redirect(Request.Url.PathAndQuery);
    }

    /// <summary>
    /// Keeps only the comma-separated parts that parse as integers, so "1,a,2" yields "1,2", and
    /// null or empty input yields "".
    /// </summary>
    private static string SafeIds(string ids)
    {
        if (string.IsNullOrEmpty(ids))
            return "";

        List<string> parts = new List<string>();
        foreach (string part in ids.Split(','))
        {
            int n;
            if (int.TryParse(part.Trim(), out n))
                parts.Add(n.ToString());
        }
        return string.Join(",", parts);
    }

    protected void lb_update_order_Click(object sender, EventArgs e)
    {
        sql = "";
        string id = "";
        string ordid = "";

        // Every grid row is read, with no row-type check; a row whose id or order text fails to
        // parse adds no statement.
        foreach (GridViewRow ri in GridView1.Rows)
        {
             
                id = (ri.FindControl("hf_id") as HiddenField).Value;
                ordid = (ri.FindControl("txt_orderid") as TextBox).Text;
                int idValue, ordValue;
                if (int.TryParse(id, out idValue) && int.TryParse(ordid, out ordValue))
                    sql += " update vote_category set orderid=" + ordValue + " where id=" + idValue + "; ";
           
        }

        if (sql != "")
        {
            DBHelper.Instance.ExeNonquery(sql);
            Helper.ResultRefresh(this, "更新成功");
        } 

    }
    protected void btn_add_Click(object sender, EventArgs e)
    {
        int orderid;
        // If the parse fails, orderid stays 0, so an empty order box inserts 0.
        int.TryParse(txt_orderid.Text, out orderid);
        // Doubling single quotes keeps the whole name inside one N'' Unicode literal.
        sql = " insert into vote_category (name,orderid) values(N'" + txt_catname.Text.Replace("'", "''") + "'," + orderid + ") ";
        DBHelper.Instance.ExeNonquery(sql);

        Response.Redirect(Request.Url.PathAndQuery);
    }
}
}
