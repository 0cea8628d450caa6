/*
 * Keeps an ordered list of field definitions plus one default, comparing definitions by content
 * with IsEqualContent. Add refuses null, empty and duplicate definitions. After every clear, add
 * or default change, updateDefault keeps the default consistent. The set is stored as one text
 * line per definition in list order, with the default's line prefixed by '*'.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class SMCellDefSet
	{
		/// <summary>
		/// The default is held by reference and may be an object that is not itself in myList.
		/// </summary>
		SMCellDef myDefault = null;
		#region Private Data

		private ArrayList myList = new ArrayList();

		#endregion

		public SMCellDefSet()
		{
		}

		#region Properties

		public bool IsEmpty
		{
			get { return myList.Count == 0; }
		}
		public int Count
		{
			get { return myList.Count; }
		}

		#endregion

		#region Accessing

		public string[] GetAllCellDefNames()
		{
			string[] names = new string[Count];
			for (int i=0; i<Count; i++)
			{
				names[i] = At(i).FieldNameList;
			}
			return names;
		}
		public SMCellDef[] GetAllCellDefs()
		{
			return (SMCellDef[]) myList.ToArray(typeof (SMCellDef));
		}

		/// <summary>
		/// Returns null for out-of-range indexes, so Find returns null when IndexOf gives -1.
		/// </summary>
		public SMCellDef At(int index)
		{
			if (index < 0 || index >= Count)
				return null;
			return myList[index] as SMCellDef;
		}
		public string NameAt(int index)
		{
			SMCellDef cs = At(index);
			if (cs == null)
				return null;
			return cs.FieldNameList;
		}

		public SMCellDef Find(string fldList)
		{
			SMCellDef cs = new SMCellDef(fldList);
			return At(IndexOf(cs));
		}

		public int IndexOf(SMCellDef cellDef)
		{
			for (int i = 0; i < myList.Count; ++i)
			{
				// This is a linear scan by content, so two separately built definitions with the
				// same fields match.
				if (cellDef.IsEqualContent(myList[i] as SMCellDef))
				{
					return i;
				}
			}
			return -1;
		}
		public int IndexOf(string fldNameList)
		{
			return IndexOf(new SMCellDef(fldNameList));
		}

		public bool Contains(SMCellDef cellDef)
		{
			return IndexOf(cellDef) >= 0;
		}

		#endregion


		#region Adding/Removing items

		public void Clear()
		{
			myList.Clear();
			updateDefault();
		}

		/// <summary>
		/// Indicates that a given item can be set as default
		/// </summary>
		public bool CanSetDefault(SMCellDef cellDef)
		{
			// Refused for null, empty or the current default; the definition need not be in the
			// list.
			if (cellDef == null)
				return false;
			if (cellDef.IsEmpty)
				return false;
			if (myDefault != null && myDefault.IsEqualContent(cellDef))
				return false;
			return true;
		}
		/// <summary>
		/// Set the given cell set as default
		/// </summary>
		public void SetDefault(SMCellDef cellDef)
		{
			// Empty definitions count as no default. updateDefault then either picks the first
			// entry or appends a default the list lacks.
			myDefault = cellDef;
			if (myDefault != null && myDefault.IsEmpty)
				myDefault = null;
			updateDefault();
		}

		/// <summary>
		/// Queris the current collection set. May be absent.
		/// </summary>
		/// <returns></returns>
		public SMCellDef GetDefault()
		{
			// Running updateDefault first means a non-empty set never returns null here.
			updateDefault();
			return myDefault;
		}

		/// <summary>
		/// Indicates that a cell set can be set as default
		/// </summary>
		public bool CanSetDefaultName(string fldNameList)
		{
			return CanSetDefault(new SMCellDef(fldNameList));
		}
		/// <summary>
		/// Set the cell set as default
		/// </summary>
		public void SetDefaultName(string fldNameList)
		{
			SetDefault(new SMCellDef(fldNameList));
		}
		/// <summary>
		/// Queris the current cell set by list
		/// </summary>
		public string GetDefaultName()
		{
			if (myDefault == null)
				return null;
			return myDefault.FieldNameList;
		}


		public bool IsDefault(SMCellDef cellDef)
		{
			if (cellDef == null || myDefault == null)
				return false;
			return myDefault.IsEqualContent(cellDef);
		}

		public bool CanAdd(SMCellDef cellDef)
		{
			if (cellDef == null)
				return false;
			if (cellDef.IsEmpty)
				return false;
			if (Contains(cellDef))
				return false;
			return true;
		}
		public bool Add(SMCellDef cellDef)
		{
			if (!CanAdd(cellDef))
				return false;

			// The first definition added to an empty set becomes the default through
			// updateDefault.
			myList.Add(cellDef);
			updateDefault();
			return true;
		}

		public bool CanAdd(string fldNameList)
		{
			return CanAdd(new SMCellDef(fldNameList));
		}
		public bool Add(string fldNameList)
		{
			return Add(new SMCellDef(fldNameList));
		}

		public bool CanRemove(SMCellDef cellDef)
		{
			if (cellDef == null)
				return false;
			if (IsDefault(cellDef))
				return false;
			if (!Contains(cellDef))
				return false;
			return true;
		}

		public bool Remove(SMCellDef cellDef)
		{
			int index = IndexOf(cellDef);
			if (index < 0)
				return false;
			// The default cannot be removed, so the default never needs reassigning here.
			if (IsDefault(cellDef))
				return false;
			myList.RemoveAt(index);
			return true;			
		}
		public bool CanRemove(string fldNameList)
		{
			return CanRemove(new SMCellDef(fldNameList));
		}
		public bool Remove(string fldNameList)
		{
			return Remove(new SMCellDef(fldNameList));
		}
		#endregion

		/// <summary>
		/// Loads current collection
		/// </summary>
		public bool LoadFromFile(string rdFilePath)
		{
			// Clearing first leaves the set empty when the file is missing, and the caller then
			// loads the built-in lists.
			Clear();

			if (!File.Exists(rdFilePath))
				return false;
			try
			{
				using (StreamReader sr = File.OpenText(rdFilePath))
				{
					while (true)
					{
						string line = sr.ReadLine();
						if (line == null)
							break;
						// A leading '*' marks the default and is stripped before parsing; if
						// several lines carry it, the last one wins.
						bool isDefault = line.StartsWith("*");
						if (isDefault)
							line = line.Substring(1);
						SMCellDef cs = new SMCellDef(line);
						// Blank lines and lines that parse to an empty definition are skipped;
						// duplicates are refused by Add.
						if (cs.IsEmpty)
							continue;

 						Add(cs);
						if (isDefault)
							SetDefault(cs);
					}
					sr.Close();
				}
			}
			catch
			{
				// Any read error returns false, keeping whatever lines were already added.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Saves current collection
		/// </summary>
		public bool SaveToFile(string wrFilePath)
		{
			try
			{
				// Overwrites the file rather than appending, in list order.
				using (StreamWriter sw = new StreamWriter(wrFilePath, false))
				{
					foreach (SMCellDef fs in myList)
					{
						string txt = (IsDefault(fs)? "*" : "")+fs.FieldNameList;
						sw.WriteLine(txt);
					}
					sw.Close();
				}
			}
			catch
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Replaces the current list with a predefined list of cell sets
		/// </summary>
		public void InitBuiltInCellDefs()
		{
			Clear();

			// CreateDefault is added first and so becomes the default.
			Add(SMCellDef.CreateDefault());
			Add(SMCellDef.CreateLastOnly());
			Add(SMCellDef.CreateLastChg());
			Add(SMCellDef.CreateSettleOnly());
			Add(SMCellDef.CreateSettleSChg());
		}

		private void updateDefault()
		{
			// The rules are: an empty list has no default, a missing default becomes the first
			// entry, and a default absent from the list is appended to it.
			if (IsEmpty)
			{
				myDefault = null;
				return;
			}
			if (myDefault == null)
			{
				myDefault = (SMCellDef) myList[0];
				return;
			}
			if (!Contains(myDefault))
			{
				myList.Add(myDefault);
			}
		}

	}
}
