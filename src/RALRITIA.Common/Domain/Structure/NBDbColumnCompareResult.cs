/*
 * Records the outcome of NBDbColumn.GetDifference for one column: the column name, both compared
 * columns, one NBColumnCompareResultType flag per compared property and an overall Result. Every
 * flag starts as Equal and is only raised by the comparison. The script builder in
 * NBDbTableCompareResult reads To for the target definition and the DefaultValue flag for ACCESS
 * output.
 */
namespace RALRITIA.Common.Domain
{
    public class NBDbColumnCompareResult
    {
        /// <summary>
        /// The overall outcome; GetDifference raises it for most property changes, but a minor
        /// type-code difference leaves it untouched, so check DbTypeID separately.
        /// </summary>
        private NBColumnCompareResultType m_result = NBColumnCompareResultType.Equal;
        private string m_name = "";
        /// <summary>
        /// Source column: the argument that was passed to GetDifference.
        /// </summary>
        private NBDbColumn m_from = null;
        /// <summary>
        /// Target column: the instance GetDifference was called on; altered-column scripts are
        /// built from this one.
        /// </summary>
        private NBDbColumn m_to = null;
        private NBColumnCompareResultType m_id = NBColumnCompareResultType.Equal;
        private NBColumnCompareResultType m_dbTypeID = NBColumnCompareResultType.Equal;
        private NBColumnCompareResultType m_workingTypeName = NBColumnCompareResultType.Equal;
        /// <summary>
        /// Set only for character types; stays Equal for other types even when their lengths
        /// differ.
        /// </summary>
        private NBColumnCompareResultType m_length = NBColumnCompareResultType.Equal;
        /// <summary>
        /// Raised only when the target is long and the source is not.
        /// </summary>
        private NBColumnCompareResultType m_isLong = NBColumnCompareResultType.Equal;
        private NBColumnCompareResultType m_isKey = NBColumnCompareResultType.Equal;
        private NBColumnCompareResultType m_isIdentity = NBColumnCompareResultType.Equal;
        private NBColumnCompareResultType m_isNullable = NBColumnCompareResultType.Equal;
        private NBColumnCompareResultType m_defaultValue = NBColumnCompareResultType.Equal;

        #region Properties

        public NBColumnCompareResultType Result
        {
            get { return m_result; }
            set { m_result = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public NBDbColumn From
        {
            get { return m_from; }
            set { m_from = value; }
        }

        public NBDbColumn To
        {
            get { return m_to; }
            set { m_to = value; }
        }

        public NBColumnCompareResultType ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public NBColumnCompareResultType DbTypeID
        {
            get { return m_dbTypeID; }
            set { m_dbTypeID = value; }
        }

        public NBColumnCompareResultType WorkingTypeName
        {
            get { return m_workingTypeName; }
            set { m_workingTypeName = value; }
        }

        public NBColumnCompareResultType Length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public NBColumnCompareResultType IsLong
        {
            get { return m_isLong; }
            set { m_isLong = value; }
        }

        public NBColumnCompareResultType IsKey
        {
            get { return m_isKey; }
            set { m_isKey = value; }
        }

        public NBColumnCompareResultType IsIdentity
        {
            get { return m_isIdentity; }
            set { m_isIdentity = value; }
        }

        public NBColumnCompareResultType IsNullable
        {
            get { return m_isNullable; }
            set { m_isNullable = value; }
        }

        public NBColumnCompareResultType DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        #endregion Properties
    }
}
