using System;

namespace AbstractNorlaniaAddIn
{
    /// <summary>
    /// ein Campxml-like-Property, das von der NorlaniaMail.exe oder vom HTTP-Connector an das CRM gesendet wird <br>
    /// Alle Properties (die vom HTTP-Connector) in dieser Liste landen werden in die ConcordeProperty.xml <br>
    /// für das CampCrm übergeben
    /// </summary>
    public class NorlaniaPropertyDTO
    {
        /// <summary>
        /// PropertySet-GUID für alle NORLANIA-Properties
        /// </summary>
        public const String NORLANIA_PROPERTY_SET_GUID = "6f873b60-b30c-47da-bd3f-e9f1d518df8f";

        /// <summary>
        /// Names of the properties that GetNorlaniaProperties reads from an item.
        /// </summary>
        public const String NORLANIA_LOGO_URL = "NorlaniaLogoUrl";
        public const String NORLANIA_INITIAL_EMAIL_SIGNATURE = "NorlaniaInitialEmailSignature";

        /// <summary>
        /// Instances carry only a name and a string value. The property set GUID is the shared
        /// constant above, not stored per instance.
        /// </summary>
        private String m_name;
        private String m_value;

        public String name { get { return m_name; } set { m_name = value; } }
        public String value { get { return m_value; } set { m_value = value; } }
    }
}
