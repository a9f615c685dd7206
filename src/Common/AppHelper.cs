/*
 * Saves uploaded files and resized images under a per-month uploads folder inside the application
 * and returns their virtual paths. Both save methods join the folder from UploadFolder with a name
 * from NewName before writing. A current HTTP context is required.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;

/// <summary>
/// 站点路径与上传文件
/// </summary>
public class AppHelper
{
    public static string GetAppPath()
    {
        string path = HttpRuntime.AppDomainAppVirtualPath ?? "/";
        // Adds a trailing slash so folder names can be appended directly; a root application
        // yields "/".
        return path.EndsWith("/") ? path : path + "/";
    }

    private static string UploadFolder()
    {
        string folder = GetAppPath() + "uploads/" + DateTime.Now.ToString("yyyy-MM") + "/";
        // CreateDirectory does nothing when the folder already exists, so it can run on every
        // call.
        Directory.CreateDirectory(HttpContext.Current.Server.MapPath(folder));
        return folder;
    }

    private static string NewName(string ext)
    {
        // A millisecond timestamp is followed by a number from 1000 to 9998, since Next's upper
        // bound is exclusive. The extension is kept but lower-cased.
        return DateTime.Now.ToString("yyyyMMddHHmmssfff") + new Random().Next(1000, 9999) + ext.ToLower();
    }

    /// <summary>
    /// 保存图片，按比例缩小到 maxWidth x maxHeight 以内，返回虚拟路径
    /// </summary>
    public static string SavePicture(FileUpload f, double maxWidth, double maxHeight)
    {
        string ext = Path.GetExtension(f.FileName);
        string file = UploadFolder() + NewName(ext);
        using (System.Drawing.Image img = System.Drawing.Image.FromStream(f.PostedFile.InputStream))
        {
            // The scale is capped at 1, so images only shrink. Example: 2000x1000 into 800x600
            // gives min(0.4, 0.6) = 0.4, so the result is 800x400.
            double scale = Math.Min(1.0, Math.Min(maxWidth / img.Width, maxHeight / img.Height));
            int w = Math.Max(1, (int)(img.Width * scale));
            int h = Math.Max(1, (int)(img.Height * scale));
            using (Bitmap bmp = new Bitmap(w, h))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(img, 0, 0, w, h);
                }
                // The output format follows the uploaded extension; any other extension is written
                // as JPEG.
                bmp.Save(HttpContext.Current.Server.MapPath(file), ext.ToLower() == ".png" ? ImageFormat.Png : ext.ToLower() == ".gif" ? ImageFormat.Gif : ext.ToLower() == ".bmp" ? ImageFormat.Bmp : ImageFormat.Jpeg);
            }
        }
        return file;
    }

    /// <summary>
    /// 保存附件，返回其地址
    /// </summary>
    public static string SaveFile(FileUpload f)
    {
        string file = UploadFolder() + NewName(Path.GetExtension(f.FileName));
        f.SaveAs(HttpContext.Current.Server.MapPath(file));
        return file;
    }
}
