/*
 * A cache key that pairs a bitmap instance with a background color for RibbonImageProvider's
 * dictionaries.
 */
using System;
using System.Drawing;

namespace AbstractNorlaniaAddIn
{
    class RibbonImageProviderCacheKey
    {
        private Bitmap image;
        private Color color;

        internal RibbonImageProviderCacheKey(Bitmap image, Color webContextBackColor)
        {
            this.Image = image;
            this.Color = webContextBackColor;
        }

        public Bitmap Image
        {
            get { return image; }
            private set { image = value; }
        }

        public Color Color
        {
            get { return color; }
            private set { color = value; }
        }

        public override int GetHashCode()
        {
            // Only the size is used, so bitmaps of the same size share a bucket (16×16 gives 32)
            // and Equals tells them apart.
            return Image.Width + Image.Height;
        }

        public override bool Equals(object obj)
        {
            RibbonImageProviderCacheKey o = obj as RibbonImageProviderCacheKey;
            // Bitmaps compare by reference, so the same image loaded twice makes a separate entry.
            return o != null && this.Image == o.Image && this.Color.Equals(o.Color);
        }
    }

}
