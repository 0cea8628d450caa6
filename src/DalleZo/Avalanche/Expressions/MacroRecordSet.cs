/*
 * Holds macro records in a Hashtable keyed by each record's exact Name. Names are therefore unique
 * and case-sensitive, and adding a name again replaces the older record. It reads and writes XML
 * through MacroRecord, converts to and from the legacy MacroCollection, and lists names, records
 * and categories. It also builds unions, intersections and differences by name. MacroManager keeps
 * one per macro layer plus one for the merged view.
 */
using System;
using System.Collections;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Expressions
{
	public class MacroRecordSet
	{
		private Hashtable myMacros = new Hashtable();
	
		public MacroRecordSet ()
		{ }
	
		public MacroRecordSet(string xml)
		{Xml = xml;}
		
		public MacroRecordSet (MacroRecord[] macros)
		{AddRange(macros);}

		public MacroRecordSet (MacroCollection macroCollection)
		{AddCollection(macroCollection);}
		
		/// <summary>
		/// If you want legacy support, use this method.  Note that all extenstion data will
		/// be lost.  This function may be dropped in the very near future so please do
		/// not call it unless you absolutely need to!
		/// </summary>
		public MacroCollection GenerateLegacyMacroCollection()
		{
			// Only name and expression survive, both upper-cased, so names differing only in case
			// collapse into one entry; whichever is written last wins.
			MacroCollection newCol = new MacroCollection();
			foreach ( MacroRecord r in myMacros.Values )
			{
				newCol[r.Name] = r.Expression;
			}
			return newCol;
		}
		
		public void Clear()
		{myMacros.Clear();}
		
		public string Xml
		{
			get
			{
				return MacroRecord.XmlFromCollection(myMacros.Values);
			}
			set
			{
				// Parsing happens before Clear, so if ArrayFromXml throws the set keeps its old
				// records.
				MacroRecord[] macros = MacroRecord.ArrayFromXml(value);
				myMacros.Clear();
				foreach ( MacroRecord r in macros )
				{
					Add(r);
				}
			}
		}
		
		public int Count
		{get{return myMacros.Count;}}
		
		public bool Contains(string macroName)
		{return myMacros.Contains(macroName);}
		
		/// <summary>
		/// A record with an existing name replaces the old one.
		/// </summary>
		public void Add(MacroRecord macro)
		{myMacros[macro.Name] = macro;}
	
		/// <summary>
		/// Unlike Add, keeps the first record seen for a name.
		/// </summary>
		public void AddIfNotPresent(MacroRecord macro)
		{
			if ( !myMacros.Contains(macro.Name) )
				Add(macro);
		}
	
		public void AddRange(MacroRecord[] macros)
		{
			foreach ( MacroRecord macro in macros )
				Add(macro);
		}
		
		public void AddCollection(MacroCollection macroCollection)
		{
			IDictionaryEnumerator enumerator;
			enumerator = macroCollection.GetEnumerator();
			while ( enumerator.MoveNext() )
			{
				string name = (string)enumerator.Key;
				string expression = (string)enumerator.Value;
				// Legacy entries carry only name and expression; the other two constructor
				// arguments are null.
				MacroRecord macro = new MacroRecord(name, expression, null, null);
				this.Add(macro);
			}
		}
		
		public void Remove(string macroName)
		{
			// Missing names are ignored.
			if ( myMacros.Contains(macroName) )
				myMacros.Remove(macroName);
		}
		
		public void RemoveRange(string[] macroNames)
		{
			foreach ( string macroName in macroNames )
				Remove(macroName);
		}
		
		public MacroRecord this[string macroName]
		{
			// Null when the name is absent.
			get{return myMacros[macroName] as MacroRecord;}
		}
	
		public string[] Names
		{
			get
			{
				// Order follows the Hashtable and is not sorted.
				ArrayList accumulator = new ArrayList(myMacros.Keys);
				return (string[])accumulator.ToArray(typeof(string));
			}
		}
	
		public string[] SortedNames
		{
			get
			{
				ArrayList accumulator = new ArrayList(myMacros.Keys);
				// Default comparer, which compares strings by the current culture.
				accumulator.Sort();
				return (string[])accumulator.ToArray(typeof(string));
			}
		}
		
		public MacroRecord[] Records
		{
			get
			{
				ArrayList accumulator = new ArrayList(myMacros.Values);
				return (MacroRecord[])accumulator.ToArray(typeof(MacroRecord));
			}
		}
		
		public MacroRecord[] SortedRecords
		{
			get
			{
				ArrayList accumulator = new ArrayList(myMacros.Values);
				accumulator.Sort(MacroRecord.NameComparer);
				return (MacroRecord[])accumulator.ToArray(typeof(MacroRecord));
			}
		}

		public string[] Categories
		{
			get
			{
				Hashtable cats = new Hashtable();
				foreach ( MacroRecord r in myMacros.Values )
				{
					// Skips empty categories, unlike ExtCategories. The Hashtable drops
					// duplicates.
					if ( r.Category.Length > 0 && !cats.Contains(r.Category) )
						cats.Add(r.Category, r.Category);
				}
				ArrayList sortedList = new ArrayList(cats.Values);
				sortedList.Sort();
				return (string[])sortedList.ToArray(typeof(string));
			}
		}

		/// <summary>
		/// Returns all categories that have been defined on all records including macros without
		/// categories, which are lumped into the unassigned category.
		/// </summary>
		public string[] ExtCategories
		{
			get
			{
				Hashtable cats = new Hashtable();
				string tmp;
				foreach ( MacroRecord macro in myMacros.Values )
				{
					// An empty category counts as UNASSIGNED_CATEGORY_NAME. Categories '' and
					// 'Math' therefore yield 'Math' and the unassigned name, sorted.
					tmp = macro.Category.Length>0 ? macro.Category : SymbolCategoryRegistry.UNASSIGNED_CATEGORY_NAME;
					if ( !cats.Contains(tmp) )
						cats.Add(tmp, tmp);
				}
				ArrayList sortedList = new ArrayList(cats.Values);
				sortedList.Sort();
				return (string[])sortedList.ToArray(typeof(string));
			}
		}
		
		public string[] SortedExtCategories
		{
			get
			{
				ArrayList sortedList = new ArrayList(ExtCategories);
				sortedList.Sort();
				return (string[])sortedList.ToArray(typeof(string));
			}
		}

		public MacroRecord[] GetRecordsForCategories(string[] categories)
		{
			ArrayList matches = new ArrayList();
			string translated;
			foreach ( MacroRecord macro in myMacros.Values )
			{
				foreach ( string catSearch in categories )
				{
					// The unassigned name maps back to the empty category. The break adds each
					// record at most once, even when several requested categories match it.
					translated = catSearch == SymbolCategoryRegistry.UNASSIGNED_CATEGORY_NAME ? "" : catSearch; 
					if ( macro.Category == translated )
					{
						matches.Add(macro);
						break;
					}
				}	
			}
			return (MacroRecord[])matches.ToArray(typeof(MacroRecord));
		}
		
		/// <summary>
		/// Returns the set of MacroRecords that include all records that are in
		/// this set and all records that are in the other set.
		/// </summary>
		public MacroRecordSet Union(MacroRecordSet other)
		{
			MacroRecordSet result;
			// Starts from this set, so on a shared name this set's record wins.
			result = new MacroRecordSet(this.Records);
			foreach ( MacroRecord macro in other.Records )
			{
				if ( !result.Contains(macro.Name) )
					result.Add(macro);
			}
			return result;
		}
		
		/// <summary>
		/// Returns the set of MacroRecords that include all records that are both in
		/// this set and in the other set.
		/// </summary>
		public MacroRecordSet Intersection(MacroRecordSet other)
		{
			MacroRecordSet result;
			result = new MacroRecordSet();
			foreach ( MacroRecord macro in this.Records )
			{
				// Records come from this set; the other set is only checked for the name.
				if ( other.Contains(macro.Name) )
					result.Add(macro);
			}
			return result;
		}

		/// <summary>
		/// Returns the set of MacroRecords that include all records that are in
		/// this set but are not in the other set.
		/// </summary>
		public MacroRecordSet Difference(MacroRecordSet other)
		{
			MacroRecordSet result;
			result = new MacroRecordSet();
			foreach ( MacroRecord macro in this.Records )
			{
				if ( !other.Contains(macro.Name) )
					result.Add(macro);
			}
			return result;
		}
	}
}
