/*
 * Uploads a file whose extension is on a configured list and inserts a link to it into the TinyMCE
 * editor of the window that opened this popup. Disallowed types only get a message. Allowed files
 * are saved through AppHelper.SaveFile. With query t=insertimg the result is a linked image;
 * otherwise it is an attachment link captioned by the text box or, when that is empty, by the file
 * name.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Drawing.Imaging;



public class SimpleUploadFile : System.Web.UI.Page
{
    protected HtmlForm form1;
    protected FileUpload f;
    protected TextBox TextBox1;
    protected Button Button1;

    protected void Page_Load(object sender, EventArgs e)
    {

    }

    protected void Button1_Click(object sender, EventArgs e)
    {
        string content = this.TextBox1.Text;

        string result = "";


        //取得扩展名.
        string fileName = Path.GetFileName(f.PostedFile.FileName);

        string ext = Path.GetExtension(f.FileName).ToLower(); //扩展名




        // The list is re-read on every click and split on '|'. Entries must carry the leading dot
        // and be lower case to match: ".jpg|.zip" accepts "A.ZIP" because ext is lowered, but an
        // entry "zip" would not.
        string allow_ext = Helper.ReadConfigValue(Helper.ReadConfigXml("~/app_data/allow_ext.xml"), "allow_ext").ToString();


        if (Array.IndexOf(allow_ext.Split('|'), ext) < 0)
        {
            Helper.Result(this.Page, "禁止上传" + ext + "类型的文件");
        }
        else
        {
            string url = AppHelper.SaveFile(f);

            if (Request.QueryString["t"] == "insertimg")
            {
                result = @" <a target=_blank href=""" + url + @"""> <img src=" + url + @" style=""max-width:700px;"" /></a>";
            }
            else
            {
                // An empty caption falls back to the uploaded file's own name; both captions are
                // HTML-encoded.
                if (content == "")
                {
                    result = @" <a target=_blank href=""" + url + @""" ><font color=red>【附件】</font>" + HttpUtility.HtmlEncode(fileName) + "</a>";
                }
                else
                {
                    result = @" <a  target=_blank href=""" + url + @"""><font color=red>【附件】</font>" + HttpUtility.HtmlEncode(content) + "</a>";
                }
            }






            // JavaScriptStringEncode escapes quotes and line breaks in the markup so it fits
            // inside the single-quoted script string passed to mceReplaceContent.
            string js = "<script>window.opener.tinyMCE.execCommand('mceReplaceContent',false,'" + HttpUtility.JavaScriptStringEncode(result) + "'   )  ;self.close(); </script>";
            this.Page.RegisterClientScriptBlock("uploads", js);
        }
    }
}
