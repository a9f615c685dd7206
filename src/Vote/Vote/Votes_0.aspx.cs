/*
 * Renders the public page for one voting subject. Page_Load reads the subject id from the query
 * string, loads the subject row and its first candidates in one batched query, and fills the
 * intro, title and date literals from that row. It binds the candidates to the list and builds the
 * login-status HTML from the current user's id, name and role.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Web.UI.HtmlControls;

namespace Vote.vote
{
    public partial class Votes_0 : System.Web.UI.Page
    {
        /// <summary>
        /// Holds the subject id, set from the sid query value in Page_Load; it is 0 until then.
        /// </summary>
        public int sid = 0;
        protected void Page_Load(object sender, EventArgs e)
        {

            {
                HtmlHead head = (HtmlHead)this.Page.Header;
                HtmlMeta meta = new HtmlMeta();
                meta.HttpEquiv = "官方说明";
                meta.Content = "本程序由示例团队开发，详见官网  http://www.vendor.example  联系QQ 10000   ";
                head.Controls.AddAt(0, meta);
            }
            // int.Parse throws when sid is missing or not numeric, so the page fails before any
            // query runs.
            sid = int.Parse(Request.QueryString["sid"]);


            // The batch yields two tables: Tables[0] is the subject row and Tables[1] holds at
            // most 12 candidates, ordered by orderid and then id.
            string cmdtext = " select * from  vote_subject where id=" + sid + " ; select  top 12  * from vote_candidate where sid=" + sid + "  order by orderid asc ,id asc   ";

            DataSet ds = DBHelper.Instance.ExeDataSet(cmdtext);

            if (ds.Tables[0].Rows.Count > 0)
            {

                // The empty catch drops a failure part-way; for example, if starttime cannot be
                // parsed, lt_s and lt_e both stay unset.
                try
                {
                    lt_intro.Text = ds.Tables[0].Rows[0]["law"].ToString().Replace("\r\n", "<br>");
                    lt_title.Text = this.Page.Title = ds.Tables[0].Rows[0]["votename"].ToString();
                    lt_s.Text = DateTime.Parse(ds.Tables[0].Rows[0]["starttime"].ToString()).ToString("yyyy-MM-dd");
                    lt_e.Text = DateTime.Parse(ds.Tables[0].Rows[0]["endtime"].ToString()).ToString("yyyy-MM-dd");

                }
                catch { }
            }
            // The candidate list is bound even when no subject row was found.
            dl_staff.DataSource = ds.Tables[1];
            dl_staff.DataBind();
            if (UserHelper.GetUserId > 0)
            {
                status.Text = "<span>您好,<a href=../myprofile.aspx >" + UserHelper.GetUserName + "</a></span> ";
                if (UserHelper.IsInAnyRoles("administrators"))
                {
                    status.Text += "<a href='../admin/'>管理中心</a>    ";
                }

                status.Text += " <a href='../Logout.aspx'>退出</a> ";
            }
            else
            {
                status.Text = "<a href='../login.aspx'>请登录</a>   ";
            }
        }


    }
}
