/*
 * Keeps a list of files that rejects names already present, ignoring case. A private dictionary
 * keyed by the lower-cased filename mirrors the list and serves lookups.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;

namespace RALRITIA.Common.Domain
{
	[Serializable]
	public class NBFileList: List<NBFile>
	{
		private Dictionary<string, NBFile> index = new Dictionary<string, NBFile>();

		#region Methods

		/// <summary>
		/// The first file with a given name wins, and later ones with the same name are dropped
		/// silently. List&lt;T&gt;.Add is not virtual, so this check only runs when the call is
		/// made through an NBFileList reference. A null Filename throws here.
		/// </summary>
		public void Add(NBFile file)
		{
			var key = file.Filename.ToLower();

			if (!index.ContainsKey(key))
			{
				base.Add(file);
				index.Add(key, file);
			}
		}

		public void AddRange(IEnumerable<NBFile> files)
		{
			foreach (var file in files)
				this.Add(file);
		}

		public NBFile GetFile(string filename)
		{
			NBFile result = null;

			// With an empty index, for example when the items arrived without going through this
			// Add, lookup falls back to a case-insensitive linear scan that returns the first
			// match or null.
			if (index.Count > 0)
				index.TryGetValue(filename.ToLower(), out result);
			else
			{
				foreach (NBFile f in this)
					if (String.Compare(f.Filename, filename, true) == 0)
					{
						result = f;
						break;
					}
			}

			return result;
		}

		#endregion

	}
}
