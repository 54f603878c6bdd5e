/*
 * Describes one database column as read from a schema: OLE DB type code, working type name,
 * length, key, identity, nullability and default. GetDifference compares two such descriptions,
 * treating this instance as the target and its argument as the source. It fills an
 * NBDbColumnCompareResult with one Equal, MinorDifferences or Alterd flag per property plus an
 * overall Result.
 */
using System;
using System.Data.OleDb;

namespace RALRITIA.Common.Domain
{
    [Serializable()]
    public class NBDbColumn
    {
        private int m_id = -1;
        private string m_name = "";
        private int m_dbTypeID = 0;
        private int m_workingTypeID = 0;
        private string m_workingTypeName = "";
        private int m_length = 0;
        private bool m_isLong = false;
        private bool m_isKey = false;
        private bool m_isIdentity = false;
        private bool m_isNullable = true;
        /// <summary>
        /// Null, not empty, means no default; GetDifference and the script builders test for null.
        /// </summary>
        private string m_defaultValue = null;

        #region Properties

        public int ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public int DbTypeID
        {
            get { return m_dbTypeID; }
            set { m_dbTypeID = value; }
        }

        public OleDbType DbType
        {
            // A plain cast of the stored code; a value outside OleDbType still casts and simply
            // matches no named member.
            get { return (OleDbType)this.m_dbTypeID; }
        }

        public int WorkingTypeID
        {
            get { return m_workingTypeID; }
            set { m_workingTypeID = value; }
        }

        public string WorkingTypeName
        {
            get { return m_workingTypeName; }
            set { m_workingTypeName = value; }
        }

        public int Length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        public bool IsLong
        {
            get { return m_isLong; }
            set { m_isLong = value; }
        }

        public bool IsKey
        {
            get { return m_isKey; }
            set { m_isKey = value; }
        }

        public bool IsIdentity
        {
            get { return m_isIdentity; }
            set { m_isIdentity = value; }
        }

        public bool IsNullable
        {
            get { return m_isNullable; }
            set { m_isNullable = value; }
        }

        public string DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        /// <summary>
        /// Covers the six OLE DB character codes, fixed and variable, narrow and wide, including
        /// the long variants.
        /// </summary>
        public bool IsStringType
        {
            get { return (this.DbType == OleDbType.Char
                || this.DbType == OleDbType.LongVarChar
                || this.DbType == OleDbType.LongVarWChar
                || this.DbType == OleDbType.VarChar
                || this.DbType == OleDbType.VarWChar
                || this.DbType == OleDbType.WChar);
            }
        }

        #endregion Properties


        #region Methods

        /// <summary>
        /// Checks each property in a fixed order. A later Alterd overwrites Result, and the length
        /// step avoids lowering an earlier Alterd. The argument must not be null, since its members
        /// are read without a check.
        /// </summary>
        public NBDbColumnCompareResult GetDifference(NBDbColumn column)
        {
            NBDbColumnCompareResult result = new NBDbColumnCompareResult() { From = column, To = this, Name = this.Name };

            // An ID change alone counts only as a minor difference.
            if (this.ID != column.ID)
            {
                result.ID = NBColumnCompareResultType.MinorDifferences;
                result.Result = NBColumnCompareResultType.MinorDifferences;
            }

            // A type code change is minor when the working names match ignoring case, except Char
            // to WChar or VarChar to VarWChar, or when it is an Integer/Numeric swap. Minor here
            // sets only the DbTypeID flag, not Result. Example: Char to WChar with equal working
            // names is Alterd.
            if (this.DbTypeID != column.DbTypeID)
            {
                if ((string.Compare(this.WorkingTypeName, column.WorkingTypeName, true) == 0
                    && !((this.DbType == OleDbType.WChar && column.DbType == OleDbType.Char)
                    || (this.DbType == OleDbType.VarWChar && column.DbType == OleDbType.VarChar)))
                    || (this.DbType == OleDbType.Integer && column.DbType == OleDbType.Numeric)
                    || (this.DbType == OleDbType.Numeric && column.DbType == OleDbType.Integer))
                {
                    result.DbTypeID = NBColumnCompareResultType.MinorDifferences;
                }
                else
                {
                    result.Result = result.DbTypeID = NBColumnCompareResultType.Alterd;
                }
            }

            // Compared case-sensitively, unlike the check above, and again excused for an
            // Integer/Numeric swap.
            if (this.WorkingTypeName != column.WorkingTypeName
                && !((this.DbType == OleDbType.Integer && column.DbType == OleDbType.Numeric)
                || (this.DbType == OleDbType.Numeric && column.DbType == OleDbType.Integer)))
            {
                result.Result = result.WorkingTypeName = NBColumnCompareResultType.Alterd;
            }

            // Length counts only when the target is a character type. It is Alterd only when the
            // source is not long and the target is at least two longer. Example: 50 to 100 is
            // Alterd; 100 to 50, 50 to 51 or a long source stays minor.
            if (this.Length != column.Length)
            {
                if (this.DbType == OleDbType.Char || this.DbType == OleDbType.LongVarChar 
                    || this.DbType == OleDbType.LongVarWChar || this.DbType == OleDbType.VarChar
                    || this.DbType == OleDbType.VarWChar || this.DbType == OleDbType.WChar)
                {
                    result.Length = NBColumnCompareResultType.MinorDifferences;

                    if (this.IsLong && column.IsLong)
                    {
                        result.Length = NBColumnCompareResultType.MinorDifferences;
                    }
                    else
                    {
                        if (Math.Abs(this.Length - column.Length) > 1 && (this.Length > column.Length && !column.IsLong))
                            result.Length = NBColumnCompareResultType.Alterd;
                    }

                    // Result takes the length outcome unless already Alterd, so a minor length
                    // change can lift Equal to MinorDifferences.
                    if (result.Result != NBColumnCompareResultType.Alterd)
                        result.Result = result.Length;
                }
            }

            if (this.IsKey != column.IsKey)
                result.Result = result.IsKey = NBColumnCompareResultType.Alterd;

            if (this.IsIdentity != column.IsIdentity)
                result.Result = result.IsIdentity = NBColumnCompareResultType.Alterd;

            // Only a change to long is flagged; a change from long to not long passes here.
            if (this.IsLong && !column.IsLong)
                result.Result = result.IsLong = NBColumnCompareResultType.Alterd;

            if (this.IsNullable != column.IsNullable)
                result.Result = result.IsNullable = NBColumnCompareResultType.Alterd;

            // Compared ignoring case; two nulls count as equal, while null against any string,
            // even an empty one, differs.
            if (string.Compare(this.DefaultValue, column.DefaultValue, true) != 0)
                result.Result = result.DefaultValue = NBColumnCompareResultType.Alterd;

            return result;
        }

        #endregion Methods
    }
}
