/*
 * Maps symbol names to replacement names read from snmapws.tab in the WinROSS file path, where
 * each line holds an original name, a tab and the new name. The static constructor loads the file
 * once into a StringDictionary. Lookups uppercase the input before consulting it, and
 * UseSymbolNameMapping switches the whole mapping off so names pass through unchanged.
 * GetMappedSymbolNames lists the original names, and SymbolNameMapUtcTime reports the file's
 * current write time.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;

namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// Summary description for SymbolNameMapper.
	/// </summary>
	public class SymbolNameMapper
	{
		// File name of the symbol map file
		private static bool ourUseSymbolNameMapping = true;
		private static string ourSymbolNameMappingFileName = null;
		private static DateTime ourLoadedSymbolNameMappingFileTime = DateTime.MinValue;
		/// <summary>
		/// StringDictionary keys are case-insensitive and stored in lowercase, which is why
		/// GetMappedSymbolNames uppercases the keys it returns.
		/// </summary>
		private static StringDictionary ourSymbolNameMappings = new StringDictionary();

		static SymbolNameMapper()
		{
			ourSymbolNameMappingFileName = Path.Combine(WinrosIniReader.FilePath, "snmapws.tab");
			updateSymbolNameMapping();
		}

		// This will turn the mapping on/off
		public static bool UseSymbolNameMapping
		{
			get { return ourUseSymbolNameMapping; }
			set { ourUseSymbolNameMapping = value; }
		}

		public static bool IsSymbolNameMapped(string originalName)
		{
			// Check for mapping
			if (!UseSymbolNameMapping) return false;
			//
			if (originalName == null || originalName.Length == 0) return false;
			//
			string key = originalName.ToUpper(CultureInfo.InvariantCulture);
			return (ourSymbolNameMappings.ContainsKey(key));
		}

		public static void MapSymbolName(string originalName, out bool isMapped, out string modifiedName)
		{
			if (!UseSymbolNameMapping || originalName == null || originalName.Length == 0)
			{
				// Not using mapping
				isMapped = false;
				modifiedName = originalName;
				return;
			}
			
			// Mapping file format: Original Name <TAB> New Name
			string key = originalName.ToUpper(CultureInfo.InvariantCulture);
			// The indexer gives null for a missing key. For example, with the line "abc<TAB>xyz"
			// loaded, "Abc" maps to "XYZ" with isMapped true, while "def" comes back unchanged
			// with isMapped false.
			string outputName = ourSymbolNameMappings[key];
			
			isMapped = (outputName != null);
			modifiedName = (isMapped)? outputName : originalName;
		}


		public static string MapSymbolName(string originalName)
		{
			bool isMapped;
			string modifiedName;

			MapSymbolName(originalName, out isMapped, out modifiedName);

			return modifiedName;
		}

		public static DateTime SymbolNameMapUtcTime
		{
			get
			{
				// The file on disk is checked on every call, so this time can differ from that of
				// the mapping loaded in the static constructor; a missing file gives
				// DateTime.MinValue.
				if (!File.Exists(ourSymbolNameMappingFileName)) 
					return DateTime.MinValue;

				return File.GetLastWriteTimeUtc(ourSymbolNameMappingFileName);
			}
		}

		
		public static string[] GetMappedSymbolNames()
		{
			ArrayList list = new ArrayList();

			foreach(string mapOriginalName in ourSymbolNameMappings.Keys)
				list.Add(mapOriginalName.Trim().ToUpper(CultureInfo.InvariantCulture));

			list.Sort();

			return (string[]) list.ToArray(typeof(string));
		}

		// Reads the symbol map file
		private static void updateSymbolNameMapping()
		{
			if (!File.Exists(ourSymbolNameMappingFileName)) 
				return;
			
			DateTime t = File.GetLastWriteTimeUtc(ourSymbolNameMappingFileName);
			if (t <= ourLoadedSymbolNameMappingFileTime) 
				return;
			
			ourLoadedSymbolNameMappingFileTime = t;
			StringDictionary map = LoadSymbolNameMapping();
			
			lock(typeof(SymbolNameMapper))
			{
				ourSymbolNameMappings = map;
			}	
		}
		
		private static StringDictionary LoadSymbolNameMapping()
		{
			StringDictionary map = new StringDictionary();
			try
			{
				StreamReader reader = new StreamReader(ourSymbolNameMappingFileName);
				while(true) 
				{
					string line = reader.ReadLine();
					if (line == null) break;

					// The whole line is uppercased before it is split at the first tab, so both
					// names are stored in uppercase. Lines without a tab, or with an empty side
					// after trimming, are skipped, and a repeated original name keeps the last new
					// name.
					string entry = line.Trim().ToUpper(CultureInfo.InvariantCulture);
					int tabPos = entry.IndexOf('\t');
					if (tabPos >= 0)
					{
						string mapOriginalName = entry.Substring(0, tabPos).Trim();
						string mapNewName = entry.Substring(tabPos+1).Trim();
						//
						if (mapOriginalName.Length > 0) 
						{
							if (mapNewName.Length > 0) 
							{
								map[mapOriginalName] = mapNewName;
							}
						}
					}
				}
				reader.Close();
			}
			catch {}
			//
			return map;
		}

	}
}
