/*
 * A serializable list of NBUser that adds no members.
 */
using System;
using System.Collections.Generic;

namespace Rentara.Domain
{
	[Serializable]
	public class NBUserList : List<NBUser>
	{
	}
}
