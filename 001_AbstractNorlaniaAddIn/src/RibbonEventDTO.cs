/*
 * Reports a triggered ribbon entry by its action id, optionally carrying a BlobDTO whose content
 * is serialized as base64.
 */
using System;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Event von einem Ribbon-Eintrag versenden
    /// </summary>
    public class RibbonEventDTO
    {
        private String m_actionId;
        private BlobDTO m_blob;

        public String actionId { get { return m_actionId; } set { m_actionId = value; } }
        public BlobDTO blob { get { return m_blob; } set { m_blob = value; } }
    }
}
