/*
 * Admin page that adds, edits or deletes one vote candidate. A numeric `id` in the query string
 * selects edit mode; without it the page adds a new candidate. On first load it fills the category
 * list and selects a category: the one of the candidate's subject, or else the one of the subject
 * with the highest `iscurrent`. It then fills the subject list for that category, and either loads
 * the candidate's fields and shows the update and delete buttons, or preselects a subject and
 * shows only the create button. Every button handler writes `vote_candidate`, removes the cache
 * entries keyed by the selected subject id, and hands a message and target page to
 * `Helper.Result`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Vote.Admin
{

    public partial class Vote_Candidate_Add : System.Web.UI.Page
    {
        /// <summary>
        /// Stays 0 in add mode. It is set again from the query string on every request, postbacks
        /// included, so the button handlers see the same value.
        /// </summary>
        int id = 0;
        string sql = "";
        protected void Page_Load(object sender, EventArgs e)
        {
            if (Request.QueryString["id"] != null)
            {
                // `int.Parse` throws on a non-numeric `id` value, so only digits reach the SQL
                // built from this field.
                id = int.Parse(Request.QueryString["id"]);
                this.Page.Title = "修改候选人";
            }

            // The dropdowns and text boxes keep their values in view state across postbacks, so
            // they are bound and filled only on the first request.
            if (!Page.IsPostBack)
            {
                VoteHelper.SetPopDept(lt_dept);
                BindBig();
                if (id > 0)
                {
                    // Follows candidate to subject (`sid`) to category (`catid`) to find the
                    // category that must be preselected for this candidate.
                    sql = @"  select     vote_category.id
                        FROM          vote_subject  INNER JOIN
                      vote_category ON vote_category.id = vote_subject.catid INNER JOIN
                      vote_candidate ON vote_subject.id = vote_candidate.sid  where vote_candidate.id=" + id;
                }
                else
                {
                    // With no candidate, takes the category of the first subject when ordered by
                    // `iscurrent` descending.
                    sql = @" select  top 1   vote_category.id
                        FROM          vote_subject  INNER JOIN
                      vote_category ON vote_category.id = vote_subject.catid  
                      order by iscurrent desc ";

                }
                // If the lookup yields nothing usable, or the id is not in the list, `FindByValue`
                // returns null and the exception is swallowed; the list then keeps its default
                // first item.
                try
                {
                    string cat_id = DBHelper.Instance.ExeScalar(sql).ToString();
                    ddl_cat.Items.FindByValue(cat_id).Selected = true;
                }
                catch { }
                // Must run after the category is chosen, because the subject list is filtered by
                // the selected category.
                BindSmallCat();
                if (id > 0)
                {
                    createBTN.Visible = false;
                    updateBTN.Visible = true;
                    cancelBTN.Visible = true;

                    // `Rows[0]` throws if no candidate has this id, so an unknown id stops the
                    // page here.
                    DataSet ds = DBHelper.Instance.ExeDataSet("select * from vote_candidate where id=" + id);
                    username.Text = ds.Tables[0].Rows[0]["username"].ToString();
                    staffcode.Text = ds.Tables[0].Rows[0]["staffcode"].ToString();
                    intro.Text = ds.Tables[0].Rows[0]["intro"].ToString();
                    image_small.Text = ds.Tables[0].Rows[0]["image_small"].ToString();
                    image_big.Text = ds.Tables[0].Rows[0]["image_big"].ToString();
                    dept.Text = ds.Tables[0].Rows[0]["dept"].ToString();
                    orderid.Text = ds.Tables[0].Rows[0]["orderid"].ToString();
                    // The `SelectedValue` setter throws when the stored `sid` is not among the
                    // bound subjects of the chosen category; that case is swallowed and the list
                    // keeps its default selection.
                    try
                    {
                        ddl_archives.SelectedValue = ds.Tables[0].Rows[0]["sid"].ToString();
                    }
                    catch { }
                    // Passes both image paths to the client-side `ResetImg`, encoded so quotes or
                    // backslashes in a path cannot break the script's string literals.
                    this.Page.RegisterStartupScript("initimg", "<script>ResetImg('" + HttpUtility.JavaScriptStringEncode(image_small.Text) + "','" + HttpUtility.JavaScriptStringEncode(image_big.Text) + "');</script>");
                }
                else
                {
                    try
                    {
                        // Uses the same `iscurrent` ordering as the category lookup, so the chosen
                        // subject normally lies in the bound list; if it does not, the setter's
                        // exception is swallowed.
                        string v_id = DBHelper.Instance.ExeScalar(" select top 1 id from vote_subject order by iscurrent desc ").ToString();
                        ddl_archives.SelectedValue = v_id;
                    }
                    catch { }
                    username.Enabled = true;
                    createBTN.Visible = true;
                    updateBTN.Visible = false;
                    cancelBTN.Visible = false;
                }
            }
        }

        /// <summary>
        /// Fills the category list in `orderid` order, with the category id as each item's value.
        /// </summary>
        public void BindBig()
        {
            ddl_cat.DataSource = DBHelper.Instance.ExeDataSet("  select id,name from vote_category order by orderid asc ");
            ddl_cat.DataTextField = "name";
            ddl_cat.DataValueField = "id";
            ddl_cat.DataBind();
        }

        public void BindSmallCat()
        {
            // An empty category list has no selection, so the subject list is left unbound.
            if (ddl_cat.SelectedIndex == -1)
            {
                return;
            }

            // Lists the selected category's subjects with current ones first, then newest id
            // first; the value is the subject id used as `sid` on save.
            ddl_archives.DataSource = DBHelper.Instance.ExeDataSet("  select id,votename from vote_subject where catid=" + ddl_cat.SelectedItem.Value + " order by iscurrent desc, id desc ");
            ddl_archives.DataTextField = "votename";
            ddl_archives.DataValueField = "id";
            ddl_archives.DataBind();
        }


        protected void createBTN_Click(object sender, EventArgs e)
        {
            // The duplicate check is per subject: the same username may be a candidate in
            // different subjects. Quotes are doubled to fit the literal.
            string sql = "  select count(*) from vote_candidate where username='" + username.Text.Trim().Replace("'", "''") + "' and sid=" + ddl_archives.SelectedItem.Value;
            string result = DBHelper.Instance.ExeScalar(sql).ToString();
            // Any existing row with the same name and subject aborts the insert and shows a
            // message.
            if (int.Parse(result) > 0)
            {
                Helper.Result(this, "用户名已经存在");
                return;

            }

            SqlParameter[] parms = { 
                                    new SqlParameter("@username", username.Text),
                                     new SqlParameter("@staffcode", staffcode.Text),
                                   new SqlParameter("@dept",dept.Text),
                                   new SqlParameter("@intro",intro.Text),
                                   new SqlParameter("@image_big",image_big.Text),
                                   new SqlParameter("@image_small",image_small.Text),
                                   new SqlParameter("@orderid",orderid.Text),
                                   new SqlParameter("@sid",ddl_archives.SelectedItem.Value)

                                   };
            // Every field the user entered goes in as a parameter, including `sid` from the
            // subject dropdown.
            sql = @"
            insert into vote_candidate(username,staffcode,dept,intro,image_small,image_big, orderid, sid)values
              (@username,@staffcode,@dept,@intro,@image_small,@image_big,@orderid,@sid )
             ";
            DBHelper.Instance.ExeNonquery(sql, parms);

            Cache.Remove("candidate_id_" + id);

            // Drops the cached data kept under `vote_` and `candi_` plus the subject id, so later
            // reads of this subject load fresh rows.
            Cache.Remove("vote_" + ddl_archives.SelectedItem.Value);
            Cache.Remove("candi_" + ddl_archives.SelectedItem.Value);
            // Sends the user back to this same page, so another candidate can be added at once.
            Helper.Result(this, "操作成功,您可以继续添加候选人", "Vote_Candidate_Add.aspx");
        }

        protected void updateBTN_Click(object sender, EventArgs e)
        {
            // `@id` is taken straight from the query string, so the row written is the one whose
            // fields were loaded on first request.
            SqlParameter[] parms = { 
                                   new SqlParameter("@id",Request.QueryString["id"]),
                                   new SqlParameter("@staffcode",staffcode.Text),
                                   new SqlParameter("@dept",dept.Text),
                                        new SqlParameter("@username", username.Text),
                                   new SqlParameter("@intro",intro.Text),
                                   new SqlParameter("@image_big",image_big.Text),
                                   new SqlParameter("@image_small",image_small.Text),
                                    new SqlParameter("@orderid",orderid.Text),
                                   new SqlParameter("@sid",ddl_archives.SelectedItem.Value)
                                   };
            string sql = @"
           update vote_candidate set 
          staffcode=@staffcode, username=@username,
          intro=@intro, 
          image_small=@image_small, 
          image_big=@image_big,
          dept=@dept,
          orderid=@orderid,
          sid=@sid 
          where  id=@id
             ";
            DBHelper.Instance.ExeNonquery(sql, parms);

            Cache.Remove("candidate_id_" + id);

            // Only the entries for the subject now selected are removed.
            Cache.Remove("vote_" + ddl_archives.SelectedItem.Value);
            Cache.Remove("candi_" + ddl_archives.SelectedItem.Value);
            Helper.Result(this, "操作成功", "Vote_Candidate_Lists.aspx");
        }

        protected void cancelBTN_Click(object sender, EventArgs e)
        {
            // Deletes the candidate being edited; `id` comes from the query string on this
            // postback.
            DBHelper.Instance.ExeNonquery(" delete from vote_candidate where id=" + id);
            Cache.Remove("vote_" + ddl_archives.SelectedItem.Value);
            Cache.Remove("candi_" + ddl_archives.SelectedItem.Value);
            Helper.Result(this, "操作成功", "Vote_Candidate_Lists.aspx");
        }

        protected void ddl_cat_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Rebinding replaces the subject items, so the previous subject selection is dropped.
            BindSmallCat();
        }
    }
}
