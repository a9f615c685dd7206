/*
 * Saves an uploaded picture and hands its stored path back to the window that opened this popup.
 * It stores the file through AppHelper.SavePicture with the arguments 1000 and 800, then registers
 * a script that writes the returned path into the opener's 'src' element and closes the popup.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;


public class SimpleUpload : System.Web.UI.Page
{
    protected HtmlForm form1;
    protected FileUpload f;
    protected Button Button1;

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        string ext = Path.GetExtension(f.FileName).ToLower(); //扩展名

        string file = "";
        // The extension is compared in lower case. Any other type, or no file at all (empty
        // extension), does nothing and leaves the popup open.
        if (ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".gif" || ext == ".bmp" || ext == ".tif")
        {
            file = AppHelper.SavePicture(f, 1000, 800);
            this.Page.RegisterClientScriptBlock("uploads", "<script>window.opener.document.getElementById('src').value='" + file + "'; self.close();</script>");
        }
    }
}
