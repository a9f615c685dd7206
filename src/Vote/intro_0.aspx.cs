/*
 * Shows one candidate's record in a FormView on first request. The candidate is chosen by query
 * "id" within the subject in query "sid" and read through Helper.GetCache.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace Vote
{
    public class Intro_0 : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected FormView fv_detail;

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!this.Page.IsPostBack)
            {
                string sid = Request.QueryString["sid"];
                string candidateId = Request.QueryString["id"];

                // The key holds only the candidate id, so requests for the same id share one
                // cached result.
                string cacheKey = "candidate_id_" + candidateId;
                // Both values go through int.Parse, so a missing or non-numeric id or sid throws
                // before the query runs.
                string sql = " select * from vote_candidate  WITH(NOLOCK)  where id=" + int.Parse(candidateId) + " and sid=" + int.Parse(sid) + "";
                DataSet detail = Helper.GetCache(cacheKey, sql) as DataSet;
                fv_detail.DataSource = detail;
                fv_detail.DataBind();
            }
        }
    }
}
