/*
 * On the first load, shows the name of the vote given by sid and fills ddl_dept with each distinct
 * department in vote_users, in sorted order.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Data;

using DNTCommon;


namespace Vote.Admin
{
    public partial class Voteuserbysid : AdmBase
    {
     
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!Page.IsPostBack)
            {
                int sid;
                // TryParse leaves sid at 0 when the value is missing or not a number, so the
                // lookup then uses id 0.
                int.TryParse(Request.QueryString["sid"], out sid);
                lbl_votename.Text = Convert.ToString(DBHelper.Instance.ExeScalar(" select votename from vote_subject where id=" + sid));
                InitDept();
            }
          
        }

        public void InitDept()
        {

            // Grouping by dept gives one row per distinct department.
            string _sql = " select dept  from vote_users group by dept  order by dept asc ";

            string str_key = "";
            string str_value = "";

            DataSet ds = DBHelper.Instance.ExeDataSet(_sql);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {

                str_value = dr["dept"].ToString();
                str_key = dr["dept"].ToString();

                ddl_dept.Items.Add(new ListItem(str_value, str_key));
            }

        }


    }
}
