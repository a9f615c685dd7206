/*
 * Admin page listing the candidates of one vote subject, chosen through two cascading drop-downs:
 * categories feed subjects, and the chosen subject feeds the candidate repeater. On first load it
 * preselects the category and subject from the row ordered first by iscurrent, then rebinds
 * downward so each list matches the one above it. Postback handlers delete checked candidates, or
 * write back the order and polling values typed into the repeater rows, and each handler ends by
 * rebinding the list.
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
namespace Vote.Admin
{
    public partial class Vote_Candidate_Lists : System.Web.UI.Page
    {

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // "0" means nothing was found; if the query returns no rows, both stay "0" and no
                // preselection is tried.
                string cid = "0", sid = "0";

                // Joining subject to category gives both ids in one row, and ordering by iscurrent
                // descending puts a current subject first when one exists.
                string sql =
@"select  top 1   vote_category.id as cid, vote_subject.id as sid
                        FROM   vote_subject  INNER JOIN
                      vote_category ON vote_category.id = vote_subject.catid 
                      order by iscurrent desc  ";
                DataSet ds = DBHelper.Instance.ExeDataSet(sql);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    cid = ds.Tables[0].Rows[0]["cid"].ToString();
                    sid = ds.Tables[0].Rows[0]["sid"].ToString();
                }


                BindBig();
                // BindBig has to run first so the id can exist among the items; if it does not,
                // the empty catch leaves the default first item selected.
                if (cid != "0")
                {
                    try { ddl_cat.SelectedValue = cid; }
                    catch { }
                }


                // This runs after the category preselection, so the subject list is filtered by
                // the chosen category and not by the first one in the list.
                BindSmallCat();
                if (sid != "0")
                {
                    try { ddl_archives.SelectedValue = sid; }
                    catch { }
                }
            }



            if (!Page.IsPostBack)
            {
                Bind();
            }
        }


        public void BindBig()
        {
            ddl_cat.DataSource = DBHelper.Instance.ExeDataSet(" select id,name from vote_category order by orderid asc ");
            ddl_cat.DataTextField = "name";
            ddl_cat.DataValueField = "id";
            ddl_cat.DataBind();
        }

        public void BindSmallCat()
        {
            // With no categories there is nothing to filter by, so the subject list keeps its
            // previous items.
            if (ddl_cat.SelectedItem == null)
                return;

            // Current subjects sort first, then the newest by id, so after a category change the
            // default selection is the current or latest subject.
            ddl_archives.DataSource = DBHelper.Instance.ExeDataSet(" select id,votename from vote_subject where catid=" + ddl_cat.SelectedItem.Value + " order by iscurrent desc, id desc ");
            ddl_archives.DataTextField = "votename";
            ddl_archives.DataValueField = "id";
            ddl_archives.DataBind();
        }


        /// <summary>
        /// A new category makes the old subject list invalid, so the list is rebuilt and the
        /// candidates are rebound for the new default subject.
        /// </summary>
        protected void ddl_cat_SelectedIndexChanged(object sender, EventArgs e)
        {
            BindSmallCat();
            Bind();
        }


        /// <summary>
        /// Holds the statement built by the delete and update handlers; Bind declares its own local
        /// variable with the same name.
        /// </summary>
        string sql = "";

        public void Bind()
        {

            // Clearing the repeater stops a previous subject's candidates from staying on screen
            // when the chosen category has no subjects.
            if (ddl_archives.SelectedItem == null)
            {
                dl_lists.DataSource = null;
                dl_lists.DataBind();
                return;
            }

                string sql = "";
                sql =  " select * from vote_candidate where sid=" + ddl_archives.SelectedItem.Value + " order by orderid asc ,id asc ";

            DataSet ds = DBHelper.Instance.ExeDataSet(sql);
            dl_lists.DataSource = ds;
            dl_lists.DataBind();
        }

        protected void ddl_archives_SelectedIndexChanged(object sender, EventArgs e)
        {
            Bind();
        }

        protected void lb1_Click(object sender, EventArgs e)
        {
            ViewState["o"] = null;
            Bind();
        }

        protected void lb2_Click(object sender, EventArgs e)
        {
            ViewState["o"] = 1;
            Bind();
        }

        protected void lb_delete_Click(object sender, EventArgs e)
        {
            // hf_ids comes from the raw request, so it is reduced to a comma list of integers
            // before it reaches the IN clause; an empty result skips the delete but still rebinds.
            string ids = SafeIds(Request["hf_ids"]);
            sql = " delete from vote_candidate where id in (" + ids + ")";
            if (ids != "")
                DBHelper.Instance.ExeNonquery(sql);
            Bind();
        }

        /// <summary>
        /// Splits on commas and keeps only the parts that parse as int, rewritten in canonical
        /// form, so " 3, x,07" becomes "3,7"; null or empty input returns "".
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

        protected void lb_update_order_Click(object sender, EventArgs e)
        {
            sql = "";
            string id = "";
            string ordid = "";

            // Only Item and AlternatingItem rows hold the hf_id and txt_orderid controls; header,
            // footer and separator rows are skipped.
            foreach (RepeaterItem ri in dl_lists.Items)
            {
                if (ri.ItemType == ListItemType.AlternatingItem || ri.ItemType == ListItemType.Item)
                {
                    id = (ri.FindControl("hf_id") as HiddenField).Value;
                    ordid = (ri.FindControl("txt_orderid") as TextBox).Text;
                    int idValue, ordValue;
                    // A row whose id or order text fails to parse adds no statement, so blank or
                    // non-numeric boxes leave the stored value unchanged.
                    if (int.TryParse(id, out idValue) && int.TryParse(ordid, out ordValue))
                        sql += " update vote_candidate set orderid=" + ordValue + " where id=" + idValue + "; ";
                }
            }

            // All the row updates run as one batch; if none parsed, nothing is executed and no
            // success message is shown.
            if (sql != "")
            {
                DBHelper.Instance.ExeNonquery(sql);
                Bind();
                Helper.Result(this, "更新成功");
            }

        }

        /// <summary>
        /// Follows the same batch pattern as the order update, but writes each row's txt_polling
        /// value into the candidate's polling column.
        /// </summary>
        protected void lb_update_polling_Click(object sender, EventArgs e)
        {
            sql = "";
            string id = "";
            string polling = "";

            foreach (RepeaterItem ri in dl_lists.Items)
            {
                if (ri.ItemType == ListItemType.AlternatingItem || ri.ItemType == ListItemType.Item)
                {
                    id = (ri.FindControl("hf_id") as HiddenField).Value;
                    polling = (ri.FindControl("txt_polling") as TextBox).Text;
                    int idValue, pollingValue;
                    if (int.TryParse(id, out idValue) && int.TryParse(polling, out pollingValue))
                        sql += " update vote_candidate set polling=" + pollingValue + " where id=" + idValue + "; ";
                }
            }

            if (sql != "")
            {
                DBHelper.Instance.ExeNonquery(sql);
                Bind();
                Helper.Result(this, "更新成功");

            }      

        }
    }
}
