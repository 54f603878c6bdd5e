/*
 * Holds per-file status records: a filename, a comparison state that starts as New, and a checksum
 * that starts empty. The collection adds nothing to List<NBFileStatus> beyond being marked
 * serializable.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	public class NBFileStatus
	{
		#region Fields

		private string m_filename;
		private NBFileCompare m_state = NBFileCompare.New;
		private string m_checksum = "";

		#endregion
		#region Properties

		public string Filename
		{
			get { return m_filename; }
			set { m_filename = value; }
		}

		public NBFileCompare State
		{
			get { return m_state; }
			set { m_state = value; }
		}

		public string Checksum
		{
			get { return m_checksum; }
			set { m_checksum = value; }
		}

		#endregion
	}

	[Serializable]
	public class NBFileStatusCollection: List<NBFileStatus>
	{
	}
}
