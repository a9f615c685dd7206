/*
 * Picks a vote subject and redirects to the page for its theme. With query "sid" it reads that
 * subject; without it, it reads the one flagged current, or else the newest. Theme "0" to "3" maps
 * to votes_0.aspx through votes_3.aspx, with the subject id passed on.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.Caching;

namespace Vote.vote
{
    public class _default : System.Web.UI.Page
    {
        protected HtmlForm form1;

        protected void Page_Load(object sender, EventArgs e)
        {

            CopyRight.Check(this.Page);

            int sid = -1;
            string theme = "0";
            string safesql = "";
            if (Request.QueryString["sid"] != null)
            {
                // int.Parse throws on a non-numeric sid before any query runs.
                safesql = " select top 1 id , theme from vote_subject  where id=" + int.Parse(Request.QueryString["sid"]) + "";
            }
            else
            {
                // iscurrent descending puts a flagged subject first; among equals the highest id
                // wins.
                safesql = " select top 1 id , theme from vote_subject  order by iscurrent desc, id desc ";
            }
            SqlDataReader dr = DBHelper.Instance.ExeDataReader(safesql);
            try
            {
                dr.Read();
                // With no row, sid stays -1 and theme "0", so the visitor goes to
                // votes_0.aspx?sid=-1.
                if (dr.HasRows)
                {
                    sid = int.Parse(dr["id"].ToString());
                    theme = dr["theme"].ToString();
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Any other theme value skips every case, and no redirect happens.
            switch (theme)
            {
                case "0":
                    // Passing true ends the response here, so the break is not reached.
                    Response.Redirect("votes_0.aspx?sid=" + sid, true);
                    break;
                case "1":
                    Response.Redirect("votes_1.aspx?sid=" + sid, true);
                    break;
                case "2":
                    Response.Redirect("votes_2.aspx?sid=" + sid, true);
                    break;
                case "3":
                    Response.Redirect("votes_3.aspx?sid=" + sid, true);
                    break;
            }
        }
    }
}
