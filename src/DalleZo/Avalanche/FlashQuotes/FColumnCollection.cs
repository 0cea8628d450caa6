using System;
using System.Collections;
using System.IO;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using System.Runtime.Serialization;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.FlashQuotes
{
	/// <summary>Defines all columns in a record</summary>
    public class FColumnCollection : CollectionBase, INamedLoadSave
	{
		/// <summary>This member stores info about whether any of the columns in the collection is summable or not.</summary>
		public bool		HasSummableColumns;

		string[]	myGroups;
		string		myName = "";

		public FColumnCollection()
		{
		}

		/// <summary>
		/// The group array is shared with the source, not copied. The columns are added through
		/// Add, so each passes the group check against that same array.
		/// </summary>
		public FColumnCollection(FColumnCollection other)
		{
			myGroups = other.myGroups;
			for(int i=0; i<other.Count; ++i)
				Add(other[i]);
			HasSummableColumns = other.HasSummableColumns;
		}

		public FColumnCollection(string[] groups)
		{
			myGroups = groups;
		}

		/// <summary>
		/// A column with an invalid GroupId is dropped without any error or signal to the caller.
		/// </summary>
		public void Add(SFColumn item)
		{
			// Add the column only if it's groupid is a valid one (i.e. -1 or is one of the groupids defined in myGroups
			if(IsValidGroupId(item.GroupId))
				List.Add(item);
		}

		public void Add(string name, RecordField fld, int groupId)
		{
			// Call the above overload
			Add(new SFColumn(name, fld, groupId));
		}

		/// <summary> Overload: This function assumes groupId = -1 </summary>
		public void Add(string name, RecordField fld)
		{
			// Call the above overload
			Add(new SFColumn(name, fld, -1));
		}

		/// <summary> Overload: This function assumes name to be fld.Name </summary>
		public void Add(RecordField fld, int groupId)
		{
			// Call the above overload
			Add(new SFColumn(fld.Name, fld, groupId));
		}

		/// <summary> Overload: This function assumes name to be fld.Name ; and it also assumes groupId = -1</summary>
		public void Add(RecordField fld)
		{
			// Call the above overload
			Add(new SFColumn(fld.Name, fld, -1));
		}

		/// <summary>
		/// Like Add, an invalid GroupId leaves the list unchanged.
		/// </summary>
		public void AddAt(int index, SFColumn item)
		{
			// Add the column only if it's groupid is a valid one (i.e. -1 or is one of the groupids defined in myGroups
			if(IsValidGroupId(item.GroupId))
				List.Insert(index, item);
		}

		public void Remove(SFColumn item)
		{
			List.Remove(item);
		}

		public SFColumn this[int index]
		{
			get { return (SFColumn) List[index]; }
		}

		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Search column collection by column name.
		/// </summary>
		public bool FindByName(string colName, int groupId, out SFColumn col)
		{
			SFColumn textCol;

			foreach (object o in List)
			{
				textCol = (SFColumn) o;
				if(textCol.Fld != null && textCol.Fld.Name == colName && textCol.GroupId == groupId)
				{
					col = textCol;
					return true;
				}
			}

			// On a miss, col is set to a new empty column rather than null; callers should test
			// the return value.
			col = new SFColumn();

			return false;
		}

		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}

		/// <summary>
		/// Reads either layout. The older one is a bare name string, then group count, group names,
		/// column count, columns and the summable flag; the newer one is a single NamedValues. The
		/// first object read tells them apart.
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
            object objRead = formatter.Deserialize(stream);

            // Old Way: if the name is not NamedValues, then it must be just the name string followed by col list
            if (objRead is NamedValues == false)
            {
                Name = (string)objRead;
                int NumGroups = (int)formatter.Deserialize(stream);

                if (NumGroups > 0)
                {
                    myGroups = new string[NumGroups];
                    for (int i = 0; i < NumGroups; ++i)
                        myGroups[i] = (string)formatter.Deserialize(stream);
                }
                else
                    myGroups = null;

                // Groups must be set before columns are re-added, because Add checks each GroupId
                // against myGroups.
                List.Clear();
                int count = (int)formatter.Deserialize(stream);
                for(int i=0; i<count; i++)
                {
                    SFColumn flfColumn = new SFColumn();
                    flfColumn.Load(formatter, stream);
                    // Add drops a column whose GroupId is not valid for the groups just read, so
                    // the loaded count can be lower than the stored count.
                    Add(flfColumn);
                }

                HasSummableColumns = (bool)formatter.Deserialize(stream);

                return;
            }

            // New Way: First step is deserialize NamedValues
            NamedValues nv = (NamedValues)objRead;

            Name    = nv.GetString("Name");
            // Groups must be in place before the column loop below, for the same validity check in
            // Add.
            myGroups = (string[])nv["Groups"];

            // Second step is to extract additional formatter
            HierarchicalXmlFormatter formatterForCols = (HierarchicalXmlFormatter)nv["Columns"];

            // Columns sit in their own nested formatter. Its count is read first and then exactly
            // that many columns, matching the order Save writes them.
            formatterForCols.BeginRead();
            {
                int count = (int)formatterForCols.Deserialize();

                List.Clear();
                for(int i=0; i<count; i++)
                {
                    SFColumn flfColumn = new SFColumn();
                    flfColumn.Load(formatterForCols, formatterForCols.ReadStream);
                    Add(flfColumn);
                }
            }
            formatterForCols.EndRead();

            HasSummableColumns = nv.GetBoolean("HasSummableColumns");
		}

		/// <summary>
		/// Always writes the newer NamedValues layout, so a file loaded in the older layout is
		/// upgraded on its next save.
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
            NamedValues nv = new NamedValues("FColumnCollection");

            nv["Name"]               = this.Name;
            nv["Groups"]             = this.myGroups;      // string[]

            HierarchicalXmlFormatter formatterForCols = new HierarchicalXmlFormatter();

            formatterForCols.BeginWrite();
            {
                formatterForCols.Serialize(List.Count, "Count");

                for(int i= 0; i < List.Count; ++i)
                    this[i].Save(formatterForCols, formatterForCols.WriteStream);
            }
            formatterForCols.EndWrite();

            nv["Columns"] = formatterForCols;

            nv["HasSummableColumns"] = this.HasSummableColumns;

            // finally
            formatter.Serialize(stream, nv);
		}

		/// <summary>
		/// Order matters: the same columns in a different order compare unequal. Columns are
		/// compared with SFColumn.Equals; Name and groups are not compared.
		/// </summary>
		public bool IsEqualContent(FColumnCollection otherCol)
		{
			if(otherCol == null)
				return false;

			if(Count != otherCol.Count)
				return false;

			for(int i=0; i<Count; i++)
			{
				if(this[i].Equals(otherCol[i]) == false)
					return false;
			}

			return true;
		}

		// Clones itself
		public FColumnCollection Clone()
		{
			return new FColumnCollection(this);
		}

		// Number of group names defined in myGroups
		public int GroupCount
		{
			get { return myGroups == null ? 0 : myGroups.Length; }
		}

		/// <summary>
		/// Only groupids -1 and [0, (GroupCount-1)] are valid
		/// </summary>
		public bool IsValidGroupId(int groupId)
		{
			// With no groups, only -1 is valid. With 3 groups, -1, 0, 1 and 2 are valid.
			if(GroupCount > 0)
				return (groupId == -1) || (groupId >= 0 && groupId < GroupCount);
			else
				return (groupId == -1);
		}

		/// <summary>Get a groupname with a given groupId</summary>
		public string GroupName(int groupId)
		{
			// groupId -1 has no name
			if(myGroups != null && groupId >= 0 && IsValidGroupId(groupId))
				return myGroups[groupId];
			else
				return null;
		}

		/// <summary>Returns the index of the first column which belongs to the group with groupId</summary>
		public int FirstIndexInGroup(int groupId)
		{
			for(int i=0; i<List.Count; ++i)
			{
				if(this[i].GroupId == groupId)
					return i;
			}
			// -1 here means no column was found, not the ungrouped id -1.
			return -1;
		}

		/// <summary>Returns the first column which belongs to the group with groupId</summary>
		public SFColumn FirstColumnInGroup(int groupId)
		{
			// If no column has this groupId, the index is -1 and the indexer throws.
			return this[FirstIndexInGroup(groupId)];
		}

		/// <summary>Returns the number of columns in the group with groupId</summary>
		public int NumIndicesInGroup(int groupId)
		{
			int count = 0;
			foreach(SFColumn col in this)
			{
				if(col.GroupId == groupId)
					++count;
			}
			return count;
		}
	}
}
