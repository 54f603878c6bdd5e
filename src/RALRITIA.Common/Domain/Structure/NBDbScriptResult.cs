/*
 * Holds a script text with a status, a status message and an integer result, all mutable; the
 * strings start empty and Result starts at zero.
 */
namespace RALRITIA.Common.Domain
{
    public class NBDbScriptResult
    {
        private string m_script = "";
        /// <summary>
        /// Has no initializer, so Status starts at the enum's zero value.
        /// </summary>
        private NBDbScriptStatus m_status;
        private string m_statusMessage = "";
        private int m_result = 0;

        #region Properties

        public string Script
        {
            get { return m_script; }
            set { m_script = value; }
        }

        public NBDbScriptStatus Status
        {
            get { return m_status; }
            set { m_status = value; }
        }

        public string StatusMessage
        {
            get { return m_statusMessage; }
            set { m_statusMessage = value; }
        }

        public int Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        #endregion Properties
    }
}
