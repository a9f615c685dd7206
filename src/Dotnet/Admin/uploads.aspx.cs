/*
 * First step of an image crop flow. It accepts an uploaded image with one of six extensions,
 * checked case-insensitively, and saves it through AppHelper.SavePicture with the numbers 1000.0
 * and 900.0. It keeps the returned path in Session["orginFile"] and sends the browser to
 * uploads2.aspx. Any other file is ignored without a message.
 */
namespace Dotnet.Admin
{
    using System;
    using System.Web;
    using System.Web.Security;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    public partial class Upload : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }

        protected void Button1_Click(object sender, EventArgs e)
        {
            if (f.HasFile)
            {
                string ext = System.IO.Path.GetExtension(f.FileName).ToLower();
                if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".bmp" || ext == ".tif")
                {
                    string orginfile = AppHelper.SavePicture(f, 1000.0, 900.0);
                    Session["orginFile"] = orginfile;
                    Response.Redirect("uploads2.aspx");
                }
            }
        }
    }
}
