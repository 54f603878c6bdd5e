/*
 * Names serializable database kinds; NBDatabaseManager.GetTables always reports SQL.
 */
using System;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	public enum NBDbTypes
	{
		SQL,
		ACCESS,
		ORACLE
	}
}
