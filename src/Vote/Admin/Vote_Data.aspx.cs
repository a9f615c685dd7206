/*
 * Admin statistics for one vote subject over a date range: one batched query returns the total
 * votes, the distinct voters counted by votekey, and the ten IP and province pairs with the most
 * votes. The first load fills the subject list with up to 50 subjects, current ones first, sets
 * the range to the last seven days, and binds; after that, a subject change or the button rebinds.
 */
using System;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Web.Security;
using System.Data.SqlClient;
using System.Data;
namespace Vote.Admin 
{
    public partial class Vote_Data : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                string sql = "  select top 50 id, votename from vote_subject order by "+
" iscurrent desc, id desc ";
                DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                this.ddl_votesubject.DataSource = ds;
                this.ddl_votesubject.DataValueField = "id";
                this.ddl_votesubject.DataTextField = "votename";
                this.ddl_votesubject.DataBind();
                
                // Both dates are kept as yyyy-MM-dd text, and Bind parses them again on every run.
                txt_dt1.Text = DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd");
                txt_dt2.Text = DateTime.Now.ToString("yyyy-MM-dd");
                
                Bind();
            }
        }
        public void Bind()
        {
            // With no subjects in the list there is nothing to count, so the labels and grid keep
            // their previous content.
            if (ddl_votesubject.SelectedIndex == -1)
                return;

            String subid = ddl_votesubject.SelectedItem.Value;

            string sql = " select count(*) as totalcount from vote_votingdetail where sid=" + subid;
            if (txt_dt1.Text != "")
            {
                // Each text box is parsed and re-formatted, so only a formatted date reaches the
                // SQL; text that does not parse makes DateTime.Parse throw.
                sql += " and votedate>='" + DateTime.Parse(txt_dt1.Text).ToString("yyyy-MM-dd") + "'";
            }
            if (txt_dt2.Text != "")
            {
                // The end bound is exclusive and set one day later, so an end date of day D
                // becomes votedate < D+1 and covers all of day D.
                sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd") + "' ; ";
            }


            // Counts the groups of votekey, which gives the number of distinct voters; the same
            // date filter is repeated so that all three results cover one range.
            sql += @" select COUNT(*) as people from (select count(*) c from vote_votingdetail  where sid=" + subid;

            if (txt_dt1.Text != "")
            {
                sql += " and votedate>='" + DateTime.Parse(txt_dt1.Text).ToString("yyyy-MM-dd") + "'";
            }
            if (txt_dt2.Text != "")
            {
                sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd") + "'  ";
            }


            // The three selects come back in this order as Tables 0, 1 and 2, and the reads below
            // depend on that order.
            sql += " group by votekey ) T ";


            sql += "  select top 10  voteip as IP ,Province ,count(*) Count from vote_votingdetail where sid="+subid;

            if (txt_dt1.Text != "")
            {
                sql += " and votedate>='" + DateTime.Parse(txt_dt1.Text).ToString("yyyy-MM-dd") + "'";
            }
            if (txt_dt2.Text != "")
            {
                sql += " and votedate<'" + DateTime.Parse(txt_dt2.Text).AddDays(1).ToString("yyyy-MM-dd") + "'  ";
            }
            sql += @" group by voteip, province order by count(*)  desc  ";


            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            // A COUNT(*) select without grouping always returns one row, so Rows[0] exists in both
            // scalar tables.
            this.lbl_total.Text = ds.Tables[0].Rows[0][0].ToString();
            this.lbl_people.Text = ds.Tables[1].Rows[0][0].ToString();


            GridView1.DataSource = ds.Tables[2];
            GridView1.DataBind();

        }



        protected void ddl_votesubject_SelectedIndexChanged(object sender, EventArgs e)
        {
            Bind();
        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            Bind();
        }
    }
}
