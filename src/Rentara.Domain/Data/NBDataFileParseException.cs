using System;
using System.Runtime.Serialization;

namespace Rentara.Domain.Data
{
	/// <summary>
	/// The error found while parsing a data file.
	/// </summary>
	[Serializable()]
	public class NBDataFileParseException : Exception
	{
		public NBDataFileParseException(string message)
			: base(message)
		{
		}

		/// <summary>
		/// Deserialization constructor, which a [Serializable] exception needs to be rebuilt.
		/// </summary>
		protected NBDataFileParseException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}
	}
}
