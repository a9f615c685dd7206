/*
 * Runs the voting dialog for one subject and candidate, both chosen by the sid and id query
 * values. Each request keeps a random per-browser prefix in the "cookiepre" cookie. On the first
 * request, GetVoteBy checks the voting window and sets up the identity field for the subject's
 * voteby mode, GetCookie copies the per-subject cookie counters into hidden fields, and the
 * candidate list is bound from cache. On postback, pollBtn_Click reloads the subject settings and
 * enforces the per-subject vote limit. StartVote then enforces the per-candidate limit, writes a
 * vote_votingdetail row keyed by the mode's identity and increments the candidate's polling total.
 * Hidden fields and the identity text box carry state from the first request to the postback.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Web.Configuration;

namespace Vote
{
    public partial class Poll_0 : System.Web.UI.Page
    {

        /// <summary>
        /// Subject id and preselected candidate id, both parsed from the query string on every
        /// request, postbacks included.
        /// </summary>
        int sid = 0;
        int id = 0;
        protected void Page_Load(object sender, EventArgs e)
        {
            sid = int.Parse(Request.QueryString["sid"]);
            id = int.Parse(Request.QueryString["id"]);



            // A fresh 8-character prefix is made on every request, but it is kept only when the
            // browser has no cookiepre cookie; otherwise the stored value replaces it.
            cookiepre = Guid.NewGuid().ToString().Substring(0, 8);

            if (Request.Cookies["cookiepre"] == null)
            {
                Response.Cookies["cookiepre"].Value = cookiepre;
                // The expiry uses the cookie_hour setting held in time; double.Parse throws if
                // that setting is missing or not numeric.
                Response.Cookies["cookiepre"].Expires = DateTime.Now.AddHours(double.Parse(time));
                Response.Cookies["cookiepre"].Path = "/";
            }
            else
            {
                cookiepre = Request.Cookies["cookiepre"].Value;
            }


            // Setup runs only on the first request; on postback the hidden fields, text box and
            // list keep their values through the posted form and view state.
            if (!this.Page.IsPostBack)
            {

                GetVoteBy(sid);
                GetCookie();

                string cacheKey = "candi_" + sid;
                string cachesql = " select id, username from vote_candidate   WITH(NOLOCK)  where sid=" + sid + " order by orderid asc ";

                // The candidate DataSet comes from Helper.GetCache under a per-subject key, so
                // later edits to candidates may not appear at once.
                DataSet ds = Helper.GetCache(cacheKey, cachesql) as DataSet;

                staffs.DataSource = ds;
                staffs.DataTextField = "username";
                staffs.DataValueField = "id";
                staffs.DataBind();
                // Preselects the candidate whose id came in the query string.
                staffs.SelectedValue = id.ToString();
            }
        }

        /// <summary>
        /// Reads the subject's settings into hidden fields, hides the vote button outside the
        /// voting window, and sets up the identity row for the voteby mode. It returns early when
        /// the window is closed, which skips the mode setup.
        /// </summary>
        public void GetVoteBy(int sid)
        {
            string cacheKey = "vote_" + sid;
            string cachesql = " select * from vote_subject   WITH(NOLOCK)  where id=" + sid;

            DataSet ds = Helper.GetCache(cacheKey, cachesql) as DataSet;

            // Rows[0] assumes the subject exists; a missing subject throws here.
            DataRow dr = ds.Tables[0].Rows[0];

            DateTime starttime = DateTime.Parse(dr["starttime"].ToString());
            // One day is added so the end date itself stays open; for example, an end stored as
            // midnight stays open until midnight of the following day.
            DateTime endtime = DateTime.Parse(dr["endtime"].ToString()).AddDays(1);

            string voteby = dr["voteby"].ToString();
            string counts = dr["counts"].ToString();
            string maxperson = dr["maxperperson"].ToString();
            hf_voteby.Value = voteby;
            hf_counts.Value = counts;
            hf_maxperson.Value = maxperson;


            if (starttime.Year != 1900)
            {
                if (starttime > DateTime.Now)
                {
                    Helper.Result(this, "投票还未开始");
                    pollBtn.Visible = false;
                    pollBtn.Enabled = false;
                    // Returning here skips the voteby switch, so the identity labels and fields
                    // keep their markup defaults.
                    return;

                }
            }

            if (endtime.Year != 1900)
            {
                if (endtime < DateTime.Now)
                {
                    pollBtn.Enabled = false;
                    pollBtn.Visible = false;
                    Helper.Result(this, "投票已经结束");
                    return;
                }
            }



            // Each mode sets the label and, except votebyusername, pre-fills and locks the
            // identity value that later becomes votekey. A value matching no case leaves the
            // defaults in place.
            switch (voteby)
            {
                case "votebyloginname":


                    if (UserHelper.GetUserId <= 0)
                    {
                        // An anonymous user gets a script that shows an alert and closes this
                        // frame through the parent window's layer object; the vote button is also
                        // hidden.
                        this.Page.RegisterClientScriptBlock("xx",
                            "<script>alert('请先单击底部的登录按钮，登录后投票'); " +
                            "var index = parent.layer.getFrameIndex(window.name);" +
                            "parent.layer.close(index); " +
                            "</script> ");

                        pollBtn.Visible = false;
                        break;
                    }
                    lbl_label1name.Text = "登录名";
                    txt_label1value.Text = UserHelper.GetUserName;
                    txt_label1value.Enabled = false;
                    tr_pwd.Visible = false;
                    break;
                case "votebyusername":
                    lbl_label1name.Text = "员工号";
                    lbl_label2name.Text = "密码";
                    tr_pwd.Visible = true;
                    break;
                case "votebypcname":
                    lbl_label1name.Text = "机器名";
                    // The client address is resolved through DNS to a host name, and that host
                    // name is the identity in this mode.
                    txt_label1value.Text = System.Net.Dns.Resolve(Request.UserHostAddress).HostName;
                    txt_label1value.Enabled = false;
                    tr_pwd.Visible = false;

                    break;
                case "votebyip":
                    lbl_label1name.Text = "IP地址";
                    txt_label1value.Text = Request.UserHostAddress;
                    txt_label1value.Enabled = false;
                    tr_pwd.Visible = false;
                    break;

                case "cookie":

                    lbl_label1name.Text = "Cookie";
                    // The cookie-mode key is prefix + "_sid_" + sid, the same string StartVote
                    // stores as votekey.
                    txt_label1value.Text = cookiepre + "_sid_" + sid;
                    txt_label1value.Enabled = false;

                    // Cookie mode needs no user input, so both the user row and the password row
                    // are hidden.
                    tr_user.Visible = false;
                    tr_pwd.Visible = false;
                    break;


            }
        }


        /// <summary>
        /// Reads two per-subject cookies named from the prefix and sid: a vote counter and an
        /// underscore-joined list of candidate ids already voted for. Missing cookies are created
        /// with defaults, and both values are copied into hidden fields so pollBtn_Click can check
        /// the limits on postback.
        /// </summary>
        public void GetCookie()
        {
            string times = "0";
            string ulists = "";
            string ctimes = cookiepre + "_times_" + sid;
            string ulist = cookiepre + "_ulists_" + sid;
            if (Request.Cookies[ctimes] == null)
            {
                Response.Cookies[ctimes].Value = "0";
                // The counter cookie expires after cookie_hour hours. The list cookie below first
                // gets 360 days, but StartVote rewrites it with cookie_hour hours.
                Response.Cookies[ctimes].Expires = DateTime.Now.AddHours(double.Parse(time));
                Response.Cookies[ctimes].Path = "/";
            }
            else
            {
                times = Request.Cookies[ctimes].Value;
            }


            if (Request.Cookies[ulist] == null)
            {
                Response.Cookies[ulist].Value = "";
                Response.Cookies[ulist].Expires = DateTime.Now.AddDays(360);
                Response.Cookies[ulist].Path = "/";
            }
            else
            {
                ulists = Request.Cookies[ulist].Value;
            }


            // The limit checks read these values from the posted form on postback, not from the
            // cookies.
            hf_cookie_times.Value = times;

            hf_cookie_ulists.Value = ulists;
        }


        /// <summary>
        /// Per-browser cookie prefix, assigned in Page_Load before any other method uses it.
        /// </summary>
        public string cookiepre = "";
        /// <summary>
        /// Hour count from appSettings, read when the page instance is created. It sets every
        /// cookie expiry and appears in the cookie-limit message.
        /// </summary>
        public string time = System.Web.Configuration.WebConfigurationManager.AppSettings["cookie_hour"];
        /// <summary>
        /// Enforces the per-subject vote limit for the mode and, in votebyusername mode, checks the
        /// staff code and password. Any failure shows a message and returns before StartVote runs.
        /// </summary>
        protected void pollBtn_Click(object sender, EventArgs e)
        {


            // Settings are reloaded from the cached subject row, overwriting the posted hidden
            // fields, so the limits always come from the subject. A missing subject throws here.
            DataRow settings = (Helper.GetCache("vote_" + sid, " select * from vote_subject   WITH(NOLOCK)  where id=" + sid) as DataSet).Tables[0].Rows[0];
            hf_counts.Value = settings["counts"].ToString();
            hf_maxperson.Value = settings["maxperperson"].ToString();
            hf_voteby.Value = settings["voteby"].ToString();

            // A value of 0 or less means no limit: counts caps votes per subject, and maxperson
            // caps votes per candidate.
            int counts = int.Parse(hf_counts.Value);
            int maxperson = int.Parse(hf_maxperson.Value);
            string voteby = hf_voteby.Value;

            int n = 0;

            // Cookie mode checks both limits here from the cookie-backed hidden fields. Every
            // other mode checks only the per-subject count against the database and leaves the
            // per-candidate check to StartVote.
            switch (voteby)
            {
                case "cookie":
                    if (counts > 0)
                    {
                        // For example, with counts 3 and a stored counter of "3", the vote is
                        // refused.
                        if (int.Parse(hf_cookie_times.Value) >= counts)
                        {
                            Helper.Result(this, "在" + time + "小时内，该账户已经达到投票的限制，无法继续投票");
                            return;
                        }
                    }
                    if (maxperson > 0)
                    {
                        // For example, the list "_5_7_5" splits into "", "5", "7", "5". Selecting
                        // 5 gives n1 = 2, so with maxperson 2 the vote is refused.
                        string[] sss = hf_cookie_ulists.Value.Split('_');
                        string sel = staffs.SelectedItem.Value;

                        var n1 = sss.Where(s => s == sel).Count();
                        if (n1 >= maxperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperson + "票");
                            return;
                        }
                    }
                    break;


                default:

                    // Single quotes are doubled because the value is placed inside SQL string
                    // literals below.
                    string votekey = txt_label1value.Text.Replace("'", "''");

                    // The staff code must be linked to this subject in vote_subjects_users and the
                    // password must match after Helper.Encrypt; otherwise n is 0 and the vote
                    // stops.
                    if (voteby == "votebyusername")
                    {
                        string cmdtext = " select count(*) from vote_users  with(nolock)";
                        cmdtext += " inner  join vote_subjects_users  with(nolock) on vote_users.id=vote_subjects_users.uid  where sid=" + sid + " and  staffcode='" + votekey + "' and pwd='" + Helper.Encrypt(txt_label2value.Text) + "'";


                        n = Convert.ToInt32(DBHelper.Instance.ExeScalar(cmdtext));
                        if (n <= 0)
                        {
                            Helper.Result(this, "密码错误或者无投票权");
                            return;
                        }
                    }

                    if (counts > 0)
                    {
                        // This counts this key's votes across all candidates of the subject; for
                        // example, counts 1 with one stored row refuses a second vote.
                        string sql = " select count(*) from vote_votingdetail with(nolock) where votekey='" + votekey + "' and sid=" + sid;

                        n = Convert.ToInt32(DBHelper.Instance.ExeScalar(sql));
                        if (n >= counts)
                        {
                            Helper.Result(this, "该账户已经达到投票的限制，无法继续投票");
                            return;
                        }
                    }

                    break;


            }


            // Reached only when every check above has passed.
            StartVote();



        }


        /// <summary>
        /// Checks the per-candidate limit for the database-backed modes, inserts the vote detail
        /// row with the mode's votekey, and increments the candidate's polling total. A limit hit
        /// returns before anything is written.
        /// </summary>
        public void StartVote()
        {
            string ip = HttpContext.Current.Request.UserHostAddress;

            // These hidden fields were just refreshed from the subject row by pollBtn_Click.
            int counts = int.Parse(hf_counts.Value);
            int maxperson = int.Parse(hf_maxperson.Value);
            string voteby = hf_voteby.Value;

            int n = 0;

            string sql = "";



            // Parsing and reformatting the selected value makes a non-numeric value throw here,
            // before it is placed in the SQL below.
            string selvalue = int.Parse(staffs.SelectedItem.Value).ToString();

            // Counts earlier votes by this key for the selected candidate. Cookie mode did this
            // check in pollBtn_Click, so its case is empty.
            switch (voteby)
            {
                case "votebyip":

                    sql = " select COUNT(*) from  vote_votingdetail with(nolock)  where sid=" + sid + " and candidateid=" + selvalue;

                    sql += " and votekey='" + ip + "'";

                    // For example, with maxperson 1, one earlier row for this address and
                    // candidate gives n = 1, and the vote is refused.
                    n = Convert.ToInt32(DBHelper.Instance.ExeScalar(sql));
                    if (maxperson > 0)
                    {
                        if (n >= maxperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperson + "票");
                            return;
                        }
                    }
                    break;

                case "votebypcname":


                    // The host name is resolved again rather than read from the text box.
                    string pcname = System.Net.Dns.Resolve(Request.UserHostAddress).HostName;

                    sql = " select COUNT(*) from  vote_votingdetail with(nolock) where sid=" + sid + " and candidateid=" + selvalue;

                    sql += " and votekey='" + pcname.Replace("'", "''") + "'";

                    n = Convert.ToInt32(DBHelper.Instance.ExeScalar(sql));

                    if (maxperson > 0)
                    {
                        if (n >= maxperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperson + "票");
                            return;
                        }
                    }

                    break;

                case "votebyloginname":


                    sql = " select COUNT(*) from  vote_votingdetail with(nolock) where sid=" + sid + " and candidateid=" + selvalue;

                    // Prefixing "" turns a null user name into an empty string before Replace.
                    sql += " and votekey='" + ("" + UserHelper.GetUserName).Replace("'", "''") + "'";

                    n = Convert.ToInt32(DBHelper.Instance.ExeScalar(sql));

                    if (maxperson > 0)
                    {
                        if (n >= maxperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperson + "票");
                            return;
                        }
                    }

                    break;

                case "votebyusername":


                    sql = " select COUNT(*) from  vote_votingdetail with(nolock) where sid=" + sid + " and candidateid=" + selvalue;

                    // The key is the staff code typed by the user, the same value pollBtn_Click
                    // checked against the password.
                    sql += " and votekey='" + txt_label1value.Text.Replace("'", "''") + "'";

                    n = Convert.ToInt32(DBHelper.Instance.ExeScalar(sql));

                    if (maxperson > 0)
                    {
                        if (n >= maxperson)
                        {
                            Helper.Result(this, "同一候选人，最多只能够投" + maxperson + "票");
                            return;
                        }
                    }
                    break;


                case "cookie":

                    break;

            }





            string cmdtext = "";


            // The insert uses the same per-mode key as the checks above. A voteby value matching
            // no case inserts no detail row, but the polling update below still runs.
            switch (voteby)
            {
                case "votebyip":

                    System.Data.SqlClient.SqlParameter[] prams = {

                         new System.Data.SqlClient.SqlParameter("@candidateid",staffs.SelectedItem.Value),
                         new System.Data.SqlClient.SqlParameter("@candidatename",staffs.SelectedItem.Text),
                         new System.Data.SqlClient.SqlParameter("@votekey",ip),
                         new System.Data.SqlClient.SqlParameter("@voteip",ip),
                          new System.Data.SqlClient.SqlParameter("@votedate",DateTime.Now),
                          new System.Data.SqlClient.SqlParameter("@sid",sid)};


                    cmdtext = "insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid) values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    DBHelper.Instance.ExeNonquery(cmdtext, prams);

                    break;
                case "votebypcname":


                    string pcname = System.Net.Dns.Resolve(Request.UserHostAddress).HostName;


                    System.Data.SqlClient.SqlParameter[] prams1 = {

                         new System.Data.SqlClient.SqlParameter("@candidateid",staffs.SelectedItem.Value),
                         new System.Data.SqlClient.SqlParameter("@candidatename",staffs.SelectedItem.Text),
                         new System.Data.SqlClient.SqlParameter("@votekey",pcname),
                         new System.Data.SqlClient.SqlParameter("@voteip",ip),
                          new System.Data.SqlClient.SqlParameter("@votedate",DateTime.Now),
                          new System.Data.SqlClient.SqlParameter("@sid",sid)};

                    cmdtext = "insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid)  values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    DBHelper.Instance.ExeNonquery(cmdtext, prams1);

                    break;

                case "votebyloginname":


                    System.Data.SqlClient.SqlParameter[] prams2 = {

                         new System.Data.SqlClient.SqlParameter("@candidateid",staffs.SelectedItem.Value),
                         new System.Data.SqlClient.SqlParameter("@candidatename",staffs.SelectedItem.Text),
                         new System.Data.SqlClient.SqlParameter("@votekey",UserHelper.GetUserName),
                         new System.Data.SqlClient.SqlParameter("@voteip",ip),
                         new System.Data.SqlClient.SqlParameter("@dept",UserHelper.GetDeptname),
                          new System.Data.SqlClient.SqlParameter("@votedate",DateTime.Now),
                          new System.Data.SqlClient.SqlParameter("@sid",sid)};

                    cmdtext = "insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,dept,votedate,sid)  values(@candidateid,@candidatename,@votekey,@voteip,@dept,@votedate,@sid) ";

                    DBHelper.Instance.ExeNonquery(cmdtext, prams2);
                    break;
                case "votebyusername":


                    System.Data.SqlClient.SqlParameter[] prams3 = {

                         new System.Data.SqlClient.SqlParameter("@candidateid",staffs.SelectedItem.Value),
                         new System.Data.SqlClient.SqlParameter("@candidatename",staffs.SelectedItem.Text),
                         new System.Data.SqlClient.SqlParameter("@votekey",txt_label1value.Text),
                         new System.Data.SqlClient.SqlParameter("@voteip",ip),
                         new System.Data.SqlClient.SqlParameter("@staffcode",txt_label1value.Text),
                          new System.Data.SqlClient.SqlParameter("@votedate",DateTime.Now),
                          new System.Data.SqlClient.SqlParameter("@sid",sid)};

                    // The batch looks up the user name and department for the staff code and then
                    // inserts. If no user matches, both variables stay NULL in the inserted row.
                    cmdtext = @"

            declare @username nvarchar(50)
            declare @dept nvarchar(50)
            select @username=username,@dept=dept from vote_users where staffcode=@staffcode  

insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid,username,staffcode,dept)   values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid,@username,@staffcode,@dept )
 
";
                    DBHelper.Instance.ExeNonquery(cmdtext, prams3);
                    break;


                case "cookie":


                    // These are the same cookie names that GetCookie built.
                    string ctimes = cookiepre + "_times_" + sid;
                    string ulist = cookiepre + "_ulists_" + sid;



                    // The counter is incremented from the posted value; for example, "2" becomes
                    // "3".
                    Response.Cookies[ctimes].Value = (int.Parse(hf_cookie_times.Value) + 1).ToString();
                    Response.Cookies[ctimes].Expires = DateTime.Now.AddHours(double.Parse(time));
                    Response.Cookies[ctimes].Path = "/";

                    // Appends "_" + id, so "_5" becomes "_5_7" after voting for 7. This is the
                    // format the Split in pollBtn_Click relies on.
                    Response.Cookies[ulist].Value = hf_cookie_ulists.Value + "_" + staffs.SelectedItem.Value;
                    // The list cookie now expires after cookie_hour hours, replacing the 360-day
                    // expiry set in GetCookie.
                    Response.Cookies[ulist].Expires = DateTime.Now.AddHours(double.Parse(time));
                    Response.Cookies[ulist].Path = "/";


                    System.Data.SqlClient.SqlParameter[] prams4 = {

                         new System.Data.SqlClient.SqlParameter("@candidateid",staffs.SelectedItem.Value),
                         new System.Data.SqlClient.SqlParameter("@candidatename",staffs.SelectedItem.Text),
                         new System.Data.SqlClient.SqlParameter("@votekey",cookiepre+"_sid_"+sid),
                         new System.Data.SqlClient.SqlParameter("@voteip",ip),
                          new System.Data.SqlClient.SqlParameter("@votedate",DateTime.Now),
                          new System.Data.SqlClient.SqlParameter("@sid",sid)};


                    cmdtext = "insert into vote_votingdetail(candidateid,candidatename,votekey,voteip,votedate,sid) values(@candidateid,@candidatename,@votekey,@voteip,@votedate,@sid) ";

                    DBHelper.Instance.ExeNonquery(cmdtext, prams4);

                    break;


            }


            // The running total is incremented in vote_candidate; the results page sorts
            // candidates by this column.
            cmdtext = " update vote_candidate set polling=polling+1 where id=" + selvalue + " and sid=" + sid;

            DBHelper.Instance.ExeNonquery(cmdtext);
            // Shows a success alert and closes every layer frame in the parent window.
            this.Page.RegisterClientScriptBlock("this", "<script>alert('投票成功'); parent.layer.closeAll();</script>");





        }
    }
}
