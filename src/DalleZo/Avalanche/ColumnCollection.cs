/*
 * A named, ordered list of columns that can be saved and loaded through a formatter, compared
 * element by element with another list, and rebuilt from a plain list of column names. Saving
 * writes only the column names. Loading therefore recreates each column with new T() and sets just
 * its ColumnName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.IO;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche
{
	public class ColumnCollection<T> : List<T>, INamedLoadSave
		where T : IColumn, new ()
	{
		private string							myName                  = "";

		public ColumnCollection() : base()
		{
		}

		public ColumnCollection(string name) : base()
		{
			myName = name;
		}

		public ColumnCollection(string name, IList<T> list)
			: this()
		{
			myName = name;
			foreach (T t in list)
				this.Add(t);
		}

		public ColumnCollection(ColumnCollection<T> other)
			: this()
		{
			for (int fieldIndex = 0; fieldIndex < other.Count; fieldIndex++)
				this.Add(other[fieldIndex]);
		}

		public bool FindByName(string colName, out T col)
		{
			bool result = false;
			// After the first match, result stays true, so the predicate passes from there on and
			// FirstOrDefault returns the first column whose FieldName equals colName exactly. With
			// no match, col is default(T) and false is returned.
			col = this.Where((c) => result = result || c.FieldName == colName).FirstOrDefault();

			return result;
		}

		public string Name
		{
			get
			{
				return myName;
			}
			set
			{
				myName = value;
			}
		}


		public string[] ColumnNames
		{
			get
			{
				string[] result = new string[Count];
				for (int i = 0; i < this.Count; i++)
					result[i] = this[i].ColumnName;
				return result;
			}
			set
			{
				Clear();
				foreach (string col in value)
				{
					// Replaces all columns: each name becomes a new column with only ColumnName
					// set.
					var column = new T() { ColumnName = col };
					Add(column);
				}
			}
		}

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			Clear();
			Object savedObject;
			savedObject = formatter.Deserialize(stream);
			// Two saved layouts are accepted: a NamedValues holding a Names array, or an int count
			// followed by that many name strings. Save writes only the first layout.
			if (savedObject is NamedValues)
			{
				NamedValues nv = savedObject as NamedValues;
				this.ColumnNames = (string[])nv["Names"];
			}
			else
			{
				int cnt = (int)savedObject;
				for (int fieldIndex = 0; fieldIndex < cnt; fieldIndex++)
				{
					string fieldName = (string)formatter.Deserialize(stream);
					var column = new T() { ColumnName = fieldName };
					this.Add(column);
				}
			}
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
		{
			NamedValues nv = new NamedValues("Columns");
			nv["Names"] = this.ColumnNames;
			formatter.Serialize(stream, nv);
		}

		public bool IsEqualContent(ColumnCollection<T> otherCol)
		{
			if (otherCol == null)
				return false;
			if (this.Count != otherCol.Count)
				return false;
			for (int i = 0; i < this.Count; i++)
			{
				// Order matters: the same columns in another order are not equal.
				if (!this[i].Equals(otherCol[i]))
					return false;
			}
			return true;
		}

		public ColumnCollection<T> Clone()
		{
			return new ColumnCollection<T>(this);
		}
	}
}
