/*
 * Serves a captcha image: a random four-digit code is saved in the session under "GetCode" and
 * drawn as blocky digits on an 80×30 white bitmap, sent as a BMP that must not be stored. Each
 * digit's 15-character pattern is laid out three cells wide and five tall.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace Vote.vote
{
    /// <summary>
    /// 验证码图片：四位数字，存入 Session["GetCode"]
    /// </summary>
    public class GetCode : IHttpHandler, IRequiresSessionState
    {
        private static readonly string[] digits = { "111101101101111", "010110010010111", "111001111100111", "111001111001111", "101101111001001", "111100111001111", "111100111101111", "111001001001001", "111101111101111", "111101111001111" };
        private static readonly Random random = new Random();

        public void ProcessRequest(HttpContext context)
        {
            string code;
            // The one static Random is shared by concurrent requests (IsReusable is true), and
            // Random is not thread-safe, so its calls are serialized.
            lock (random)
            {
                // Next(0, 10000) gives 0–9999 and the "0000" format pads it, so 7 becomes "0007"
                // and the image always has four digits.
                code = random.Next(0, 10000).ToString("0000");
            }
            context.Session["GetCode"] = code;
            using (Bitmap bmp = new Bitmap(80, 30))
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
                for (int i = 0; i < code.Length; i++)
                {
                    string glyph = digits[code[i] - '0'];
                    for (int cell = 0; cell < 15; cell++)
                    {
                        // Cell n lands at column n % 3 and row n / 3 in 4 px squares, and digit i
                        // starts 18 px further right: digit 2, cell 7 fills x = 5 + 36 + 4 = 45, y
                        // = 5 + 8 = 13.
                        if (glyph[cell] == '1')
                            g.FillRectangle(Brushes.Black, 5 + i * 18 + cell % 3 * 4, 5 + cell / 3 * 4, 4, 4);
                    }
                }
                MemoryStream ms = new MemoryStream();
                bmp.Save(ms, ImageFormat.Bmp);
                context.Response.ContentType = "image/bmp";
                context.Response.Cache.SetNoStore();
                context.Response.BinaryWrite(ms.ToArray());
            }
        }

        public bool IsReusable
        {
            get { return true; }
        }
    }
}
