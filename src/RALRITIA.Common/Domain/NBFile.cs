/*
 * Describes one file by name, size, last-change text, checksum and a comparison state that starts
 * as New. It is marked serializable for binary formatting. For XML, every property except
 * LastChanged is written as an attribute, while LastChanged follows the serializer's default and
 * becomes a child element.
 */
using System;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	public class NBFile
	{
		#region Fields

		private string m_filename = "";
		private long m_size = 0;
		private string m_lastChanged = "";
		private string m_checksum = "";
		private NBFileCompare m_state = NBFileCompare.New;

		#endregion
		#region Properties

		[XmlAttribute]
		public string Filename
		{
			get { return m_filename; }
			set { m_filename = value; }
		}

		[XmlAttribute]
		public long Size
		{
			get { return m_size; }
			set { m_size = value; }
		}

		public string LastChanged
		{
			get { return m_lastChanged; }
			set { m_lastChanged = value; }
		}

		[XmlAttribute]
		public string Checksum
		{
			get { return m_checksum; }
			set { m_checksum = value; }
		}

		[XmlAttribute]
		public NBFileCompare State
		{
			get { return m_state; }
			set { m_state = value; }
		}

		#endregion
	}
}
