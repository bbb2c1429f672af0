/*
 * Captures a web page as an image with a WinForms WebBrowser. The constructor sizes the browser,
 * GetIt loads the page, and DrawBitmap paints the browser into a bitmap scaled to the requested
 * size. GetIt must run before DrawBitmap, which disposes the browser, so each instance serves one
 * capture.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Tiger.Common
{
    public class WebPageBitmap
    {
        private WebBrowser MyBrowser;
        private string URL;
        private int Height;
        private int Width;

        public WebPageBitmap(String url, int width, int height)
        {
            URL = url;
            Width = width;
            Height = height;
            MyBrowser = new WebBrowser();
            MyBrowser.ScrollBarsEnabled = false;
            // If either size is zero, the browser loads the page at 1280×1024, and DrawBitmap
            // later resizes it to the page's scroll size.
            if (Width != 0 & Height != 0)
                MyBrowser.Size = new Size(Width, Height);
            else
                MyBrowser.Size = new Size(1280, 1024);
        }

        public void GetIt()
        {
            MyBrowser.Navigate(URL);
            // Application.DoEvents pumps messages so the browser can keep loading while this
            // thread waits. The method returns only once ReadyState reaches Complete.
            while (!(MyBrowser.ReadyState == WebBrowserReadyState.Complete))
            {
                Application.DoEvents();
            }
            
        }

        public Bitmap DrawBitmap(int theight, int twidth)
        {
            int BitWidth = MyBrowser.Document.Body.ScrollRectangle.Width;
            int BitHeight = MyBrowser.Document.Body.ScrollRectangle.Height;

            // Take a browser built as 0×0 on a page that scrolls to 1280×3000: it is resized to
            // 1280×3000, so the whole page is drawn.
            if (Width == 0 || Height == 0)
            {
                if (Width == 0) 
                    Width = BitWidth;
                if (Height == 0) 
                    Height = BitHeight;
                MyBrowser.Size = new Size(Width, Height);
            }

            if (twidth==0) 
                twidth = BitWidth;
            if (theight == 0) 
                theight = BitHeight;

            Bitmap bitmap = new Bitmap(Width, Height);
            Rectangle rect = new Rectangle(0, 0, Width, Height);
            MyBrowser.DrawToBitmap(bitmap, rect);

            // The full capture is stretched into the target size without keeping its aspect ratio,
            // and the caller owns the returned bitmap.
            Bitmap objBitmap = new Bitmap(twidth, theight, bitmap.PixelFormat);
            Graphics objGraphics = Graphics.FromImage(objBitmap);  
            objGraphics.CompositingQuality = CompositingQuality.HighSpeed;
            objGraphics.SmoothingMode =SmoothingMode.HighSpeed;
            objGraphics.InterpolationMode = InterpolationMode.HighQualityBilinear;
            Rectangle objRectangle = new Rectangle(0, 0, twidth, theight);
            objGraphics.DrawImage(bitmap, objRectangle);
            objGraphics.Dispose();
 
            try
            {
                return objBitmap;
            }
            catch
            {                
                return null;
            }
            finally
            {
                bitmap.Dispose();
                MyBrowser.Dispose();
                MyBrowser = null;
            }
        }

    }

}
