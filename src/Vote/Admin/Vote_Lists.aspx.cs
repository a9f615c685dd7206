/*
 * Admin page for vote subjects, with the grid bound through markup data sources; this code deletes
 * checked subjects, shows each row's current state as an icon, and marks one subject as current.
 * Setting the current subject clears the flag on every subject and then sets it on the chosen one.
 */
using System;
using System.Web;
using System.Collections.Generic;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Security;
using System.Data.SqlClient;
using System.Data;
using System.Web.UI.WebControls;
namespace  Vote.Admin
{
   
public partial class Vote_Lists : System.Web.UI.Page
{

    protected void Page_Load(object sender, EventArgs e)
    {
        
    }

     

    string sql = "";

    protected void lb_delete_Click(object sender, EventArgs e)
    {
        string ids = SafeIds(Request["hf_ids"]);
        sql = " delete from vote_subject where id in (" + ids + ")";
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

    protected void GridView1_RowDataBound(object sender, GridViewRowEventArgs e)
    {

        if (e.Row.RowType == DataControlRowType.DataRow)
        {
            DataRowView data = e.Row.DataItem as DataRowView;

             

            GridViewRow row = e.Row;

            ImageButton lb_delete = row.FindControl("ImageButton1") as ImageButton;
            

             
            // The row's ImageButton1 shows star-off when iscurrent is "0" and the other icon for
            // any other value.
            if ( data["iscurrent"].ToString() == "0")
            {
               
                lb_delete.ImageUrl = "images/star-off.gif";
            }
            else
            {
                lb_delete.ImageUrl = "images/onCorrect.gif";
            }


        }
    }
    protected void GridView1_RowCommand(object sender, GridViewCommandEventArgs e)
    {
        string sql = "";

        if (e.CommandName.ToString() == "setcurrent")
        {

            int id;
            // A non-numeric argument ends the command with no change.
            if (!int.TryParse(Convert.ToString(e.CommandArgument), out id))
                return;
             
            // Both updates run in one batch: every subject is cleared first, then only @id is set,
            // so this path leaves exactly that one subject flagged.
            sql = " declare @id int " +
                                "\r\nset @id=" + id + "  update vote_subject "
                                + " set iscurrent=0 ; update vote_subject set iscurrent=1 where id=@id\r\n";
             
            DBHelper.Instance.ExeNonquery(sql);
            // Rebinding runs the grid's data source again, so the icons show the new current
            // subject.
            GridView1.DataBind();

        }
    }
}
}
