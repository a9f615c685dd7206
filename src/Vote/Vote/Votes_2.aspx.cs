/*
 * Renders a subject's voting page: title, start and end dates, rules text, and up to 12 candidates
 * in a repeater. It shows either the vote panels or the already-voted panels, depending on the
 * hasvote_ cookie that Multi_Poll sets after a ballot. It also builds a status bar with a greeting
 * and logout link for signed-in users (plus a management link for administrators), or a login link
 * otherwise.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;


namespace Vote.vote
{
    public class Votes_2 : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected Literal lt_title;
        protected Literal lt_s;
        protected Literal lt_e;
        protected Label lt_intro;
        protected PlaceHolder pnl_voted2;
        protected PlaceHolder pnl_vote2;
        protected Repeater dl_staff;
        protected PlaceHolder pnl_voted;
        protected PlaceHolder pnl_vote;
        protected Label status;

        public int sid = 0;
        /// <summary>
        /// Holds the subject's counts value as text; it stays "0" when there is no subject row or
        /// the read fails first.
        /// </summary>
        public string MAX = "0";


        protected void Page_Load(object sender, EventArgs e)
        {
         
            sid = int.Parse(Request.QueryString["sid"]);
            // One batch yields two tables: Tables[0] is the subject row, Tables[1] the first 12
            // candidates by orderid, then id.
            string safesql = "   select * from  vote_subject where id=" + sid + " ; select top  12  * from vote_candidate where sid=" + sid + "  order by orderid asc,id asc ";
            DataSet vs = DBHelper.Instance.ExeDataSet(safesql);


            if (vs.Tables[0].Rows.Count > 0)
            {
                // A failure stops at that field, so earlier fields stay set: a bad starttime
                // leaves lt_s and lt_e empty but the title and rules filled.
                try
                {
                    MAX = vs.Tables[0].Rows[0]["counts"].ToString();
                    
                    // Line breaks in the rules become <br> so they show in the label.
                    this.lt_intro.Text = vs.Tables[0].Rows[0]["law"].ToString().Replace("\r\n","<br>");
                    this.lt_title.Text = this.Page.Title = vs.Tables[0].Rows[0]["votename"].ToString();
                    this.lt_s.Text = DateTime.Parse(vs.Tables[0].Rows[0]["starttime"].ToString()).ToString("yyyy-MM-dd");
                    this.lt_e.Text = DateTime.Parse(vs.Tables[0].Rows[0]["endtime"].ToString()).ToString("yyyy-MM-dd");
                }
                catch (Exception ss)
                {
                }

            }
            // Candidates are bound even when the subject row is missing.
            dl_staff.DataSource = vs.Tables[1];
            dl_staff.DataBind();
            // Both panel pairs switch together, so the page never shows vote and voted content at
            // once.
            if (Request.Cookies["hasvote_" + sid] == null)
            {
                pnl_vote.Visible = true;
                pnl_voted.Visible = false;

                pnl_vote2.Visible = true;
                pnl_voted2.Visible = false;
            }
            else
            {
                pnl_vote.Visible = false;
                pnl_voted.Visible = true;


                pnl_vote2.Visible = false;
                pnl_voted2.Visible = true;
            }


            if (UserHelper.GetUserId > 0)
            {
                this.status.Text = "<span>您好,<a href=../myprofile.aspx >" + UserHelper.GetUserName + "</a></span> ";

                if (UserHelper.IsInAnyRoles("administrators"))
                {
                    this.status.Text += "<a href='../admin/'>管理中心</a>    ";
                }

                this.status.Text += " <a href='../Logout.aspx'>退出</a> ";


            }
            else
            {
                this.status.Text = "<a href='../login.aspx'>请登录</a>   ";
            }





        }
    }
}
