/*
 * Describes one entry of a button drop-down or Office menu: its key, action id, labels, icon, sort
 * order and behaviour flags, plus a filter that decides in which ribbons it appears.
 */
using System;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Info über ein Eintrag in einer Button_Dropdown oder OfficeMenu
    /// </summary>
    public class RibbonDTO
    {
        /// <summary>
        /// The flags are distinct powers of two, so they combine with bitwise OR; for example, 1 |
        /// 2 = 3 means include and close the document.
        /// </summary>
        public const Int32 FLAG_INCLUDE_DOCUMENT = 1;
        public const Int32 FLAG_CLOSE_DOCUMENT = 2;
        public const Int32 FLAG_PROXY_BUTTON = 4;
        public const Int32 FLAG_NEW_DOCUMENT = 8;
        public const Int32 FLAG_COMPOSE_NEW_MAIL = 16;

        private String m_key;// key to ident in resource bundle
        private String m_actionId;
        private String m_text;
        private String m_screentip;
        private String m_supertip;
        private String m_icon;
        private Int32 m_order;
        private Int32 m_flags;
        private String m_ribbonIDFilter;

        public String key { get { return m_key; } set { m_key = value; } }
        public String actionId { get { return m_actionId; } set { m_actionId = value; } }
        public String text { get { return m_text; } set { m_text = value; } }
        public String screentip { get { return m_screentip; } set { m_screentip = value; } }
        public String supertip { get { return m_supertip; } set { m_supertip = value; } }
        public String icon { get { return m_icon; } set { m_icon = value; } }
        public Int32 order { get { return m_order; } set { m_order = value; } }
        public Int32 flags { get { return m_flags; } set { m_flags = value; } }
        public String ribbonIDFilter { get { return m_ribbonIDFilter; } set { m_ribbonIDFilter = value; } }

        /// <summary>
        /// Shows the entry when no ribbon id is given or no filter is set. Otherwise it runs a
        /// case-sensitive substring test, so with the filter "Mail.Read;Mail.Compose" both
        /// "Mail.Read" and plain "Mail" return true.
        /// </summary>
        public bool ShowIn(String ribbonID)
        {
            if (String.IsNullOrEmpty(ribbonID))
            {
                return true;
            }

            if (String.IsNullOrEmpty(ribbonIDFilter))
            {
                return true;
            }

            return ribbonIDFilter.Contains(ribbonID);
        }
    }
}
