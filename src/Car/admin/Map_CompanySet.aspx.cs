/*
 * Edits a company map marker kept as four lines in app_data/company_map.txt: latitude, longitude,
 * zoom level and company name, in that order. The first GET fills the form from the file, and the
 * save button writes the four fields back in the same order and Unicode encoding, then shows a
 * message and returns to this page.
 */
namespace Car.admin
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;
    using System.IO;

    public partial class Map_CompanySet : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                string[] ssArr = File.ReadAllLines(Server.MapPath("~/app_data/company_map.txt"), System.Text.Encoding.Unicode);
                lat.Text = ssArr[0];
                lng.Text = ssArr[1];
                // The file's third line must match the text of an item in the zoom list, because
                // FindByText looks the item up by its text.
                zoom.Items.FindByText (ssArr[2]).Selected=true;
                company.Text = ssArr[3];
            }
        }

        protected void Unnamed1_Click(object sender, EventArgs e)
        {
            String[] ssArr = { lat.Text, lng.Text, zoom.Text,company.Text };
            File.WriteAllLines(Server.MapPath("~/app_data/company_map.txt"), ssArr, System.Text.Encoding.Unicode);

            Helper.Result(this, "标注成功", "Map_CompanySet.aspx");

        }
    }
}
