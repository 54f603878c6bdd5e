/*
 * Holds a decoded license record. The constructor normalises the application code to two
 * characters and splits a packed level byte into a license type and an entitlement level. It also
 * uses today's date to decide whether a timed license has run out. Validity, expiry, type and
 * level are fixed at construction; Dispose only clears the other fields, and CompareTo orders
 * licenses field by field.
 */
using System;

namespace Rentara.Domain
{
    #region NBLicense
    /// <summary>
    /// Stores details of licenses for the Rentara application
    /// </summary>
    public class NBLicense : IDisposable, IComparable
    {
        #region Private variables
        /// <summary>
        /// Starting values describe the blank license from the parameterless constructor: invalid,
        /// expired, a five-day demo at freeware level.
        /// </summary>
        private readonly bool m_isValid = false;
        private readonly bool m_expired = true;
        private DateTime	m_regDate;
        private string m_application = "NB";
        private byte m_version = 0;
        private byte m_subVersion = 0;
        private readonly NBLicenseType m_type = NBLicenseType.Demo5Days;
        private readonly NBLicenseLevel m_level = NBLicenseLevel.Freeware;
        private short m_extraPacks = 0;
        #endregion

        #region Getters and Setters
        public bool IsValid { get { return m_isValid; } }
        public bool Expired { get { return m_expired; } }
        public string Application { get { return m_application; } }
        public DateTime RegDate { get { return m_regDate; } }
        public byte Version { get { return m_version; } }
        public byte SubVersion { get { return m_subVersion; } }
        public NBLicenseType Type { get { return m_type; } }
        public NBLicenseLevel Level { get { return m_level; } }
        public short ExtraPacks { get { return m_extraPacks; } }
        #endregion

        #region IDisposable Members
        /// <summary>
        /// Clears only the mutable fields; IsValid, Expired, Type and Level are read-only and keep
        /// their values after disposal, while ExtraPacks reads -1 afterwards.
        /// </summary>
        public void Dispose()
        {
            m_application = null;
            m_extraPacks = -1;
            m_regDate = DateTime.MinValue;
            m_subVersion = 0;
            m_version = 0;
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Create a blank invalid license
        /// </summary>
        public NBLicense() { }
        /// <summary>
        /// Create a new, valid, license 
        /// </summary>
        /// <param name="app">
        /// Application name (limted to 2 characters, padded with '-')
        /// </param>
        /// <param name="dt">
        /// Registration date
        /// </param>
        /// <param name="version">
        /// Major version
        /// </param>
        /// <param name="subVersion">
        /// Minor version
        /// </param>
        /// <param name="level">
        /// License level, bottom four bits are license type, top four bits are entitlement level
        /// </param>
        /// <param name="extraPacks">
        /// Extra packs bitmask
        /// </param>
        public NBLicense(string app, DateTime dt, byte version, byte subVersion, byte level, short extraPacks)
        {
            // Null or empty gives the default code, longer codes are cut to their first two
            // characters and a single character gets one dash, so "ABCD" becomes "AB" and "X"
            // becomes "X-".
            m_application = app;
            if (String.IsNullOrEmpty(m_application)) m_application = "NB";
            else if (m_application.Length > 2) m_application = m_application.Substring(0, 2);
            else if (m_application.Length < 2) m_application += "-";

            m_regDate = dt;
            m_version = version;
            m_subVersion = subVersion;
            m_extraPacks = extraPacks;
            m_isValid = true;

            // Stays -1 for a registered license, which the check below reads as never expiring.
            int daysToExpire = -1;

            // The low four bits choose the type and trial length; for example 0x23 has low nibble
            // 3, an invoice license running 30 days, while nibbles 5 to 15 leave the license
            // invalid and Expired at its initial true.
            switch( (level & 0x0F) )
            {
                case 0x00:
                    daysToExpire = 5;
                    m_type = NBLicenseType.Demo5Days;
                    break;
                case 0x01:
                    daysToExpire = 30;
                    m_type = NBLicenseType.Demo30Days;
                    break;
                case 0x02:
                    daysToExpire = 5;
                    m_type = NBLicenseType.Invoice5Days;
                    break;
                case 0x03:
                    daysToExpire = 30;
                    m_type = NBLicenseType.Invoice30Days;
                    break;
                case 0x04:
                    m_type = NBLicenseType.Registered;
                    break;
                default:
                    m_isValid = false;
                    break;
            }

            if( m_isValid )
            {
                if( daysToExpire > 0 )
                {
                    // Inclusive on the last day: for a 5-day license the fifth day after
                    // registration still passes and the sixth fails, because today's midnight is
                    // compared with the registration moment plus the days.
                    if( DateTime.Now.Date <= dt.AddDays( daysToExpire ) ) m_expired = false;
                    else
                    {
                        m_expired = true;
                        m_isValid = false;
                    }
                }
                else m_expired = false;
            }

            if( m_isValid )
            {
                try
                {
                    // The high four bits give the entitlement level, so 0x23 yields level value 2;
                    // this runs only for licenses still valid, otherwise Level keeps Freeware.
                    m_level = (NBLicenseLevel)((level & 0xF0) >> 4);
                }
                catch { m_isValid = false; }
            }
        }
        #endregion

        #region IComparable Members
        /// <summary>
        /// Implement IComparable
        /// </summary>
        public int CompareTo(object obj)
        {
            // Any object that is not an NBLicense, including null, sorts as -1.
            int retValue = -1;
            NBLicense license = obj as NBLicense;
            if (license != null)
            {
                // Compares by application code, then registration day ignoring time, then major
                // and minor version, type and extra packs; entitlement level and validity play no
                // part in the order.
                retValue = Application.CompareTo(license.Application);
                if (retValue == 0) retValue = RegDate.Date.CompareTo(license.RegDate.Date);
                if (retValue == 0) retValue = Version - license.Version;
                if (retValue == 0) retValue = SubVersion - license.SubVersion;
                if (retValue == 0) retValue = Type - license.Type;
                if (retValue == 0) retValue = ExtraPacks - license.ExtraPacks;
            }
            return retValue;
        }
        #endregion
    }
    #endregion

}
