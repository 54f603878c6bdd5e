/*
 * Holds table contents to be written during install: column names, key columns, an update
 * condition and rows of untyped values. The same object can be XML-serialized or saved and loaded
 * as a binary file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	[XmlRoot("table")]
	public class NBTableData
	{
		#region Fields

		private string m_name = "";
		private bool m_allowUpdate = false;
		private int m_flags = 0;
		private List<string> m_columnNames = null;
		private List<string> m_keyColumns = null;
		private string m_updateWhere = "";
		private List<NBTableDataRow> m_rows = null;

		#endregion
		#region Properties

		[XmlAttribute]
		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		[XmlAttribute]
		public bool AllowUpdate
		{
			get { return m_allowUpdate; }
			set { m_allowUpdate = value; }
		}

		[XmlAttribute]
		public int Flags
		{
			get { return m_flags; }
			set { m_flags = value; }
		}

		/// <summary>
		/// Bit 1 of Flags, so Flags 3 sets both this and ClearBeforeInstall.
		/// </summary>
		[XmlIgnore]
		public bool OnlyOnCleanInstall
		{
			get { return (m_flags & 1) == 1; }
		}

		/// <summary>
		/// Bit 2 of Flags.
		/// </summary>
		[XmlIgnore]
		public bool ClearBeforeInstall
		{
			get { return (m_flags & 2) == 2; }
		}

		/// <summary>
		/// The collection getters create an empty list on first read, so they never return null
		/// unless set to null.
		/// </summary>
		[XmlArrayItem("col")]
		public List<string> ColumnNames
		{
			get
			{
				if (m_columnNames == null)
					m_columnNames = new List<string>();

				return m_columnNames;
			}
			set { m_columnNames = value; }
		}

		[XmlArrayItem("key")]
		public List<string> KeyColumns
		{
			get
			{
				if (m_keyColumns == null)
					m_keyColumns = new List<string>();

				return m_keyColumns;
			}
			set { m_keyColumns = value; }
		}

		[XmlAttribute]
		public string UpdateWhere
		{
			get { return m_updateWhere; }
			set { m_updateWhere = value; }
		}

		[XmlArrayItem("r")]
		public List<NBTableDataRow> Rows
		{
			get
			{
				if (m_rows == null)
					m_rows = new List<NBTableDataRow>();

				return m_rows;
			}
			set { m_rows = value; }
		}

		#endregion

		/// <summary>
		/// The StreamWriter only supplies its underlying stream, and the formatter writes binary
		/// directly to it.
		/// </summary>
		public void SaveToFile(string filename)
		{
			var fmt = new BinaryFormatter();
			var sw = new StreamWriter(filename);

			using (sw)
			{
				fmt.Serialize(sw.BaseStream, this);
				sw.Flush();
				sw.Close();
			}
		}

		/// <summary>
		/// Deserializes through the NBCommonBinder type binder and rewinds the stream to the start
		/// first.
		/// </summary>
		public static NBTableData LoadFromFile(string filename)
		{
			NBTableData data = null;
			var fmt = new BinaryFormatter { Binder = new NBCommonBinder() };
			var sr = new System.IO.StreamReader(filename);

			using (sr)
			{
				sr.BaseStream.Position = 0;
				data = (NBTableData)fmt.Deserialize(sr.BaseStream);
				sr.Close();
			}

			return data;
		}
	}

	/// <summary>
	/// One row whose Columns hold values in the same order as the table's ColumnNames.
	/// </summary>
	[Serializable]
	[XmlRoot("r")]
	public class NBTableDataRow
	{
		private List<object> m_columns = null;

		[XmlArrayItem("d")]
		public List<object> Columns
		{
			get
			{
				if (m_columns == null)
					m_columns = new List<object>();

				return m_columns;
			}
			set { m_columns = value; }
		}
	}
}
