/*
 * Records one visitor's ballot for several candidates of the subject whose id is in query "sid".
 * Page_Load copies the subject's counts, maxperperson and voteby into hidden fields. It disables
 * voting outside the start/end window and hides the button when a hasvote_ cookie for this subject
 * exists. pollBtn_Click then runs these checks in order, and any failure stops it before anything
 * is written: cookie, session captcha, IP block list, per-IP time window in votebyip mode,
 * candidate count, and candidate ids. Only then does it insert a detail row and raise the tally
 * for each chosen candidate, and set the cookie.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Web.Caching;
using System.IO;

namespace Vote.vote
{
    public class Multi_Poll : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HiddenField hf_voteby;
        protected HiddenField hf_counts;
        protected HiddenField hf_maxperson;
        protected HiddenField hf_cookie_times;
        protected HiddenField hf_cookie_ulists;
        protected HtmlTableRow tr_user;
        protected Label lbl_label1name;
        protected TextBox txt_label1value;
        protected HtmlTableRow tr_pwd;
        protected Label lbl_label2name;
        protected TextBox txt_label2value;
        protected Label passwordLab;
        protected HtmlInputText VerifyCode;
        protected Label staffList;
        protected TextBox txt_ip;
        protected LinkButton pollBtn;

        /// <summary>
        /// Parsed in Page_Load on every request, postbacks included, so pollBtn_Click sees it. A
        /// missing or non-numeric sid makes int.Parse throw.
        /// </summary>
        private int sid = 0;
        public string cookiepre = "";

        protected void Page_Load(object sender, EventArgs e)
        {

            sid = int.Parse(Request.QueryString["sid"]);

            if (!Page.IsPostBack)
            {
                // pollBtn_Click uses the same key and query, so both read one cached DataSet.
                string cacheKey = "vote_" + sid;
                string safesql = " select * from vote_subject   WITH(NOLOCK)  where id=" + sid + "";
                DataSet cacheVote = Helper.GetCache(cacheKey, safesql) as DataSet;
                if (cacheVote.Tables[0].Rows.Count > 0)
                {
                    // A parse failure in any of these fields is swallowed, leaving the button
                    // enabled and any remaining date check skipped.
                    try
                    {
                        this.hf_counts.Value = cacheVote.Tables[0].Rows[0]["counts"].ToString();
                        this.hf_maxperson.Value = cacheVote.Tables[0].Rows[0]["maxperperson"].ToString();
                        this.hf_voteby.Value = cacheVote.Tables[0].Rows[0]["voteby"].ToString();

                        DateTime s = DateTime.Parse(cacheVote.Tables[0].Rows[0]["starttime"].ToString());
                        // One day is added so voting stays open through the whole end day. An end
                        // time at midnight keeps the poll open until the following midnight.
                        DateTime e1 = DateTime.Parse(cacheVote.Tables[0].Rows[0]["endtime"].ToString()).AddDays(1);

                        // A date in year 1900 counts as "no limit" and skips that check.
                        if (s.Year != 1900)
                        {

                            if (s > DateTime.Now)
                            {
                                pollBtn.Enabled = false;
                                Helper.Result(this.Page, "投票还未开始");
                                // Returning here also skips filling txt_ip and the cookie check
                                // below.
                                return;
                            }
                        }

                        if (e1.Year != 1900)
                        {

                            if (e1 < DateTime.Now)
                            {
                                pollBtn.Enabled = false;
                                Helper.Result(this.Page, "投票已经结束");
                                return;

                            }
                        }





                    }
                    catch
                    {
                    }
                }

                this.txt_ip.Text = Request.UserHostAddress;


                if (Request.Cookies["hasvote_" + sid] == null)
                {


                }
                else
                {
                    // maxperperson is shown as a number of hours between votes.
                    Helper.Result(this.Page, this.hf_maxperson.Value + "小时只能投一次，您已经投过了");
                    pollBtn.Visible = false;
                }
            }
        }

        /// <summary>
        /// Opens its own connection for each call and parses the single scalar as an int. The using
        /// blocks close it even when the query throws.
        /// </summary>
        private int CountRows(string sql, params SqlParameter[] pars)
        {
            using (SqlConnection countConn = new SqlConnection(Helper.GetCon("Connectionstring")))
            using (SqlCommand countCmd = new SqlCommand(sql, countConn))
            {
                countCmd.Parameters.AddRange(pars);
                countConn.Open();
                return int.Parse(countCmd.ExecuteScalar().ToString());
            }
        }

        protected void pollBtn_Click(object sender, EventArgs e)
        {
            string ip = Request.UserHostAddress;


            if (Request.Cookies["hasvote_" + sid] != null)
            {
                RegisterClientScriptBlock("err1", "<script>alert('你已经投过票了!')</script>");
                return;
            }

            // Replaces the hidden-field values posted back from the browser with the stored
            // settings when the subject row exists. Otherwise the posted values are used.
            DataSet voteSettings = Helper.GetCache("vote_" + sid, " select * from vote_subject   WITH(NOLOCK)  where id=" + sid + "") as DataSet;
            if (voteSettings != null && voteSettings.Tables.Count > 0 && voteSettings.Tables[0].Rows.Count > 0)
            {
                this.hf_counts.Value = voteSettings.Tables[0].Rows[0]["counts"].ToString();
                this.hf_maxperson.Value = voteSettings.Tables[0].Rows[0]["maxperperson"].ToString();
                this.hf_voteby.Value = voteSettings.Tables[0].Rows[0]["voteby"].ToString();
            }

            // A missing session code is reported as expired, and the vote stops.
            if (Session["GetCode"] == null)
            {

                this.Page.RegisterClientScriptBlock("error",
                      "<script>alert('验证码过期，请单击验证码重新输入');</script>");

                return;
            }

            //验证码效验
            if (VerifyCode.Value.ToLower().Trim() != Session["GetCode"].ToString().ToLower().Trim())
            {
                // The comparison trims both sides and ignores case.
                pollBtn.Enabled = true;
                this.Page.RegisterClientScriptBlock("error",
                       "<script>alert('验证码错误，请单击验证码重新输入');</script>");
                return;

            }
            // Cleared only after a match, so each code serves one successful submission and a
            // retry needs a new one.
            Session["GetCode"] = null;

            // Any row for this address in vote_ip_block stops the vote.
            int badBoy = CountRows("  select count(*) from vote_ip_block where ip=@ip ", new SqlParameter("@ip", ip));
            if (badBoy > 0)
            {
                Helper.Result(this.Page, "系统检测到该IP投票异常，已经暂停该IP进行投票");
                return;
            }


            // Other voteby values skip the time-window check and rely on the cookie alone.
            if (this.hf_voteby.Value == "votebyip")
            {
                // 判断该IP是否已经在指定时间内投过票了（相对时间）.
                // 默认的投票方式是：一个IP只能在指定时间内投一次
                DateTime dt_temp = DateTime.Now.AddHours(0 - float.Parse(this.hf_maxperson.Value));
                // The window reaches maxperperson hours back. "24" finds any vote from this IP for
                // this subject in the last day, and because float.Parse is used, "0.5" means 30
                // minutes.
                int vote_result = CountRows("  select count(*)     from vote_votingdetail  WITH(NOLOCK) where votedate>@votedate and voteip=@voteip and sid=" + sid,
                    new SqlParameter("@votedate", dt_temp), new SqlParameter("@voteip", ip));
                if (vote_result > 0)
                {
                    RegisterClientScriptBlock("err1", "<script>alert('该IP已经进行投票，" + this.hf_maxperson.Value + "小时只能投一次。!')</script>");
                    return;
                }
            }

            // The ids come from query "ids", split on ';', with empties and duplicates dropped:
            // "3;5;;5" becomes ["3","5"].
            string[] ckb = Server.UrlDecode(Request.QueryString["ids"]).Split(';').Where(str => str != "").Distinct().ToArray();
            // counts caps the number of distinct candidates per ballot.
            if (ckb.Length > int.Parse(this.hf_counts.Value))
            {
                Helper.Result(this.Page, "最多只能选择" + this.hf_counts.Value + "人");
                return;
            }
            foreach (string str in ckb)
            {
                // Every id must be a candidate of this subject; one unknown id rejects the whole
                // ballot before any row is written.
                if (CountRows(" select count(*) from vote_candidate where id=@id and sid=" + sid, new SqlParameter("@id", str)) == 0)
                {
                    Helper.Result(this.Page, "请选择候选人");
                    return;
                }
            }

            SqlConnection conn = new SqlConnection(Helper.GetCon("Connectionstring"));

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = conn;
            conn.Open();
            string sql = "";
            foreach (string str in ckb)
            {

                if (str != "")
                {
                    // The command is reused for each candidate, so the parameters are cleared
                    // first; otherwise AddRange would add the same names twice.
                    cmd.Parameters.Clear();

                    SqlParameter[] sqlpars = {			
											  new SqlParameter("@candidateid",str),                                            
											  new SqlParameter("@votekey","cookie"),
											  new SqlParameter("@voteip",ip),
											  new SqlParameter("@votedate",DateTime.Now),
											  new SqlParameter("@sid",sid)
		                                     };
                    cmd.Parameters.AddRange(sqlpars);
                    // One batch per candidate looks up the candidate's name, stores the detail row
                    // with votekey "cookie", then adds one to that candidate's polling count.
                    sql = " declare @candidatename nvarchar(100)  select @candidatename=username from vote_candidate where id=@candidateid ;  insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid) values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    sql += "update vote_candidate set polling=polling+1 where id=@candidateid and sid=" + sid + "";
                    cmd.CommandText = sql;
                    cmd.ExecuteNonQuery();

                }

            }
            conn.Close();
            // The cookie lasts maxperperson hours with path "/", so Votes_2 and Page_Load here,
            // which test the same hasvote_ name, treat the visitor as having voted.
            Response.Cookies["hasvote_" + sid].Value = "www_example_org";
            Response.Cookies["hasvote_" + sid].Expires = DateTime.Now.AddHours(double.Parse(this.hf_maxperson.Value));
            Response.Cookies["hasvote_" + sid].Path = "/";
            // Closes the layer dialogs of the parent page that hosts this one.
            this.Page.RegisterClientScriptBlock("this", "<script>alert('投票成功'); parent.layer.closeAll();</script>");
        }
    }
}
