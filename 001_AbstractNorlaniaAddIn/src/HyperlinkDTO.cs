/*
 * Describes one hyperlink in an address block by its anchor, its optional screen tip and its
 * formatted TextDTO, and gives it value equality. Equals(object) narrows to the typed Equals,
 * which compares the three parts in turn and treats two nulls as equal. GetHashCode folds the same
 * three parts, so instances that compare equal hash alike.
 */
using System;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Informationen zu einem Hyperlink in einem Adressblock 
    /// </summary>
    public class HyperlinkDTO
    {
        private String m_anchor;
        private String m_screenTip;
        private TextDTO m_text;

        public HyperlinkDTO()
        {
        }

        /// <summary>
        /// Leaves screenTip null; callers set it separately when needed.
        /// </summary>
        public HyperlinkDTO(string anchor, TextDTO text)
        {
            this.anchor = anchor;
            this.text = text;
        }

        public string anchor { get { return m_anchor; } set { m_anchor = value; } }
        public string screenTip { get { return m_screenTip; } set { m_screenTip = value; } }
        public TextDTO text { get { return m_text; } set { m_text = value; } }


        public override bool Equals(object obj)
        {
            HyperlinkDTO other;

            other = obj as HyperlinkDTO;
            if (other == null)
            {
                return false;
            }

            return this.Equals(other);
        }

        public Boolean Equals(HyperlinkDTO other)
        {   
            if (other == null)
            {
                return false;
            }

            // Strings compare ordinally and case-sensitively, so anchors that differ only in case
            // are unequal.
            if (anchor == null)
            {
                if (other.anchor != null)
                {
                    return false;
                }
            }
            else if (!anchor.Equals(other.anchor))
            {
                return false;
            }

            if (screenTip == null)
            {
                if (other.screenTip != null)
                {
                    return false;
                }
            }
            else if (!screenTip.Equals(other.screenTip))
            {
                return false;
            }

            // Delegates to TextDTO.Equals, so two separately built texts with the same align,
            // style flags and string still match.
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

        /// <summary>
        /// Changing any property changes the result, so an instance must not be changed while it
        /// sits in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            int result;

            result = 1;
            result = 31 * result + ((anchor == null) ? 0 : anchor.GetHashCode());
            result = 31 * result + ((screenTip == null) ? 0 : screenTip.GetHashCode());
            result = 31 * result + ((text == null) ? 0 : text.GetHashCode());
            return result;
        }
    }
}
