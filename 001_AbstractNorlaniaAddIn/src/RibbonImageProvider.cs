/*
 * Turns ribbon bitmaps into the COM picture objects and streams the ribbon asks for, framing them
 * in the web context's background color when there is one. Both getters key a static cache on the
 * bitmap instance plus that color, so each bitmap and color pair is converted once and the same
 * object is returned afterwards; entries are never removed. A null context or empty color skips
 * framing and converts the bitmap as it is.
 */
using System.Drawing;
using stdole;
using System.Runtime.InteropServices.ComTypes;
using System.Collections.Generic;

namespace AbstractNorlaniaAddIn
{
    public static class RibbonImageProvider
    {
        private static readonly Dictionary<RibbonImageProviderCacheKey, IPictureDisp> picDisps = new Dictionary<RibbonImageProviderCacheKey, IPictureDisp>();
        private static readonly Dictionary<RibbonImageProviderCacheKey, IStream> pictureStreams = new Dictionary<RibbonImageProviderCacheKey, IStream>();

        public static IPictureDisp GetPictureDisp(Bitmap image, WebContext webContext)
        {
            if (image == null)
            {
                return null;
            }
            Color c = webContext != null ? webContext.BackColor : Color.Empty;
            RibbonImageProviderCacheKey cacheKey = new RibbonImageProviderCacheKey(image, c);
            IPictureDisp result;
            if (picDisps.TryGetValue(cacheKey, out result))
            {
                return result;
            }

            result = ApplyWebContextFrame(image, webContext).ToPictureDisp();
            picDisps[cacheKey] = result;
            return result;
        }

        public static IStream GetPictureStream(Bitmap image, WebContext webContext)
        {
            if (image == null)
            {
                return null;
            }

            Color c = webContext != null ? webContext.BackColor : Color.Empty;
            RibbonImageProviderCacheKey cacheKey = new RibbonImageProviderCacheKey(image, c);
            IStream result;
            if (pictureStreams.TryGetValue(cacheKey, out result))
            {
                // An earlier reader left the shared stream at its end.
                result.Seek(0, (int)System.IO.SeekOrigin.Begin, System.IntPtr.Zero);
                return result;
            }

            result = ApplyWebContextFrame(image, webContext).ToPictureStream();
            pictureStreams[cacheKey] = result;

            return result;
        }

        private static Bitmap ApplyWebContextFrame(Bitmap image, WebContext webContext)
        {
            Color webContextBackColor = webContext != null ? webContext.BackColor : Color.Empty;
            if (webContextBackColor.IsEmpty)
            {
                return image;
            }
            // Drawing happens on a copy, so the caller's bitmap, and any cache entry keyed on it,
            // stay unchanged.
            Bitmap result = new Bitmap(image);
            using (Graphics g = Graphics.FromImage(result))
            {
                // Eight one-pixel rings are drawn from the edge inward. The test 3*i < 16 holds
                // for i = 0..5, so the outer six rings use the back color and the inner two (i = 6
                // and 7) are white.
                for (int num = 8, i = 0; i < num; i++)
                {
                    Color color = 3 * i < 2 * num ? webContextBackColor : Color.White;
                    using (Pen pen = new Pen(color))
                    {
                        // Width and height subtract one because DrawRectangle covers width+1
                        // pixels. On a 32×32 image, ring 0 spans pixels 0–31 and ring 7 spans
                        // pixels 7–24.
                        Rectangle rect = new Rectangle(i, i, result.Width - i - i - 1, result.Height - i - i - 1);
                        g.DrawRectangle(pen, rect);
                    }
                }
            }
            return result;
        }
    }
}
