/*
 * Creates a four-character verification code and stores it lowercased in the session key
 * "verifyCode". The code is drawn on a 90×40 PNG with one random line and 100 noise pixels, and
 * the image is written to the HTTP response with caching turned off. The characters are chosen
 * with a cryptographic random generator. Fonts, colours and noise use System.Random.
 */
using System;
using System.Web;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Security.Cryptography;

namespace BLL
{
    /// <summary>
    /// 生成验证码类
    /// </summary>
    public class VerifyCode
    {
        /// <summary>
        /// 生成验证字符串
        /// </summary>
        public static void CreateVerifyCode()
        {
            int width = 90;
            int height = 40;
            int intFontSize = 22;
            string chkCode = String.Empty;

            Color[] color = { Color.Black, Color.Red, Color.Blue, Color.Green, Color.Orange, Color.Brown, Color.Brown, Color.DarkBlue };
            string[] familyfants = { "Times New Roman", "Verdana", "Arial", "Gungsuh", "Impact" };

            //取验证码的字符集合
            char[] allChar = new char[]{'2','3','4','5','6','8','9','a','b','d','e','f','h','k','m','n','r','x','y',
								         'A','B','C','D','E','F','G','H','J','K','L','M','N','P','R','S','T','W','X','Y'};

            // System.Random is used only for how the image looks. The code characters come from
            // NextSecureIndex over the 39-character set above, which leaves out 0, 1, 7 and the
            // letters I, O and Q.
            Random random = new Random();

            for (int i = 0; i < 4; i++)
            {
                chkCode += allChar[NextSecureIndex(allChar.Length)];
            }

            // The session stores the code in lower case, but the image shows its original mixed
            // case.
            HttpContext.Current.Session["verifyCode"] = chkCode.ToLower();

            Bitmap bmp = new Bitmap(width, height);
            Graphics graphic = Graphics.FromImage(bmp);
            graphic.Clear(Color.White);

            // This loop runs exactly once, so a single random line is drawn.
            for (int i = 0; i < 1; i++)
            {
                int x1 = random.Next(width);
                int y1 = random.Next(height);
                int x2 = random.Next(width);
                int y2 = random.Next(height);
                Color clr = color[random.Next(color.Length)];

                using (Pen pen = new Pen(clr))
                {
                    graphic.DrawLine(pen, x1, y1, x2, y2);
                }
            }

            for (int i = 0; i < chkCode.Length; i++)
            {
                string fname = familyfants[random.Next(familyfants.Length)];
                Color clr = color[random.Next(color.Length)];
                using (Font f = new System.Drawing.Font(fname, intFontSize))
                using (SolidBrush brush = new SolidBrush(clr))
                {
                    // Characters are placed 18 pixels apart from x = 5, at 5, 23, 41 and 59, each
                    // at y = 2.
                    graphic.DrawString(chkCode[i].ToString(), f, brush, (float)i * 18 + 5, (float)2);
                }
            }

            for (int i = 0; i < 100; i++)
            {
                int x = random.Next(bmp.Width);
                int y = random.Next(bmp.Height);
                Color clr = color[random.Next(color.Length)];
                bmp.SetPixel(x, y, clr);
            }

            // The response expires at once and is marked no-cache, so each request loads a fresh
            // image instead of a cached one.
            HttpContext.Current.Response.Buffer = true;
            HttpContext.Current.Response.ExpiresAbsolute = System.DateTime.Now.AddMilliseconds(0);
            HttpContext.Current.Response.Expires = 0;
            HttpContext.Current.Response.CacheControl = "no-cache";
            HttpContext.Current.Response.AppendHeader("Pragma", "No-Cache");
            MemoryStream ms = new MemoryStream();
            try
            {
                bmp.Save(ms, ImageFormat.Png);
                HttpContext.Current.Response.ClearContent();
                HttpContext.Current.Response.ContentType = "image/Png";
                HttpContext.Current.Response.BinaryWrite(ms.ToArray());
            }
            finally
            {
                // The bitmap and graphics are disposed even if Save or the response write throws.
                bmp.Dispose();
                graphic.Dispose();
            }
        }

        private static int NextSecureIndex(int maxValue)
        {
            byte[] buffer = new byte[4];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(buffer);
            }
            // Four random bytes are read as an unsigned 32-bit value, and the remainder gives the
            // index. For maxValue 39 this is always in 0..38.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }
    }
}
