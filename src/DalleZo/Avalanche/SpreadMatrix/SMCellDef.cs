/*
 * Holds an ordered list of spread-matrix fields that defines what one cell shows, one field per
 * row. Callers reach a field by row index and then take one of its two record fields by column
 * index, or ask the field to build a DDE or RTD link string for given symbols. The field list can
 * be set from names or a comma-separated name string, each name resolved through SMField.Find. It
 * is saved and loaded as NamedValues, so only the field names persist. Static factories build
 * preset layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;                            // stream
using System.Runtime.Serialization;         // IFormatter

using DalleZo.Utility;                 // ILoadSave
using DalleZo.Utility.Serialization;   // NamedValues

using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.SpreadMatrix
{
	public class SMCellDef:CollectionBase,INamedLoadSave
	{
		/// <summary>
		/// Only a label: nothing here parses it or derives the field list from it, so it can
		/// disagree with the fields held.
		/// </summary>
		private string myName="";

		#region contructors

		public SMCellDef()
		{
		}
		/// <summary>
		/// Adds the same field objects the other definition holds, not copies of them, so Clone
		/// gives a shallow copy.
		/// </summary>
		public SMCellDef(SMCellDef other)
		{
			for(int i=0;i<other.Count;i++)
			{
				Add(other[i]);
			}
		}
		public SMCellDef(string[] fldNames)
		{
			FieldNames=fldNames;
		}
		public SMCellDef(string fldNameList)
		{
			FieldNameList=fldNameList;
		}
		#endregion

		#region CRUD

		public bool IsEmpty
		{
			get{return List.Count==0;}
		}
		public void Add(SMField item)
		{
			List.Add(item);
		}
		public void AddAt(int index,SMField item)
		{
			List.Insert(index,item);
		}
		public void Remove(SMField item)
		{
			List.Remove(item);
		}
		public SMField this [int index]
		{
			get{return List[index] as SMField;}
		}
		public void CopyTo(Array array,int index)
		{
			List.CopyTo(array,index);
		}
		#endregion

		/// <summary>
		/// Returns SMField.Empty rather than null when no field matches, unlike GetFieldAt, which
		/// returns null when the row is out of range.
		/// </summary>
		public SMField FindByName(string colName)
		{
			foreach(SMField c in List)
			{
				if(c.Is(colName))
				{
					return c;
				}
			}
            return SMField.Empty;
		}
		
		public string Name
		{
			get{return myName;}
			set{myName=value;}
		}
		/// <summary>
		/// each field is one row
		/// </summary>
		public int NRows
		{
			get{return Count;}
		}
		/// <summary>
		/// either 1 or 2
		/// </summary>
		public int NCols
		{
			// Any double-record field widens the whole cell to two columns; an empty definition
			// still reports one column.
			get
            {
                foreach(SMField fld in List)
                {
                    if(fld.IsDoubleRecordFiled)
                    {
                        return 2;
                    }
                }
                return 1;
            }
		}
        public int NSingleRows
        {
            get
            {
                int nSglRows = 0;
                foreach(SMField fld in this)
                {
                    if(fld.IsSingleRecordField)
                    {
                        nSglRows++;
                    }
                }
                return nSglRows;
            }
        }
        public int NDoubleRows
        {
            get
            {
                int nDblRows = 0;
                foreach(SMField fld in this)
                {
                    if(fld.IsDoubleRecordFiled)
                    {
                        nDblRows++;
                    }
                }
                return nDblRows;
            }
        }
        public SMField GetFieldAt(int rowIndex)
        {
            // Out-of-range rows give null instead of throwing, and the link methods below rely on
            // this to return an empty string.
            if(rowIndex<0 || rowIndex>=NRows)
            {
                return null;
            }
            return this[rowIndex];
        }
        public string GetNameAt(int rowIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field!=null)
            {
                return field.Name;
            }
            return string.Empty;
        }
		/// <summary>
		/// Column 0 maps to Fld1 and column 1 to Fld2; any other column, or a bad row, gives null.
		/// </summary>
		public RecordField GetRecordFieldAt(int rowIndex,int colIndex)
		{
            SMField field=GetFieldAt(rowIndex);
			if(field==null)
			{
                return null;
			}
			if(colIndex==0)
			{
				return field.Fld1;
			}
			if(colIndex==1)
			{
				return field.Fld2;
			}
			return null;
		}

        /// <summary>
        /// The link methods below all check the row the same way and then pass the symbols and
        /// column to the field, which builds the string.
        /// </summary>
        public string GetDdeLink(string sym,int rowIndex,int colIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field==null)
            {
                return string.Empty;
            }
            return field.GetDdeLink(sym,colIndex);
        }
        public string GetDdeLinkDiff(string sym1,string sym2,int rowIndex,int colIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field==null)
            {
                return string.Empty;
            }
            return field.GetDdeLinkDiff(sym1,sym2,colIndex);
        }
        public string GetDdeLinkMax(string sym1,string sym2,int rowIndex,int colIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field==null)
            {
                return string.Empty;
            }
            return field.GetDdeLinkMax(sym1,sym2,colIndex);
        }

        public string GetRtdLink(string sym,int rowIndex,int colIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field==null)
            {
                return string.Empty;
            }
            return field.GetRtdLink(sym,colIndex);
        }
        public string GetRtdLinkDiff(string sym1,string sym2,int rowIndex,int colIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field==null)
            {
                return string.Empty;
            }
            return field.GetRtdLinkDiff(sym1,sym2,colIndex);
        }
        public string GetRtdLinkMax(string sym1,string sym2,int rowIndex,int colIndex)
        {
            SMField field=GetFieldAt(rowIndex);
            if(field==null)
            {
                return string.Empty;
            }
            return field.GetRtdLinkMax(sym1,sym2,colIndex);
        }

		public string[] FieldNames
		{
			get
			{
				string[] names=new string[Count];
				for(int i=0;i<Count;i++)
				{
					// Empty fields are written as empty strings, so the array always keeps one
					// entry per row and stays aligned with row indices.
					names[i]=this[i].IsEmpty? string.Empty: this[i].Name;
				}
				return names;
			}
			set
			{
				// Replaces the whole list; value must not be null, or the foreach throws after the
				// list has already been cleared.
				List.Clear();
				foreach(string name in value)
				{
					SMField fld=SMField.Find(name);
					// Names that Find cannot resolve are dropped without notice, so the result can
					// have fewer rows than names given.
					if(!fld.IsEmpty)
					{
						Add(fld);
					}
				}
			}
		}

		public string FieldNameList
		{
			get
			{
				string[] names=FieldNames;
				return string.Join(",",names);
			}
			set
			{
				// Splits on commas without trimming, so "Last, Chg" passes " Chg" with its leading
				// space to SMField.Find. For example, "Last,Chg" becomes the array {"Last","Chg"}.
				string[] names=value.Split(',');
				FieldNames=names;
			}
		}

		#region persistence INamedLoadSave

		public NamedValues GetNamedValues(string name)
		{
			NamedValues nvs=new NamedValues(name);
			// Only the names are stored; on load each field is looked up again by name through the
			// FieldNames setter.
			nvs["Names"]=FieldNames;
			return nvs;
		}
		public void SetNamedValues(NamedValues nvs)
		{
			// Clearing first means a null NamedValues leaves an empty definition rather than the
			// previous fields.
			List.Clear();
			if(nvs!=null)
			{
                FieldNames=(string[]) nvs["Names"];
			}
		}
		public void Load(IFormatter formatter, Stream stream)
		{
			object obj=formatter.Deserialize(stream);
			// If the stream holds something other than NamedValues, the as-cast yields null and
			// the definition ends up empty.
			NamedValues nvs=obj as NamedValues;
			SetNamedValues(nvs);
		}
		public void Save(IFormatter formatter, Stream stream)
		{
			// The key "Names" is what SetNamedValues reads back, so the two methods must keep
			// using the same key.
			NamedValues nvs=GetNamedValues("FieldList");
			formatter.Serialize(stream,nvs);
		}
		#endregion
		
		public bool IsEqualContent(SMCellDef otherCol)
		{
            if(otherCol==null)
			{
				return false;
			}
			// Compares position by position, so the same fields in a different order count as
			// different.
			if(Count!=otherCol.Count)
			{
				return false;
			}
			for(int i=0;i<Count;i++)
			{
				SMField fld=this[i];
				SMField otherFld=otherCol[i];
				if(!fld.Equals(otherFld))
				{
					return false;
				}
			}
			return true;
		}
		
		public SMCellDef Clone()
		{
			return new SMCellDef(this);
		}
		
        public static SMCellDef Create(string[] fldNames)
        {
            // A null name array falls back to the default layout instead of producing an empty
            // definition.
            if(fldNames==null)
            {
                return CreateDefault();
            }
            return new SMCellDef(fldNames);
        }
        public static SMCellDef CreateFull()
        {
            SMCellDef colDef=new SMCellDef();
            colDef.Name="Full";
            // Adds the fields in the order SMField.ALL lists them.
            foreach(SMField field in SMField.ALL)
            {
                colDef.Add(field);
            }
            return colDef;
        }
		public static SMCellDef CreateDefault()
		{
			SMCellDef colDef=new SMCellDef();
			// Five rows: bid/ask, bid/ask size, last, change and new settle.
			colDef.Name="BA,Size,Last,Chg,Settle";
			colDef.Add(SMField.BidAsk);
			colDef.Add(SMField.BidAskSize);
			colDef.Add(SMField.Last);
			colDef.Add(SMField.Chg);
			colDef.Add(SMField.NewSettle);
			return colDef;
		}
		public static SMCellDef CreateLastOnly()
		{
			SMCellDef colDef=new SMCellDef();
			colDef.Name="Last";
			colDef.Add(SMField.Last);
			return colDef;
		}
		public static SMCellDef CreateLastChg()
		{
			SMCellDef colDef=new SMCellDef();
			colDef.Name="Last,Chg";
			colDef.Add(SMField.Last);
			colDef.Add(SMField.Chg);
			return colDef;
		}
		public static SMCellDef CreateSettleOnly()
		{
			SMCellDef colDef=new SMCellDef();
			colDef.Name="Settle";
			colDef.Add(SMField.NewSettle);
			return colDef;
		}
		public static SMCellDef CreateSettleChg()
		{
			SMCellDef colDef=new SMCellDef();
			colDef.Name="Settle,Chg";
			colDef.Add(SMField.NewSettle);
			colDef.Add(SMField.Chg);
			return colDef;
		}
		public static SMCellDef CreateSettleSChg()
		{
			SMCellDef colDef=new SMCellDef();
			colDef.Name="Settle,SChg";
			colDef.Add(SMField.NewSettle);
			colDef.Add(SMField.SettleChg);
			return colDef;
		}

	}
}
