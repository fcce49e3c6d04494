/*
 * Holds a piece of text together with an alignment code and style flags, and gives it value
 * equality over those three values. Equals(object) narrows to the typed Equals. GetHashCode folds
 * the same values, so equal instances hash alike.
 */
using System;

namespace AbstractNorlaniaAddIn
{
    public class TextDTO
    {
        public const Int32 ALIGN_NONE = 0;
        public const Int32 ALIGN_LEFT = 1;
        public const Int32 ALIGN_CENTER = 2;
        public const Int32 ALIGN_RIGHT = 3;

        /// <summary>
        /// The style values are powers of two that can be combined with bitwise OR, so STYLE_BOLD |
        /// STYLE_ITALIC = 6. STYLE_PLAIN and STYLE_NONE are distinct values and therefore compare
        /// as different styles.
        /// </summary>
        public const Int32 STYLE_NONE = 0;
        public const Int32 STYLE_PLAIN = 1;
        public const Int32 STYLE_BOLD = 2;
        public const Int32 STYLE_ITALIC = 4;
        public const Int32 STYLE_UNDERLINE = 8;

        private string m_text;
        private Int32 m_align;
        private Int32 m_styleFlags;

        public TextDTO()
        {
        }

        public TextDTO(Int32 align, Int32 styleFlags, string text)
        {
            this.styleFlags = styleFlags;
            this.align = align;
            this.text = text;
        }

        public string text { get { return m_text; } set { m_text = value; } }
        public Int32 align { get { return m_align; } set { m_align = value; } }
        public Int32 styleFlags { get { return m_styleFlags; } set { m_styleFlags = value; } }

        public override bool Equals(object obj)
        {
            TextDTO other;

            other = obj as TextDTO;
            if (other == null)
            {
                return false;
            }
            return this.Equals(other);
        }

        public Boolean Equals(TextDTO other)
        {
            if (other == null)
            {
                return false;
            }

            // The numeric fields are checked first, so the string comparison only runs once
            // alignment and style already match.
            if (align != other.align)
            {
                return false;
            }

            if (styleFlags != other.styleFlags)
            {
                return false;
            }

            if (text == null)
            {
                if (other.text != null)
                {
                    return false;
                }
            }
            else if (!text.Equals(other.text))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            int result;

            result = 1;
            // For align 1, styleFlags 2 and null text: 31 * 1 + 1 = 32, then 31 * 32 + 2 = 994,
            // then 31 * 994 + 0 = 30814.
            result = 31 * result + align;
            result = 31 * result + styleFlags;
            result = 31 * result + ((text == null) ? 0 : text.GetHashCode());
            return result;
        }

    }
}
