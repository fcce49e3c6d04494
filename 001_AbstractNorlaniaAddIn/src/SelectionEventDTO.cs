/*
 * Describes the current selection in an address block: the selected hyperlink, whether it lies in
 * a table, its index there, every hyperlink of that table and a document variable field name.
 * Equals compares all five values. It uses HyperlinkDTO value equality for the single link and
 * compares the table array element by element. GetHashCode mixes the same values in the same
 * order, so equal instances hash alike.
 */
using System;
using System.Linq;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Informationen <br>
    /// zur aktuellen Selektion im Adressblock <br>
    /// und zur gesamten Tabelle (falls der Hyperlink in einer Tabelle liegt)
    /// </summary>
    public class SelectionEventDTO
    {
        private HyperlinkDTO m_hyperlink;
        private Boolean m_table;
        private Int32? m_tableIndex;
        private HyperlinkDTO[] m_hyperlinksInTable;
        /// <summary>
        /// Neither constructor sets this field, so it stays null until assigned, yet it still takes
        /// part in Equals and GetHashCode.
        /// </summary>
        public String docVariableFieldName;

        public SelectionEventDTO()
        {
        }

        /// <summary>
        /// Leaves tableIndex and docVariableFieldName null.
        /// </summary>
        public SelectionEventDTO(HyperlinkDTO hyperlink, bool table, HyperlinkDTO[] hyperlinksInTable)
        {
            this.hyperlink = hyperlink;
            this.table = table;
            this.hyperlinksInTable = hyperlinksInTable;
        }

        public HyperlinkDTO hyperlink { get { return m_hyperlink; } set { m_hyperlink = value; } }

        /// <summary>
        /// ist der Hyperlink in einer Tabelle
        /// </summary>
        public Boolean table { get { return m_table; } set { m_table = value; } }

        /// <summary>
        /// index des Hyperlinks innerhalb der Tabelle, wenn Hyperlink in Tabelle
        /// </summary>
        public Int32? tableIndex { get { return m_tableIndex; } set { m_tableIndex = value; } }

        /// <summary>
        /// Informationen über alle Hyperlinks in der Tabelle
        /// </summary>
        public HyperlinkDTO[] hyperlinksInTable { get { return m_hyperlinksInTable; } set { m_hyperlinksInTable = value; } }

        /// <summary>
        /// Equals für alle Properties
        /// </summary>
        public override bool Equals(object obj)
        {

            SelectionEventDTO that;

            that = obj as SelectionEventDTO;

            if (that == null)
            {
                return false;
            }

            return this.Equals(that);
        }

        /// <summary>
        /// Equals für alle Properties
        /// </summary>
        public Boolean Equals(SelectionEventDTO other)
        {
            if (other == null)
            {
                return false;
            }

            if (hyperlink == null)
            {
                if (other.hyperlink != null)
                {
                    return false;
                }

            }
            else if (!hyperlink.Equals(other.hyperlink))
            {
                return false;
            }

            if (this.docVariableFieldName == null)
            {
                if (other.docVariableFieldName != null)
                {
                    return false;
                }
            }
            else if (!this.docVariableFieldName.Equals(other.docVariableFieldName))
            {
                return false;
            }

            if (table != other.table)
            {
                return false;
            }

            // Nullable Equals compares the contained numbers, so two instances that both hold
            // index 3 match.
            if (tableIndex == null)
            {
                if (other.tableIndex != null)
                {
                    return false;
                }
            }
            else if (!tableIndex.Equals(other.tableIndex))
            {
                return false;
            }

            // The extra null check on the other array is required because SequenceEqual throws
            // ArgumentNullException for a null argument. The comparison depends on order, so the
            // same links in a different order count as different.
            if (hyperlinksInTable == null)
            {
                if (other.hyperlinksInTable != null)
                {
                    return false;
                }
            }
            else if (other.hyperlinksInTable == null)
            {
                return false;
            }
            else if (!hyperlinksInTable.SequenceEqual(other.hyperlinksInTable))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each step multiplies by 31 before adding, so swapping values between fields usually
        /// changes the result.
        /// </summary>
        public override int GetHashCode()
        {
            int result;

            result = 1;
            result = 31 * result + (hyperlink == null ? 0 : hyperlink.GetHashCode());
            result = 31 * result + (docVariableFieldName == null ? 0 : docVariableFieldName.GetHashCode());
            result = 31 * result + (table ? 1 : 0);
            result = 31 * result + (tableIndex == null ? 0 : tableIndex.GetHashCode());
            // An empty array folds to 1 while a null array gives 0, which keeps the two apart just
            // as Equals does; a single link with hash h gives 31 * 1 + h.
            result = 31 * result + (hyperlinksInTable == null ? 0 : hyperlinksInTable.Aggregate(1, (hash, link) => 31 * hash + (link == null ? 0 : link.GetHashCode())));
            return result;
        }
    }
}
