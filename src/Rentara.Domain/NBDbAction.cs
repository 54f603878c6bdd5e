/*
 * Serializable record of one database action: its id, user id, optional date, integer action code
 * and a lazily created bag of named string properties.
 */
using System;
using System.Collections.Specialized;

namespace Rentara.Domain
{
	/// <summary>
	/// Summary description for NBDbAction.
	/// </summary>
	[Serializable]
	public class NBDbAction
	{
		/// <summary>
		/// Both ids start at -1 until assigned.
		/// </summary>
		private int						m_id				= -1;
		private int						m_userID			= -1;
		/// <summary>
		/// Nullable, so an action may carry no date.
		/// </summary>
		private DateTime?				m_actionDate		= null;
		private int						m_action			= 0;
		private NameValueCollection		m_properties		= null;

		public int						ID					{ set { m_id				= value; }	get { return m_id; } }
		public int						UserID				{ set { m_userID			= value; }	get { return m_userID; } }
		public DateTime?				ActionDate			{ set { m_actionDate		= value; }	get { return m_actionDate; } }
		public int						Action				{ set { m_action			= value; }	get { return m_action; } }
		/// <summary>
		/// Never returns null: it creates an empty collection on first read, and assigning null
		/// makes the next read create a new one.
		/// </summary>
		public NameValueCollection		Properties			{ set { m_properties		= value; }	get { if (m_properties == null) m_properties = new NameValueCollection(); return m_properties; } }
	}
}
