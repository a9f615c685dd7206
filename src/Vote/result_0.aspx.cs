/*
 * Shows the tallies for one voting subject. Page_Load takes the subject id from the sid query
 * value or, if there is none, picks the subject that sorts first by iscurrent and then by highest
 * id. Bind loads that subject's title and lists its candidates by polling count, highest first.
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

namespace Vote
{
    public partial class Result_0 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

            int poid = -1;


            if (Request.QueryString["sid"] == null)
            {

                // The top row sorts by iscurrent descending and then by id descending. ExeScalar
                // yielding null, as for an empty table, leaves poid at -1.
                object currentId = DBHelper.Instance.ExeScalar("  select top 1 id from vote_subject  order by iscurrent desc, id desc   ");
                if (currentId == null)
                {
                    poid = -1;
                }
                else
                {
                    poid = int.Parse(currentId.ToString());
                }


            }
            else
            {

                // int.Parse throws when sid is present but not numeric.
                poid = int.Parse(Request.QueryString["sid"]);

            }
            Bind(poid);
        }


        public void Bind(int poid)
        {

            string cmdtext = "";

            // Tables[0] holds the title and Tables[1] holds all candidates, highest polling first.
            cmdtext = "  select votename from  vote_subject where id=" + poid + " ;  select   * from vote_candidate where sid=" + poid + " order by polling desc ";


            DataSet ds = DBHelper.Instance.ExeDataSet(cmdtext);

            // With poid -1 or an unknown id, no title row matches and the title stays unchanged.
            if (ds.Tables[0].Rows.Count > 0)
            {
                this.Page.Title = lt_title.Text = ds.Tables[0].Rows[0]["votename"].ToString();
            }

            dl_lists.DataSource = ds.Tables[1];
            dl_lists.DataBind();
        }


    }
}
