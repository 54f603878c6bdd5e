using System;
using System.Collections.Generic;

namespace Rentara.Domain.Data
{
	/// <summary>
	/// The rows of a parsed data file, a row holding a value for each column.
	/// </summary>
	[Serializable()]
	public class NBDataRowList : List<string[]>
	{
	}
}
