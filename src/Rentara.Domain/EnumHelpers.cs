/*
 * Sets, clears or toggles flag bits on an enum value by boxing it to its 64-bit or 32-bit
 * underlying integer, combining the bits, and boxing the result back.
 */
using System;

namespace Rentara.Domain
{
	internal static class EnumHelpers
	{
		public static T Add<T>(this T type, T value) where T : struct, IConvertible
		{
			// Any failure, such as a non-enum T or a byte-sized enum that cannot unbox to int, is
			// swallowed and the value comes back unchanged.
			try
			{
				if (System.Runtime.InteropServices.Marshal.SizeOf(System.Enum.GetUnderlyingType(typeof(T))) == 8)
				{
					type = (T)(object)((long)(object)type | (long)(object)value);
				}
				else
				{
					type = (T)(object)((int)(object)type | (int)(object)value);
				}
			}
			catch
			{
			}

			return type;
		}

		public static T Remove<T>(this T type, T value) where T : struct, IConvertible
		{
			try
			{
				if (System.Runtime.InteropServices.Marshal.SizeOf(System.Enum.GetUnderlyingType(typeof(T))) == 8)
				{
					type = (T)(object)((long)(object)type & ~(long)(object)value);
				}
				else
				{
					type = (T)(object)((int)(object)type & ~(int)(object)value);
				}
			}
			catch
			{
			}

			return type;
		}

		public static T Toggle<T>(this T type, T value, bool add) where T : struct, IConvertible
		{
			return add ? Add(type, value) : Remove(type, value);
		}
	}
}
