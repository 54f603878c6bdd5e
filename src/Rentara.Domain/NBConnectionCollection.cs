/*
 * Holds a serializable list of NBConnection objects for a class deriving from
 * NBSerializeableObject.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Rentara.Domain
{
	/// <summary>
	/// Summary description for NBConnectionCollection.
	/// </summary>
	[Serializable]
	public class NBConnectionCollection : NBSerializeableObject<NBConnectionCollection>
	{
		private List<NBConnection> m_connections = null;
		public  List<NBConnection> Connections
		{
			get
			{
				// Created on first read, so the getter never returns null; assigning null here
				// makes the next read yield a fresh empty list.
				if (m_connections == null) m_connections = new List<NBConnection>();
				return m_connections;
			}
			set
			{
				m_connections = value;
			}
		}
	}
}
