/*
 * Lists the vote records of one subject from vote_votingdetail, filtered by an IP substring and a
 * date range, and fills in each shown record's province from its IP. The first GET loads the 50
 * newest subjects, current ones first, into the dropdown, sets the range to the last two days and
 * binds. A change of subject, a page change or the search button rebinds through Bind. The
 * province button looks up every IP on the current grid page in app_data/qqwry.dat through
 * IPLocation and writes the results back in one batch.
 */
namespace Vote.Admin
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;

    public partial class ip_fx : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                string sql = @"  select top 50 id, votename from vote_subject order by  iscurrent desc, id desc ";
                DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                ddl_votesubject.DataSource = ds;
                ddl_votesubject.DataValueField = "id";
                ddl_votesubject.DataTextField = "votename";
                ddl_votesubject.DataBind();
                // On day D, dt1 is D-2 and dt2 is D. Bind turns dt2 into midnight of D+1 with a <
                // test, so all of day D is included.
                txt_dt1.Text = DateTime.Now.AddDays(-2).ToString("yyyy-MM-dd");
                txt_dt2.Text = DateTime.Now.ToString("yyyy-MM-dd");
                Bind();
            }
        }
         
        protected void btn_gen_pro_Click(object sender, EventArgs e)
        {

            string fn   = Server.MapPath("~/app_data/qqwry.dat");
            if (!System.IO.File.Exists(fn))
            {
                Helper.Result(this, "请先下载纯真IP数据库，然后将 qqwry.dat 复制到 app_data  目录下");
                return;
            }
           
            
            string sql = "";
            string ip_str="";
            string ip_pro = "";
            string vtmp="";
            SqlCommand cmd = new SqlCommand();
            // Only rows on the current grid page are processed, because gv_list.Rows holds just
            // those.
            foreach (GridViewRow r in gv_list.Rows)
            {
                if (r.RowType == DataControlRowType.DataRow)
                {
                    // Cell 0 is ID and cell 7 is IP, following the column order of the select in
                    // Bind; changing that select changes these indexes.
                    vtmp = r.Cells[0].Text;
                    ip_str = r.Cells[7].Text;
                    if (ip_str != "") { 
                        ip_pro = "";
                        // A failed lookup is swallowed and leaves the province empty, and the
                        // empty value is still written.
                        try
                        {
                            ip_pro = IPLocation.IPLocation.IPLocate(fn, ip_str);
                        }
                        catch { }
                        // Parameter names carry the row index, so row 3 adds @pro3 and @id3, which
                        // lets every update share one command.
                        sql += " update vote_votingdetail set province=@pro" + r.RowIndex + " where id=@id" + r.RowIndex + "; ";
                        cmd.Parameters.AddWithValue("@pro" + r.RowIndex, ip_pro + "");
                        cmd.Parameters.AddWithValue("@id" + r.RowIndex, vtmp);
                    }
                }
            }
            if (sql != "")
            {
                cmd.CommandText = sql;
                cmd.Connection = new SqlConnection(Helper.GetCon());
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();
                cmd.Connection.Close();
            }
            Helper.Result(this, "生成成功，现在可以查看了");
        }

        /// <summary>
        /// Builds the detail query from the selected subject, so the dropdown must have a
        /// selection, and adds each optional filter only when its box is non-empty. The IP filter
        /// is a LIKE with % on both sides, so "192.168" matches any IP that contains it.
        /// </summary>
        public void Bind()
        {
            SqlCommand cmd = new SqlCommand();
            string sql = @" select ID, candidatename as 候选人, votekey as 投票规则, Username as  投票人, staffcode as 员工号, dept as 部门, votedate as 投票日期, voteip as IP, province as 地区 from vote_votingdetail where sid=@sid";
            cmd.Parameters.AddWithValue("@sid", ddl_votesubject.SelectedItem.Value);
            if (txt_ip.Text != "")
            {
                sql += " and voteip like @ip ";
                cmd.Parameters.AddWithValue("@ip", "%" + txt_ip.Text + "%");
            }
            if (txt_dt1.Text != "")
            {
                sql += " and votedate>=@dt1";
                // dt1 is passed as text for SQL Server to convert, while dt2 is parsed here and
                // must be a date that DateTime.Parse accepts.
                cmd.Parameters.AddWithValue("@dt1", txt_dt1.Text);
            }
            if (txt_dt2.Text != "")
            {
                sql += " and votedate<@dt2 ";
                cmd.Parameters.AddWithValue("@dt2", DateTime.Parse(txt_dt2.Text).AddDays(1));
            }
            sql += " order by id desc  ";
            cmd.CommandText = sql;
            cmd.Connection = new SqlConnection(Helper.GetCon());
            DataSet ds = new DataSet();
            new SqlDataAdapter(cmd).Fill(ds);
            gv_list.DataSource = ds;
            gv_list.DataBind();
        }

        protected void gv_list_PageIndexChanging(object sender, GridViewPageEventArgs e)
        {
            // The grid is bound by hand, so the new page index has to be set before Bind queries
            // again.
            gv_list.PageIndex = e.NewPageIndex;
            Bind();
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
