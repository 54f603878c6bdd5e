/*
 * Names four serializable file comparison states: new, updated, unchanged, deleted.
 */
using System;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	public enum NBFileCompare
	{
		New,
		Updated,
		Unchanged,
		Deleted
	}
}
