using System;
using System.IO;		// for StreamReader
using System.Collections;
using System.Collections.Specialized;	// for StringDictionary
using System.Globalization;	// for CultureInfo

using DalleZo.Avalanche;
using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// The <see cref="DalleZo.MultiKitHandlers.SymbolRootMapper"/> class is used to map and unmap symbol roots
	/// using a table configured by the user in a file called rootmap.tab.
	/// </summary>
	public class SymbolRootMapper
	{
		/// <summary>
		/// If this is true then root mapping is in use, else it is not.
		/// The property is true by default.
		/// Set this property to false if you want to bypass root mapping.
		/// </summary>
		public static bool UseRootMapping = true;

		/// <summary>
		/// Path of rootmap.tab, set once in the static constructor from the WinrosIniReader
		/// directory.
		/// </summary>
		private static string ourRootMappingFileName = null;
		/// <summary>
		/// Write time of the table in use. MinValue means nothing is loaded yet, so any existing
		/// file counts as newer.
		/// </summary>
		private static DateTime ourLoadedRootMappingFileTime = DateTime.MinValue;
		/// <summary>
		/// StringDictionary keys are case-insensitive and stored in lower case. A reload replaces
		/// the whole dictionary rather than editing this one.
		/// </summary>
		private static StringDictionary ourRootMappings = new StringDictionary();

		static SymbolRootMapper()
		{
			ourRootMappingFileName = Path.Combine(WinrosIniReader.FilePath, "rootmap.tab");
			updateRootMapping();
		}

		/// <summary>
		/// Returns true if the root is to be mapped into another one, else false.
		/// The root is assumed to be in canonical representation,
		/// i.e. uppercase, without the !, \ and $ characters and without the _ at the end.
		/// Example of a canonical root: IBM1.
		/// </summary>
		///
		/// <param name="originalName">
		/// The original name of a symbol or a root.
		/// </param>
		public static bool IsRootMapped(string originalName)
		{
			// StringDictionary throws on a null key, so null and empty names return false before
			// the lookup.
			if (UseRootMapping == false) return false;
			if (originalName == null || originalName.Length == 0) return false;

			string lookupName = originalName.ToUpper(CultureInfo.InvariantCulture);
			return ourRootMappings.ContainsKey(lookupName);
		}

		/// <summary>
		/// The root is assumed to be in canonical representation,
		/// i.e. uppercase, without the !, \ and $ characters and without the _ at the end
		/// Example: IBM1.
		/// If this method returns isMapped = true then the outputted mapped root should be used.
		/// </summary>
		///
		/// <param name="originalName">
		/// The original name of a symbol or a root.
		/// </param>
		///
		/// <param name="isMapped">
		/// This is an output parameter which is true if the root was mapped, else false.
		/// </param>
		///
		/// <param name="modifiedName">
		/// This is an output parameter containing either the new root or the root that was passed in if
		/// there was no mapping.
		/// </param>
		public static void MapRoot(string originalName,
								   out bool isMapped, out string modifiedName)
		{
			// Same guard as IsRootMapped. A null name comes back unchanged as modifiedName.
			if (UseRootMapping == false || originalName == null || originalName.Length == 0)
			{
				isMapped = false;
				modifiedName = originalName;
				return;
			}

			string lookupName = originalName.ToUpper(CultureInfo.InvariantCulture);
			// The indexer returns null for a missing key, and that null is what marks "not
			// mapped".
			string mappedTo = ourRootMappings[lookupName];

			isMapped = (mappedTo != null);
			modifiedName = isMapped ? mappedTo : originalName;
		}

		/// <summary>
		/// This function calls the Out-Parameter version of the function to find the
		/// mapped root.
		/// If there is no mapping found then the originalName is returned.
		/// </summary>
		public static string MapRoot(string originalName)
		{
			bool isMapped;
			string modifiedName;
			MapRoot(originalName, out isMapped, out modifiedName);
			return modifiedName;
		}

		/// <summary>
		/// UTC last write time of rootmap.tab, or MinValue when the file does not exist.
		/// </summary>
		public static DateTime RootMapUtcTime
		{
			get
			{
				if (File.Exists(ourRootMappingFileName) == false)
					return DateTime.MinValue;

				return File.GetLastWriteTimeUtc(ourRootMappingFileName);
			}
		}

		/// <summary>
		/// Returns a string array of all the source roots that we would map into a different
		/// target root. Eg a symbol CME1X may be in the list if we were to map that into
		/// something like CME1.
		/// </summary>
		public static string[] GetMappedRoots()
		{
			ArrayList arr = new ArrayList();
			foreach (string key in ourRootMappings.Keys)
			{
				// StringDictionary hands keys back in lower case, so they are uppercased again
				// before sorting. Example: the line "cme1x<tab>cme1" lists as "CME1X".
				arr.Add(key.Trim().ToUpper(CultureInfo.InvariantCulture));
			}
			arr.Sort();
			return (string[])arr.ToArray(typeof(string));
		}

		/// <summary>
		/// The search starts at index 1, so a leading '@' is not a separator. For "AB@C" the kit id
		/// is "AB" and the root is the decoded "C". The root must be non-null and at least one
		/// character long, or IndexOf throws.
		/// </summary>
		public static void ResolveRoot(string root,
									   out string kitId, out string modifiedRoot)
		{
			// first see if there is a funny characters @ in the string somewhere
			int introIndex = root.IndexOf('@', 1);
			if (introIndex != -1)
			{
				// found it
				kitId = root.Substring(0, introIndex);
				string encodedName = root.Substring(introIndex + 1);
				modifiedRoot = SymbolNameEncoder.Decode(encodedName);
				return;
			}

			// Without an '@', the kit id is "ES" whether or not a mapping applies.
			string decodedRoot = SymbolNameEncoder.Decode(root);
			if (SymbolRootMapper.IsRootMapped(decodedRoot))
			{
				modifiedRoot = SymbolRootMapper.MapRoot(decodedRoot);
				kitId = "ES";	// Root Mappings are used for extension connections only
				return;
			}
				
			// couldn't find a mapping, return the original root as the modified root
			modifiedRoot = decodedRoot;
			kitId = "ES";		// Root Mappings are used for extension connections only
		}

		private static void updateRootMapping()
		{
			if (File.Exists(ourRootMappingFileName) == false)
				return;

			DateTime curRootMapUtcTime = RootMapUtcTime;
			// The table is reloaded only when the file is newer than the one already loaded. This
			// check runs from the static constructor.
			if (curRootMapUtcTime <= ourLoadedRootMappingFileTime)
				return;

			ourLoadedRootMappingFileTime = curRootMapUtcTime;

			// The new table is built outside the lock and then swapped in by reference, so readers
			// see either the old table or the complete new one.
			StringDictionary newDict = LoadRootMapping();
			lock (typeof(SymbolRootMapper))
			{
				ourRootMappings = newDict;
			}
		}

		
		private static StringDictionary LoadRootMapping()
		{
			StringDictionary newDict = new StringDictionary();

			// Any read error is swallowed and the entries read before it are kept. A file that
			// cannot be opened gives an empty table.
			try
			{
				StreamReader reader = new StreamReader(ourRootMappingFileName);
				for (;;)
				{
					string line = reader.ReadLine();
					if (line == null)
						break;

					// Each line is trimmed and uppercased before splitting, so both sides are
					// stored in upper case. Only the first tab splits, so "cme1x<tab>cme1" maps
					// CME1X to CME1. Lines without a tab, or with an empty side, are skipped. A
					// repeated root keeps the last line's target.
					string canonical = line.Trim().ToUpper(CultureInfo.InvariantCulture);
					int index = canonical.IndexOf('\t');
					if (index >= 0)
					{
						string oldValue		= canonical.Substring(0, index).Trim();
						string newValue		= canonical.Substring(index + 1).Trim();
						if (oldValue.Length > 0 && newValue.Length > 0)
						{
							newDict[oldValue] = newValue;
						}
					}
				}

				reader.Close();
			}
			catch
			{
			}

			return newDict;
		}

	}
}
