/*
 * Second step of the crop flow. It takes the rectangle from x1,y1 to x2,y2 posted by the browser,
 * copies those pixels from the image named in Session["orginFile"], saves the copy under temp/,
 * and makes a 200x250 JPEG thumbnail of it in uploads/<yyyy-MM>/. It then emits script that passes
 * the thumbnail path and the original path to window.opener.ResetImg and closes the window.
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
    using System.IO;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing;

    public partial class Upload2 : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {

        }
        protected void Button1_Click(object sender, EventArgs e)
        {
            // Convert.ToInt32 rounds each float, and w/h are the left and top edges while w2/h2
            // are the right and bottom edges. For example, x1=10.4 and x2=110.6 give w=10 and
            // w2=111, a crop 101 pixels wide.
            int w = Convert.ToInt32(float.Parse(Request.Form["x1"]));
            int w2 = Convert.ToInt32(float.Parse(Request.Form["x2"]));
            int h = Convert.ToInt32(float.Parse(Request.Form["y1"]));
            int h2 = Convert.ToInt32(float.Parse(Request.Form["y2"]));
            if (Session["orginFile"] == null) return;

            string targetpath = AppHelper.GetAppPath() + "uploads/" + DateTime.Now.ToString("yyyy-MM") + "/";
            if (Directory.Exists(Server.MapPath(targetpath)) == false) { Directory.CreateDirectory(Server.MapPath(targetpath)); }
            // One timestamp names both outputs: temp/T<stamp>.jpg and S<stamp>.jpg in the month
            // folder.
            string stamp = DateTime.Now.ToString("yyyyMMddHHmmss");
            string filename = AppHelper.GetAppPath() + "temp/T" + stamp + ".jpg";
            string filename2 = targetpath + "S" + stamp + ".jpg";

            System.Drawing.Bitmap bmp1 = new Bitmap(Server.MapPath(Session["orginFile"].ToString()));

            // The rectangle must lie inside the source image, with x2 greater than x1 and y2
            // greater than y1, because Bitmap needs positive sizes and GetPixel needs coordinates
            // in range.
            Bitmap bmp2 = new Bitmap(w2 - w, h2 - h);
            for (int x = 0; x < w2 - w; x++)
            {
                for (int y = 0; y < h2 - h; y++)
                {
                    bmp2.SetPixel(x, y, bmp1.GetPixel(w + x, h + y));
                }
            }

            // The temp file has a .jpg name but holds BMP data; Image.FromFile in MakeSLT detects
            // the format from the content.
            bmp2.Save(Server.MapPath(filename), System.Drawing.Imaging.ImageFormat.Bmp);
            MakeSLT(Server.MapPath(filename), Server.MapPath(filename2));
            this.Page.RegisterClientScriptBlock("ok", "<script>window.opener.ResetImg('" + filename2 + "','" + Session["orginFile"].ToString() + "');  window.close();</script>");
        }

        /// <summary>
        /// Scales the whole image to exactly 200x250 with GetThumbnailImage, so the aspect ratio is
        /// not kept. It then saves the result with the installed encoder whose MIME type is
        /// image/jpeg, at quality 100.
        /// </summary>
        private void MakeSLT(string oldImagePath, string newImagePath)
        {

            int width = 200;//要生成的图片宽度
            int height = 250;//要生成图片高度
            int quality = 100;//质量百分比
            System.Drawing.Image ig = System.Drawing.Image.FromFile(oldImagePath);
            System.Drawing.Image ig2 = ig.GetThumbnailImage(width, height, new System.Drawing.Image.GetThumbnailImageAbort(ThumbnailCallback), IntPtr.Zero);
            System.Drawing.Bitmap bmp = new System.Drawing.Bitmap(ig2);
            ImageCodecInfo[] CodecInfo = ImageCodecInfo.GetImageEncoders();
            ImageCodecInfo ici = null;
            foreach (ImageCodecInfo icis in CodecInfo)
            {
                if (icis.MimeType == "image/jpeg")
                    ici = icis;
            }
            EncoderParameters ep = new EncoderParameters();
            ep.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, (long)quality);
            bmp.Save(newImagePath, ici, ep);
        }
        /// <summary>
        /// Needed to build the GetThumbnailImageAbort delegate that the thumbnail call requires.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return true;
        }
    }
}
