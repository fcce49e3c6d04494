using System;
using System.Drawing;
using stdole;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// An OLE picture over a System.Drawing image, as Office's ribbon takes it from getImage.
    /// </summary>
    public class ImagePictureDisp : IPictureDisp
    {
        private const short PICTYPE_BITMAP = 1;
        private const int HIMETRIC_PER_INCH = 2540;
        private IntPtr handle;

        public ImagePictureDisp(Image image)
        {
            Image = image;
        }

        public Image Image { get; private set; }

        /// <summary>
        /// The GDI bitmap of the image, made on first use.
        /// </summary>
        public int Handle
        {
            get
            {
                if (handle == IntPtr.Zero)
                {
                    handle = new Bitmap(Image).GetHbitmap();
                }
                return handle.ToInt32();
            }
        }

        public int hPal { get; set; }

        public short Type
        {
            get { return PICTYPE_BITMAP; }
        }

        /// <summary>
        /// Width and height are in HIMETRIC units, hundredths of a millimetre.
        /// </summary>
        public int Width
        {
            get { return (int)Math.Round(Image.Width * HIMETRIC_PER_INCH / Image.HorizontalResolution); }
        }

        public int Height
        {
            get { return (int)Math.Round(Image.Height * HIMETRIC_PER_INCH / Image.VerticalResolution); }
        }

        public void Render(int hdc, int x, int y, int cx, int cy, int xSrc, int ySrc, int cxSrc, int cySrc, IntPtr prcWBounds)
        {
            using (Graphics graphics = Graphics.FromHdc(new IntPtr(hdc)))
            {
                graphics.DrawImage(Image, new Rectangle(x, y, cx, cy));
            }
        }
    }
}
