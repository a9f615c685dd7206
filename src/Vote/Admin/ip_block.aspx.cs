/*
 * Adds an IP address to vote_ip_block: the button inserts the text box value as it was typed, then
 * rebinds GridView1 so the list includes the new row.
 */
namespace Vote.Admin
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.Data.SqlClient;

    public partial class ip_block : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            string sql = "insert into vote_ip_block(ip) values (@ip); ";
            SqlConnection conn = new SqlConnection(Helper.GetCon());
            SqlCommand cmd = new SqlCommand(sql, conn);
            cmd.Parameters.AddWithValue("@ip", txt_ip.Text);
            conn.Open();
            cmd.ExecuteNonQuery();
            conn.Close();
            // Rebinding makes the grid's data source query again, so the new row appears in this
            // same response.
            GridView1.DataBind();
        }
    }
}
