/*
 * Holds a mutable set of RecordField objects keyed by ID, with lookups by name, RTD name and
 * alternate name. The ID table is the primary store. The field array and the three name tables are
 * caches built on first use and discarded whenever membership changes, so they never describe an
 * older set. Set operations build new sets from the ID table, and the external-name methods write
 * RtdName, Caption, AbbreviatedCaption and Description into member fields, typically from an XML
 * resource.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using AvalancheResources;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RecordSuite
{
	//A field set that can be modified after
	//it is constructed.
	public class RecordFieldSet : IRecordFieldSet
	{
		/// <summary>
		/// Created on the first read of MasterSet and reused after that.
		/// </summary>
		private static RecordFieldSet ourMasterSet = null;

		/// <summary>
		/// Primary store mapping field ID to RecordField; every other collection in the class is
		/// derived from it.
		/// </summary>
		private Hashtable myFieldsByID = new Hashtable();
		/// <summary>
		/// Keyed by upper-case Name; null means not yet built or dropped since the last change.
		/// </summary>
		private Hashtable myFieldsByName = null;
		/// <summary>
		/// Keyed by upper-case RtdName and holds only fields that have one.
		/// </summary>
		private Hashtable myFieldsByRtdName = null;
		/// <summary>
		/// Keys are upper-cased AbbreviatedName, Caption and AbbreviatedCaption; the first field to
		/// claim a key keeps it.
		/// </summary>
		private Hashtable myFieldsByAltName = null;
		/// <summary>
		/// Snapshot of the ID table's values in Hashtable enumeration order, which is not ID order.
		/// </summary>
		private RecordField[] myFieldArray = null;

		//
		//Constructors
		//
		public RecordFieldSet()
		{
		}
		
		public RecordFieldSet(RecordField[] flds)
		{
			AddRange(flds);
		}
		
		public RecordFieldSet(IRecordFieldSet fldSet)
		{
			AddRange(fldSet);
		}

		//
		//Contents Editing Methods
		//
		public void Clear()
		{
			myFieldsByID.Clear();
			dropCachedCollections();
		}
		
		public void Add(RecordField fld)
		{
			// A field whose ID is already present is ignored, even if it is a different object.
			// The caches are dropped only when something is actually added.
			if (false == myFieldsByID.Contains(fld.ID))
			{
				myFieldsByID.Add(fld.ID, fld);
				dropCachedCollections();
			}
		}
		
		public void AddRange(RecordField[] flds)
		{
			foreach (RecordField f in flds)
			{
				Add(f);
			}
		}
		
		public void AddRange(IRecordFieldSet fldSet)
		{
			AddRange(fldSet.AsArray);
		}

		public void Remove(RecordField fld)
		{
			// Removal matches by ID only, so any field with the same ID removes the member.
			if (myFieldsByID.Contains(fld.ID))
			{
				myFieldsByID.Remove(fld.ID);
				dropCachedCollections();
			}
		}
		
		public void RemoveRange(RecordField[] flds)
		{
			foreach (RecordField f in flds)
			{
				Remove(f);
			}
		}
		
		public void RemoveRange(IRecordFieldSet fldSet)
		{
			RemoveRange(fldSet.AsArray);
		}

		//
		//Contents Inspection Methods
		//
		public int Count
		{
			get { return myFieldsByID.Count; }
		}
		
		public bool Contains(RecordField fld)
		{
			return myFieldsByID.Contains(fld.ID);
		}
		
		public bool ContainsAny(RecordField[] flds)
		{
			foreach (RecordField f in flds)
			{
				if (myFieldsByID.Contains(f.ID))
				{
					return true;
				}
			}

			return false;
		}
		
		public bool ContainsAll(RecordField[] flds)
		{
			foreach (RecordField f in flds)
			{
				if (false == myFieldsByID.Contains(f.ID))
				{
					return false;
				}
			}

			return true;
		}

		//
		//Set Operation Methods
		//
		public bool IsEqualTo(IRecordFieldSet other)
		{
			// Counts are compared first as a cheap reject; after that, every member of this set
			// must be contained in other.
			if (Count != other.Count)
			{
				return false;
			}
		
			foreach (RecordField fld in myFieldsByID.Values)
			{
				if (false == other.Contains(fld))
				{
					return false;
				}
			}
		
			return true;
		}

		public IRecordFieldSet Union(IRecordFieldSet other)
		{
			// Copies this set, then adds other's fields; on an ID clash this set's field stays,
			// because Add skips IDs already present.
			RecordFieldSet result = new RecordFieldSet(this);
			result.AddRange(other);
			return result;
		}
		
		public IRecordFieldSet Difference(IRecordFieldSet other)
		{
			RecordFieldSet result = new RecordFieldSet();
		
			// Keeps members that other does not contain, e.g. IDs {1,2,3} minus {2} gives {1,3}.
			foreach (RecordField myFld in myFieldsByID.Values)
			{
				if (false == other.Contains(myFld))
				{
					result.Add(myFld);
				}
			}
		
			return result;
		}
		
		public IRecordFieldSet Intersection(IRecordFieldSet other)
		{
			RecordFieldSet result = new RecordFieldSet();
			
			foreach (RecordField myFld in myFieldsByID.Values)
			{
				if (true == other.Contains(myFld))
				{
					result.Add(myFld);
				}
			}
		
			return result;
		}

		//
		//Collection Methods
		//
		public RecordField this[int index]
		{
			get
			{
				// Positions follow the cached array, so an index can refer to a different field
				// after any add or remove rebuilds it.
				createArrayIfNeeded();
				return myFieldArray[index];
			}
		}
		
		public RecordField[] AsArray
		{
			get 
			{
				createArrayIfNeeded();
				// Returns the cached array itself rather than a copy, so writing into it changes
				// what the indexer returns until the next membership change.
				return myFieldArray;
			}
		}

		//
		//Lookup Methods
		//
		public RecordField FindByID(int id)
		{
			// An unknown ID gives null, because the Hashtable indexer returns null and the as cast
			// passes null through.
			return myFieldsByID[id] as RecordField;
		}
		
		public RecordField FindByName(string name)
		{
			Param.NotEmpty(name);
			// Building the table throws if two members share an upper-case name, so for such a set
			// the first name lookup throws.
			createFieldsByNameIfNeeded();
			// Upper-casing with the invariant culture makes the lookup case-insensitive, e.g.
			// "abc" finds a field named "ABC".
			string key 
				= name.ToUpper(CultureInfo.InvariantCulture);
			return myFieldsByName[key] as RecordField;
		}
		
		public RecordField FindByRtdName(string rtdName)
		{
			Param.NotEmpty(rtdName);
			// Fields without an RTD name are left out of this table, so they are never found here.
			createFieldsByRtdNameIfNeeded();
			string key
				= rtdName.ToUpper(CultureInfo.InvariantCulture);
			return myFieldsByRtdName[key] as RecordField;
		}
		
		public RecordField FindByAltName(string altName)
		{
			Param.NotEmpty(altName);
			// A name not in the table returns null.
			createFieldsByAltNameIfNeeded();
			string key
				= altName.ToUpper(CultureInfo.InvariantCulture);
			return myFieldsByAltName[key] as RecordField;
		}

		//
		//External Name Configuration Methods
		//
		public void ClearExternalFieldNames()
		{
			// RtdName is cleared below, so the table built from it is discarded first.
			dropFieldsByRtdName();

			foreach (RecordField fld in myFieldsByID.Values)
			{
				fld.RtdName = null;
				fld.Caption = null;
				fld.AbbreviatedCaption = null;
				fld.Description = null;
			}
		}

		public void ApplyPredefinedExternalFieldNames()
		{
			// Loads the field-info XML embedded as a resource and closes the stream before the
			// names are applied.
			System.IO.Stream file
				= AvalancheXMLs.FieldInfo;
			System.Xml.XmlDocument doc = new XmlDocument();
			doc.Load(file);
			file.Close();

			ApplyExternalFieldNames(doc);
		}

		public void ApplyExternalFieldNames(XmlDocument doc)
		{
			// The tables built from the names written below are dropped. The by-name table stays,
			// because Name is not changed and FindByName uses it inside the loop.
			dropFieldsByRtdName();
			dropFieldsByAltName();

			foreach (XmlNode node in doc.ChildNodes)
			{
				// Only top-level FIELDINFOS elements are read, matched through ToUpper; other
				// nodes are skipped.
				if (node.Name.ToUpper() != "FIELDINFOS")
				{
					continue;
				}
			
				foreach (XmlNode fieldInfo in node)
				{
					if (fieldInfo.Name.ToUpper() != "FIELDINFO")
					{
						continue;
					}

					// An element missing from an entry leaves its value null, and that null is
					// still written to the field, clearing whatever it held.
					string info_wsName = null;
					string info_rtdName = null;
					string info_caption = null;
					string info_abbrCaption = null;
					string info_description = null;

					foreach (XmlNode info_node in fieldInfo)
					{
						if (info_node.Name.ToUpper() == "WSNAME")
						{
							info_wsName = info_node.InnerText;
						}
						else if (info_node.Name.ToUpper() == "RTDNAME")
						{
							info_rtdName = info_node.InnerText;
						}
						else if (info_node.Name.ToUpper() == "DESCRIPTION")
						{
							info_description = info_node.InnerText;
						}
						else if (info_node.Name.ToUpper() == "CAPTION")
						{
							info_caption = info_node.InnerText;
						}
						else if (info_node.Name.ToUpper() == "ABBREVIATEDCAPTION")
						{
							info_abbrCaption = info_node.InnerText;
						}
					}
				
					// An entry without a WSNAME is skipped, as is one whose WSNAME matches no
					// field.
					if (info_wsName != null && info_wsName.Length > 0)
					{
						// WSNAME is matched case-insensitively against each field's Name.
						RecordField fld = FindByName(info_wsName);
						if (null == fld)
						{
							continue;
						}
						fld.RtdName = info_rtdName;
						fld.Caption = info_caption;
						fld.AbbreviatedCaption = info_abbrCaption;
						fld.Description = info_description;
					}
				}
			}
		}

		//
		//Main Array Support
		//
		private void createArrayIfNeeded()
		{
			if (null == myFieldArray)
			{
				createArray();
			}
		}

		private void createArray()
		{
			// The array is sized from the current count so that CopyTo fills it exactly.
			myFieldArray = new RecordField[myFieldsByID.Count];
			myFieldsByID.Values.CopyTo(myFieldArray, 0);
		}

		private void dropArray()
		{
			myFieldArray = null;
		}
		
		//
		//Field-by-Name Support
		//
		private void createFieldsByNameIfNeeded()
		{
			if (null == myFieldsByName)
			{
				createFieldsByName();
			}
		}

		private void createFieldsByName()
		{
			myFieldsByName = new Hashtable();

			foreach (RecordField fld in myFieldsByID.Values)
			{
				// Duplicate upper-case names throw rather than letting one field shadow another.
				if (myFieldsByName.Contains(fld.UpperName))
				{
					throw new Exception("Field with name " + fld.Name +
						" already defined in set");
				}

				myFieldsByName.Add(fld.UpperName, fld);
			}
		}

		private void dropFieldsByName()
		{
			myFieldsByName = null;
		}
	
		//
		//Field-by-RTD-Name Support
		//
		private void createFieldsByRtdNameIfNeeded()
		{
			if (null == myFieldsByRtdName)
			{
				createFieldsByRtdName();
			}
		}

		private void createFieldsByRtdName()
		{
			myFieldsByRtdName = new Hashtable();

			foreach (RecordField fld in myFieldsByID.Values)
			{
				// Fields with no RTD name cannot be looked up by one, so they are left out.
				if (null == fld.RtdName || fld.RtdName.Length == 0)
				{
					continue;
				}

				// Two fields with the same upper-case RTD name make the build throw.
				if (myFieldsByRtdName.Contains(fld.UpperRtdName))
				{
					throw new Exception("Field with RTD name " + fld.RtdName +
						" already defined in set");
				}

				myFieldsByRtdName.Add(fld.UpperRtdName, fld);
			}
		}

		private void dropFieldsByRtdName()
		{
			myFieldsByRtdName = null;
		}

		//
		//Field-by-Alt-Name Support
		//
		private void createFieldsByAltNameIfNeeded()
		{
			if (null == myFieldsByAltName)
			{
				createFieldsByAltName();
			}
		}

		private void addAltNameEntry(string altName, RecordField fld)
		{
			// A null name adds nothing.
			if (null == altName)
			{
				return;
			}

			string key = altName.ToUpper(CultureInfo.InvariantCulture);

			// If two fields share an alternate name, the one met first in ID-table order keeps it,
			// and no exception is raised.
			if (myFieldsByAltName.Contains(key))
			{
				return;
			}

			myFieldsByAltName[key] = fld;
		}

		private void createFieldsByAltName()
		{
			myFieldsByAltName = new Hashtable();

			foreach (RecordField fld in myFieldsByID.Values)
			{
				// Each field may add up to three keys; a key already claimed by an earlier field
				// adds nothing.
				addAltNameEntry(fld.AbbreviatedName, fld);
				addAltNameEntry(fld.Caption, fld);
				addAltNameEntry(fld.AbbreviatedCaption, fld);
			}
		}
		
		private void dropFieldsByAltName()
		{
			myFieldsByAltName = null;
		}

		//
		//Misc Support
		//
		private void dropCachedCollections()
		{
			// Called on every membership change, so no derived view outlives the contents it was
			// built from.
			dropArray();
			dropFieldsByName();
			dropFieldsByRtdName();
			dropFieldsByAltName();
		}

		//
		//Class-level services.
		//
		public static RecordFieldSet MasterSet
		{
			get
			{
				// Starts empty; callers fill it through the editing methods.
				if (null == ourMasterSet)
				{
					ourMasterSet = new RecordFieldSet();
				}

				return ourMasterSet;
			}
		}
	}
}
