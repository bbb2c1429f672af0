/*
 * Renders a web page to a bitmap. The page address, the browser viewport size and the output image
 * size are held as plain properties, and GetBitmap passes them to a new WebPageBitmap, waits for
 * the page to load, then draws it scaled to the image size.
 */
namespace Tiger.Common
{
    public class HtmlConvertImg
    {
        private int _sheight;
        private int _swidth;
        private int _iheight;
        private int _iwidth;
        private string _url;

        public int ScreenHeight
        {
            get { return _sheight; }
            set { _sheight = value; }
        }

        public int ScreenWidth
        {
            get { return _swidth; }
            set { _swidth = value; }
        }

        public int ImageHeight
        {
            get { return _iheight; }
            set { _iheight = value; }
        }

        public int ImageWidth
        {
            get { return _iwidth; }
            set { _iwidth = value; }
        }

        public string WebSite
        {
            get { return _url; }
            set { _url = value; }
        }

        /// <summary>
        /// Width comes before height in both size pairs. A zero in any of the four sizes makes
        /// WebPageBitmap use the page's own scrolled size for that dimension.
        /// </summary>
        public HtmlConvertImg(string WebSite, int ScreenWidth,int ScreenHeight, int ImageWidth,int ImageHeight)
        {
            this.WebSite = WebSite;
            this.ScreenHeight = ScreenHeight;
            this.ScreenWidth = ScreenWidth;
            this.ImageHeight = ImageHeight;
            this.ImageWidth = ImageWidth;
        }

        public System.Drawing.Bitmap GetBitmap()
        {
            WebPageBitmap converter = new WebPageBitmap(this.WebSite, this.ScreenWidth, this.ScreenHeight);
            converter.GetIt();
            System.Drawing.Bitmap bitmap = converter.DrawBitmap(this.ImageHeight,this.ImageWidth);
            return bitmap;
        }

    }
}
