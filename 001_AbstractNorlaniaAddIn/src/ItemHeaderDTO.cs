/*
 * Carries the header of a mail or meeting item: its type, id, subject, time span, location,
 * direction, participants and CRM properties. Each date is stored as a DateTime property that the
 * JavaScriptSerializer skips because of ScriptIgnore. It is exposed through a string property that
 * converts on every read and write, so serialized output only holds the string form.
 */
using System;
using System.Web.Script.Serialization;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// Inhaltsangabe für ein KonKordanzobjektes <p>
    /// vor allem zur Auslese der Mail-Header im gehosteten Javascript
    /// </summary>
    public class ItemHeaderDTO
    {
        /// <summary>
        /// Values for itemType; the setter accepts any integer without checking it against them.
        /// </summary>
        public const Int32 ITEM_TYPE_MAIL = 1;
        public const Int32 ITEM_TYPE_MEETING = 2;

        private Int32 m_itemType;
        private String m_itemId;
        private String m_subject;
        private DateTime m_startDateAsDateTime;
        private DateTime m_endDateAsDateTime;
        private String m_location;
        private Boolean m_inbound;
        private ParticipantDTO[] m_participants;
        private NorlaniaPropertyDTO[] m_norlaniaCrmProperties;

        public Int32 itemType { get { return m_itemType; } set { m_itemType = value; } }
        public String itemId { get { return m_itemId; } set { m_itemId = value; } }
        public String subject { get { return m_subject; } set { m_subject = value; } }


        /// <summary>
        /// _only_ for internal usage
        /// </summary>
        [ScriptIgnore]
        public DateTime startDateAsDateTime
        {
            get
            {
                return m_startDateAsDateTime;

            }

            set
            {
                m_startDateAsDateTime = value;

            }
        }

        /// <summary>
        /// for external usage (and input to javascript def)
        /// </summary>
        public string startDate
        {
            get
            {

                // Returns null whenever IsEmpty holds for the stored value, so consumers of the
                // string must handle a null date.
                return startDateAsDateTime.IsEmpty() ? null : startDateAsDateTime.ToJsonDate();
            }
            set
            {
                // A null or empty string stores default(DateTime), the minimum DateTime value; any
                // other string is converted by FromJsonDate.
                startDateAsDateTime = !String.IsNullOrEmpty(value) ? value.FromJsonDate() : default(DateTime);
            }
        }

        /// <summary>
        /// _only_ for internal usage
        /// </summary>
        [ScriptIgnore]
        public DateTime endDateAsDateTime
        {
            get
            {
                return m_endDateAsDateTime;

            }

            set
            {
                m_endDateAsDateTime = value;

            }
        }

        /// <summary>
        /// for external usage (and input to javascript def)
        /// </summary>
        public string endDate
        {
            get
            {

                return endDateAsDateTime.IsEmpty() ? null : endDateAsDateTime.ToJsonDate();
            }
            set
            {
                // Same null handling as startDate; the two dates are never checked against each
                // other, so an end before the start is kept as given.
                endDateAsDateTime = !String.IsNullOrEmpty(value) ? value.FromJsonDate() : default(DateTime);
            }
        }

        public String location { get { return m_location; } set { m_location = value; } }
        public Boolean inbound { get { return m_inbound; } set { m_inbound = value; } }
        /// <summary>
        /// Each role is meant to be one of the ParticipantDTO role codes; the array stays null
        /// until set.
        /// </summary>
        public ParticipantDTO[] participants { get { return m_participants; } set { m_participants = value; } }
        public NorlaniaPropertyDTO[] norlaniaCrmProperties { get { return m_norlaniaCrmProperties; } set { m_norlaniaCrmProperties = value; } }
    }
}
