/*
 * Carries installer progress to listeners: titles, status text, a progress value with a flag for
 * showing it, and an error log.
 */
using System;
using System.Text;

namespace RALRITIA.Common.Domain
{
	public class NBInstallerUpdateEventArgs
	{
		#region Properties

		public string Title { get; set; }
		public string SubTitle { get; set; }
		public string Status { get; set; }
		public bool ShowProgress { get; set; }
		public int Progress { get; set; }
		/// <summary>
		/// Created in the constructor, so listeners can append to it without a null check.
		/// </summary>
		public StringBuilder ErrorLog { get; private set; }

		#endregion
		#region Constructors

		public NBInstallerUpdateEventArgs()
		{
			ErrorLog = new StringBuilder();
		}

		#endregion
	}
}
