/*
 * Holds a database description as a list of tables, with a database type that defaults to SQL, a
 * name and a data source. It can be saved and loaded as a binary file through BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	public class NBDbTableCollection: List<NBDbTable>
	{
		#region Fields

		private NBDbTypes m_dbType = NBDbTypes.SQL;
		private string m_name = "";
		private string m_datasource = "";

		#endregion
		#region Properties

		public NBDbTypes DbType
		{
			get { return m_dbType; }
			set { m_dbType = value; }
		}

		public string Name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public string Datasource
		{
			get { return m_datasource; }
			set { m_datasource = value; }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Compares names ignoring case and returns the first match, or null.
		/// </summary>
		public NBDbTable GetTable(string name)
		{
			NBDbTable result = null;

			foreach (NBDbTable table in this)
				if (String.Compare(table.Name, name, true) == 0)
				{
					result = table;
					break;
				}

			return result;
		}

		/// <summary>
		/// Writes binary through the StreamWriter's underlying stream, replacing any existing file.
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
		/// FileMode.Open throws if the file does not exist. Types are resolved through the
		/// NBCommonBinder type binder.
		/// </summary>
		public static NBDbTableCollection LoadFromFile(string filename)
		{
			NBDbTableCollection data = null;
			var fmt = new BinaryFormatter { Binder = new NBCommonBinder() };
			var fs = new FileStream(filename, FileMode.Open);

			using (fs)
			{
				data = (NBDbTableCollection)fmt.Deserialize(fs);
				fs.Close();
			}

			return data;
		}

		#endregion
	}
}
