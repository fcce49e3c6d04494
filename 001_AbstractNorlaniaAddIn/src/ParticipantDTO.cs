/*
 * Holds one participant of a mail or meeting: its role code, e-mail address and display text. Role
 * codes in the tens belong to mail, codes in the twenties belong to meetings, and 99 covers
 * anything else. The role property accepts any integer.
 */
using System;

namespace AbstractNorlaniaAddIn
{
	/// <summary>
	/// ein Teilnehmer des KonKordanzobjektes, z.B. der Empfänger einer Mail
	/// </summary>
	public class ParticipantDTO
	{
		public const Int32 ROLE_MAIL_FROM = 10;
		public const Int32 ROLE_MAIL_ORIGINATOR = 11;
		public const Int32 ROLE_MAIL_TO = 12;
		public const Int32 ROLE_MAIL_CC = 13;
		public const Int32 ROLE_MAIL_BCC = 14;

		public const Int32 ROLE_MEETING_ORGANIZER = 20;
		public const Int32 ROLE_MEETING_REQUIRED = 21;
		public const Int32 ROLE_MEETING_OPTIONAL = 22;
		public const Int32 ROLE_MEETING_RESOURCE = 23;

		public const Int32 ROLE_OTHER = 99;

		private Int32 m_role;
		private String m_email;
        private String m_text;

        public Int32 role { get { return m_role; } set { m_role = value; } }
        public String email { get { return m_email; } set { m_email = value; } }
        public String text { get { return m_text; } set { m_text = value; } }
    }
}
