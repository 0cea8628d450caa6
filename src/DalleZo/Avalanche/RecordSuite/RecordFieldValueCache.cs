/*
 * Maps field IDs to the latest known value for one record in a Hashtable, where a null value means
 * there is no entry. Setting null removes the entry and reading an absent field returns null.
 * Dispose clears the table and releases it, after which any other call throws on the null table.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.RecordSuite
{
	//Keeps track of latest field values for a single record.
	public class RecordFieldValueCache : IDisposable
	{
		public void Dispose()
		{
			Clear();
			myValuesByFldID = null;
		}

		public bool Contains(RecordField fld)
		{
			// Null is never stored, so a null read means the field is absent.
			return (null != myValuesByFldID[fld.ID]);
		}
		
		public object Read(RecordField fld)
		{
			return myValuesByFldID[fld.ID];
		}

		public object this[RecordField fld]
		{
			get { return Read(fld); }

			set
			{
				if (null == value)
				{
					//value == null means drop the entry.
					myValuesByFldID.Remove(fld.ID);
				}
				else
				{
					myValuesByFldID[fld.ID] = value;
				}
			}
		}

		public void Clear()
		{
			myValuesByFldID.Clear();
		}

		public void Clear(RecordField[] flds)
		{
			foreach (RecordField f in flds)
			{
				// Each field is removed by ID; fields with no entry are passed over.
				myValuesByFldID.Remove(f.ID);
			}
		}

		public void Clear(IRecordFieldSet fldSet)
		{
			Clear(fldSet.AsArray);
		}

		//
		// Performance Information
		//
		public static double HitRatio
		{
			get
			{
				// Always NaN, because no hits or misses are counted.
				return double.NaN;
			}
		}

		private Hashtable myValuesByFldID = new Hashtable();
	}
}
