using System;

namespace Rentara.Domain.Data
{
	/// <summary>
	/// Represents a parsed data file.
	/// </summary>
	[Serializable()]
	public class NBDataFile
	{
		#region Private Declarations

		private string m_fileName = "";
		/// <summary>
		/// False until set; nothing here ties it to ParseException.
		/// </summary>
		private bool m_success;
		private NBDataFileParseException m_parseException = null;

		private System.Collections.Generic.List<string> m_columnNames = null;
		private NBDataRowList m_rows = null;
		#endregion

		#region Public Accessors
		/// <summary>
		/// Get/Set the filename
		/// </summary>
		public string FileName
		{
			get { return m_fileName; }
			set { m_fileName = value; }
		}

		/// <summary>
		/// Boolean flag that this file has been parsed correctly
		/// </summary>
		public bool Success
		{
			get { return m_success; }
			set { m_success = value; }
		}

		/// <summary>
		/// Parsing error found in this file
		/// </summary>
		public NBDataFileParseException ParseException
		{
			get { return m_parseException; }
			set { m_parseException = value; }
		}

		/// <summary>
		/// Collection of column names as they should be in the final
		/// parsed file.
		/// </summary>
		public System.Collections.Generic.List<string> ColumnNames
		{
			get
			{
				// Created on first read so this never returns null; after setting null, the next
				// read yields a new empty list.
				if (m_columnNames == null)
					m_columnNames =
						new System.Collections.Generic.
							List<string>();
				return m_columnNames;
			}
			set { m_columnNames = value; }
		}

		/// <summary>
		/// Maintain a collection of the rows in the parsed file.
		/// </summary>
		public NBDataRowList Rows
		{
			get
			{
				// Same lazy rule: a null field becomes an empty row list when read.
				if (m_rows == null) m_rows = new NBDataRowList();
				return m_rows;
			}
			set { m_rows = value; }
		}

		#endregion
	}
}
