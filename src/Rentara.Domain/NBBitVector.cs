/*
 * Stores an unbounded set of integer flags as a growable list of 64-bit words, with bit n in word
 * n/64 at position n%64. An enableAll default decides what bits past the stored words read as and
 * what new words are filled with. The indexer grows the list on demand, so even a read can
 * lengthen it. The set operations combine words pairwise and use the shorter side's enableAll for
 * the tail only the longer side holds. Contents round-trip through Base64 bytes, pairs of 32-bit
 * halves, index lists for binary serialization and Int32 elements for XML.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using vectortype = System.UInt64;

namespace Rentara.Domain
{
	[Serializable]
	public class NBBitVector : ISerializable, IXmlSerializable
	{
		#region [ Local Members ]
		/// <summary>
		/// Word 0 holds bits 0 to 63, word 1 holds bits 64 to 127, and so on; the public
		/// constructors start the list with one word.
		/// </summary>
		private List<vectortype>	vectors = new List<vectortype>();
		/// <summary>
		/// When true, words added later start as all ones, so bits past the stored words read as
		/// selected.
		/// </summary>
		private bool				enableAll = false;
		#endregion
		
		#region [ Properties ]
		public bool this[int index]
		{
			get 
			{
				// Negative indexes skip the lookup and read as the enableAll default.
				bool selected = enableAll ? true : false;
				if (index >= 0)
				{
					int i = index / (sizeof(vectortype) * 8);
					index = index % (sizeof(vectortype) * 8);
					while (i >= vectors.Count) vectors.Add(enableAll ? vectortype.MaxValue : (vectortype)0x00000000);
					vectortype v = vectors[i];
					if (index > -1 && index < 64)
						selected = (v & ((vectortype)1 << index)) != 0x00000000;
				}
				return selected;
			}
			set 
			{ 
				// if index is less than 0, that's bad bad news, so get the hel outta here.
				if (index < 0) return;

				int i = index / (8 * 8);			// i is the qword array offset (determine which qword the field it's in)
				index = index % (8 * 8);			// index is modulus 64, the resulting value is the bit within the selected qword

				while (i >= vectors.Count) vectors.Add(enableAll ? vectortype.MaxValue : (vectortype)0x00000000);

				vectortype v = vectors[i];
				if (index > -1 && index < 64)
				{
					if (value)	v = v | (vectortype)0x00000001 << index;
					else		v = v & ~((vectortype)0x00000001 << index);
				}
				// The changed copy is written back because List indexing returns the ulong by
				// value.
				vectors[i] = v;
			}
		}

		/// <summary>
		/// Gets the vector bitset.
		/// </summary>
		public vectortype[] Vectors
		{
			// Returns a copy, so changing the array leaves the vector unchanged.
			get { return vectors.ToArray(); }
		}

		public bool IsEnableAll
		{
			get { return enableAll; }
		}
		#endregion

		#region [ Constructors ]
		public NBBitVector() : this(false) { }

		public NBBitVector(bool enableAll)
		{
			this.enableAll = enableAll;
			// The unchecked cast of -1 yields a word with all 64 bits set.
			vectors.Add(enableAll ? unchecked((vectortype)(-1)) : (vectortype)0);
		}
		#endregion

		#region [ BitField Load/Store Methods ]
		/// <summary>
		/// Replaces the stored words with bytes read little-endian, eight per word; a null or empty
		/// string leaves the vector as it was.
		/// </summary>
		public NBBitVector LoadFromBase64String(string s)
		{
			if (!string.IsNullOrEmpty(s))
			{
				byte[] bytes = Convert.FromBase64String(s);
				vectortype vector = (vectortype)0;
				int pos = 0;

				vectors.Clear();

				foreach (byte b in bytes)
				{
					vectortype vbyte = (vectortype)b;
					// Byte number pos of the current group lands at bits 8*pos; e.g. bytes 01 02
					// give the word 0x0201.
					vector |= (vbyte << (8 * pos));
					pos++;

					if (pos == 8)
					{
						pos = 0;
						vectors.Add(vector);
						vector = (vectortype)0;
					}
				}
				
				// A trailing group of fewer than eight bytes becomes a final word with its upper
				// bytes zero, so 3 bytes give one word.
				if (pos != 0)
					vectors.Add(vector);
				
			}
			return this;
		}

		/// <summary>
		/// Writes each word as eight bytes, lowest byte first, which is the inverse of
		/// LoadFromBase64String; enableAll is not encoded.
		/// </summary>
		public string GetBase64String()
		{
			byte[] bytes = new byte[vectors.Count * 8];

			int i = 0;
			foreach ( vectortype l in vectors)
			{
				vectortype v = l;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
				v >>= 8;
				bytes[i++] = (byte)(v & 0xFF);
			}

			return Convert.ToBase64String(bytes);
		}
		#endregion

		#region [ Empty Checks ]
		/// <summary>
		/// Clears all flags
		/// </summary>
		/// <returns></returns>
		public NBBitVector Clear()
		{
			// Only the stored words are zeroed and enableAll is kept, so bits past them still read
			// as true when it is set.
			for (int i = 0; i < vectors.Count; i++) 
				vectors[i] = 0;
			return this;
		}

		/// <summary>
		/// Sets all flags to true
		/// </summary>
		/// <returns></returns>
		public NBBitVector EnableAll()
		{
			// Setting the flag makes later-grown words all ones as well as filling the current
			// ones.
			enableAll = true;
			for (int i = 0; i < vectors.Count; i++) 
				vectors[i] = unchecked(0xFFFFFFFFFFFFFFFF);
			return this;
		}

		public NBBitVector DisabledAll()
		{
			enableAll = false;
			for (int i = 0; i < vectors.Count; i++) 
				vectors[i] = unchecked(0x0000000000000000);
			return this;
		}

		public bool IsEmpty()
		{
			// With enableAll set, the vector never counts as empty, even if every stored word is
			// zero, because bits past them read as true.
			if (!enableAll)
			{
				for (int i = 0; i < vectors.Count; i++) 
				{
					if (vectors[i] != 0)
						return false;
				}
				return true;
			}
			return false;
		}
		#endregion

		#region [ Count/findmethods ]
		/// <summary>
		/// Goes through the indexer for bits 0 to count-1, so it sees enableAll defaults and may
		/// grow the list to cover count.
		/// </summary>
		public int SelectedCount(int count)
		{
			int c = 0;
			for (int i = 0; i < count; i++)
				if (this[i])
					c++;
			return c;
		}

		/// <summary>
		/// Counts only the bits in stored words and skips zero words; ones implied by enableAll
		/// past the end are not counted.
		/// </summary>
		public int GetSetBitCount()
		{
			int count = 0;

			foreach (vectortype v in vectors)
				if (v != 0)
					count += NumberOfSetBits(v);

			return count;
		}

		public bool AtLeastOneInRange(int from, int to)
		{
			bool oneSelected = false;

			// Both ends are inclusive; e.g. from 3 to 3 tests only bit 3.
			for (int index = from; index <= to; index++)
				if (this[index])
				{
					oneSelected = true;
					break;
				}

			return oneSelected;
		}

		public bool AtLeastOne(params int[] values)
		{
			bool oneSelected = false;
			
			foreach (int index in values)
				if (this[index])
				{
					oneSelected = true;
					break;
				}

			return oneSelected;
		}

		public bool AtLeastOne(NBBitVector values)
		{
			bool oneSelected = false;

			// Only the words both vectors hold are ANDed, and neither side's enableAll is
			// consulted here.
			int x = Math.Min(vectors.Count, values.vectors.Count);
			for (int i = 0; i < x; i++)
			{
				if ((this.vectors[i] & values.vectors[i]) > (vectortype)(0x00000000))
				{
					oneSelected = true;
					break;
				}
			}

			return oneSelected;
		}

		public NBBitVector Union(NBBitVector values)
		{
			// The result's default is set when either input's default is set.
			NBBitVector vector = new NBBitVector(this.enableAll || values.enableAll);
			int x = Math.Min(vectors.Count, values.vectors.Count);

			vector.vectors.Clear();

			for (int i = 0; i < x; i++)
				vector.vectors.Add(this.vectors[i] | values.vectors[i]);

			// remains is the longer list; the ternary picks the other, shorter side's flag to
			// decide whether each tail word becomes all ones or is copied.
			List<vectortype> remains = this.vectors.Count > values.vectors.Count ? this.vectors : values.vectors;
			for (int i = x; i < remains.Count; i++) 
				vector.vectors.Add((remains == this.vectors ? values.enableAll : this.enableAll) ? vectortype.MaxValue : remains[i]);	// the shorter one enables all beyond its words

			return vector;
		}
		public NBBitVector Intersection(NBBitVector values)
		{
			// The result's default is set only when both inputs' defaults are set.
			NBBitVector vector = new NBBitVector(this.enableAll && values.enableAll);
			int x = Math.Min(vectors.Count, values.vectors.Count);

			vector.vectors.Clear();

			for (int i = 0; i < x; i++) 
				vector.vectors.Add(this.vectors[i] & values.vectors[i]);

			// Past the shorter length, the longer side's words survive only where the shorter side
			// defaults to all ones; otherwise the result simply ends and its missing words read as
			// zero.
			if (this.enableAll && this.vectors.Count < values.vectors.Count)
			{
				for (int i = this.vectors.Count; i < values.vectors.Count; i++)
					vector.vectors.Add(values.vectors[i]);
			}

			if (values.enableAll && this.vectors.Count > values.vectors.Count)
			{
				for (int i = values.vectors.Count; i < this.vectors.Count; i++)
					vector.vectors.Add(this.vectors[i]);
			}

			return vector;
		}

		public NBBitVector SymmetricDifference(NBBitVector values)
		{
			NBBitVector vector = new NBBitVector(this.enableAll || values.enableAll);
			int x = Math.Min(vectors.Count, values.vectors.Count);

			vector.vectors.Clear();

			for (int i = 0; i < x; i++) 
				vector.vectors.Add(this.vectors[i] ^ values.vectors[i]);

			// v stands for the shorter side's implied word: all ones flips the longer side's tail,
			// and zero copies it unchanged.
			vectortype v = 0x00000000;
			List<vectortype> remains;
			if (this.vectors.Count > values.vectors.Count)
			{
				remains = this.vectors;
				if (values.enableAll)
					v = 0xFFFFFFFFFFFFFFFF;
			}
			else
			{
				remains = values.vectors;
				if (this.enableAll)
					v = 0xFFFFFFFFFFFFFFFF;
			}

			for (int i = x; i < remains.Count; i++) 
				vector.vectors.Add(remains[i] ^ v);
			return vector;
		}

		public int[] GetIntArray()
		{
			List<int> li = new List<int>();
			int i = 0;
			foreach (vectortype v in this.vectors)
			{
				// Zero words are skipped and the others are scanned bit by bit through the
				// indexer, giving indexes in ascending order; e.g. word 1 equal to 5 yields 64 and
				// 66.
				if (v > (vectortype)0)
				{
					for (int j = i; j < i+64; j++)
						if (this[j]) li.Add(j);
				}
				i += 64;
			}
			return li.ToArray();
		}
		#endregion

		#region [ Serializers ]
		public string ToJavaScriptLoader()
		{
			System.Text.StringBuilder output = new System.Text.StringBuilder();
			
			if (vectors.Count > 0)
			{
				// Each word becomes two 8-digit hex values, low half first; e.g. the word
				// 0x0000000500000003 writes 0x00000003,0x00000005.
				output.AppendFormat("0x{0:X8},0x{1:X8}", (vectors[0] & 0x00000000FFFFFFFF), (vectors[0] & 0xFFFFFFFF00000000) >> 32);

				for (int i = 1; i < vectors.Count; i++)
				{
					output.AppendFormat(",0x{0:X8},0x{1:X8}", (vectors[i] & 0x00000000FFFFFFFF), (vectors[i] & 0xFFFFFFFF00000000) >> 32);
				}
			}
			
			return output.ToString();
		}

		/// <summary>
		/// Parallel bit count: bits are summed in pairs, then nibbles, then bytes, all in place,
		/// and the multiply adds every byte count into the top byte, which the shift by 56
		/// extracts.
		/// </summary>
		static int NumberOfSetBits(vectortype i)
		{
		    i = i - ((i >> 1) & 0x5555555555555555UL);
		    i = (i & 0x3333333333333333UL) + ((i >> 2) & 0x3333333333333333UL);
		    return (int)(unchecked(((i + (i >> 4)) & 0x0F0F0F0F0F0F0F0FUL) * (vectortype)0x0101010101010101) >> 56);
		}
		#endregion

		#region [ ISerializable ]
		/// <summary>
		/// Reads 32-bit values in pairs, low half first, into 64-bit words, replacing the stored
		/// words and keeping enableAll; this matches the order ToJavaScriptLoader writes.
		/// </summary>
		public NBBitVector LoadFrom32BitVectors(IEnumerable<uint> vectors)
		{
			this.vectors.Clear();
			bool high = true;

			foreach (uint u in vectors)
			{
				ulong ul = (ulong)u;
				if (high)
				{
					// A new word starts with its high half set when enableAll is on, so an odd
					// count leaves a last word such as 0xFFFFFFFF00000007 from the single value 7.
					this.vectors.Add((enableAll ? unchecked((ulong)(-1L << 32)) : (ulong)0L) | ul);
				}
				else
				{
					// The second value of a pair replaces the high half of the word just added.
					this.vectors[this.vectors.Count-1] = (this.vectors[this.vectors.Count-1] & 0x00000000ffffffff) | (ul << 32);
				}
				high = !high;
			}

			return this;
		}

		/// <summary>
		/// First expects EnableAll plus a list of set indexes, as GetObjectData writes. If reading
		/// those throws, it falls back to enableAll plus 32-bit halves. This constructor adds no
		/// initial word, so the list grows only through the indexer or LoadFrom32BitVectors.
		/// </summary>
		private NBBitVector(SerializationInfo info, StreamingContext ctxt) 
		{
            // First Try it as an int store
            try
            {
                enableAll = info.GetBoolean("EnableAll");

                int[] indexes = info.GetValue("Values", typeof(int[])) as int[];
                if (indexes != null)
                {
                    if (indexes.Length > 0)
                    {
                        foreach(int i in indexes)
                        {
                            // Each index goes through the indexer setter, so negative values are
                            // ignored and words are added as needed.
                            this[i] = true;
                        }
                    }
                }
            }
            catch
            {
                enableAll = info.GetBoolean("enableAll");

                uint[] vectors = info.GetValue("vectors", typeof(uint[])) as uint[];
                if (vectors != null)
                {
                    if (vectors.Length > 0)
                    {
                        // Reformat
                        LoadFrom32BitVectors(vectors);
                    }
                }
            }
		}
		
		[SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only enableAll and the set indexes are stored; the word count and zero words are
			// not, and bits implied by enableAll past the stored words are not listed.
			info.AddValue("EnableAll", enableAll);
			info.AddValue("Values", GetIntArray());
		}
		#endregion

		#region [ IXmlSerializable ]
		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader) 
		{
			if (reader.MoveToContent() == XmlNodeType.Element)
			{
				// The EnableAll attribute must be present and parse as a boolean, or bool.Parse
				// throws.
				this.enableAll = bool.Parse(reader["EnableAll"]);

				if (reader.ReadToDescendant("Int32"))
				{
					while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Int32")
					{
						// ReadElementContentAsInt moves past the element, so the loop continues
						// with the next sibling.
						this[reader.ReadElementContentAsInt()] = true;
					}
				}
				else if (this.enableAll)
					vectors[0] = vectortype.MaxValue;	// all bits were enabled, so none was written

				reader.Read();
			}
		}
			
		public void WriteXml(XmlWriter writer) 
		{
			// Written as True or False, both of which bool.Parse in ReadXml accepts.
			writer.WriteAttributeString("EnableAll", enableAll.ToString());

			// When enableAll is on and every stored word is all ones, only the attribute is
			// written. ReadXml then restores word 0 alone, and the missing words still read as set
			// through the default.
			if (this.enableAll)
			{
				bool enabled = true;
				foreach (vectortype vt in this.vectors)
					if (vt != vectortype.MaxValue) { enabled = false; break; }
				
				if (enabled) return;
			}

			foreach (int i in GetIntArray())
			{
				writer.WriteElementString("Int32", i.ToString());
			}
		}
		#endregion
	}
}
