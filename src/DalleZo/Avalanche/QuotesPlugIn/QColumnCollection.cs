/*
 * A typed list of SQColumn entries that persists itself as a list of column names. Save writes a
 * NamedValues holding those names, while Load accepts either that form or a count followed by that
 * many name strings. Either way each column is rebuilt from its name, and columns whose field is
 * not presentable are dropped.
 */
#region Using directives

using System;
using System.Collections;
using System.Runtime.Serialization;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

#endregion

namespace DalleZo.Avalanche.QuotesPlugIn 
{
	public class QColumnCollection : CollectionBase, INamedLoadSave
	{
	
		public QColumnCollection()
		{
		}
		
		/// <summary>
		/// Copy constructor
		/// </summary>
		public QColumnCollection( QColumnCollection other )
		{
			for ( int i = 0; i < other.Count; ++i )
				Add( other[i] );
		}

		
		public void Add(SQColumn item)
		{
			List.Add(item);
		}

		public void AddAt(int index, SQColumn item)
		{
			List.Insert(index, item);
		}

		public void Remove(SQColumn item)
		{
			List.Remove(item);
		}

		public SQColumn this[ int index ]
		{
			get { return (SQColumn) List[index]; }
		}

		public void CopyTo(Array array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Linear scan comparing fld.Name exactly, returning the first match; on a miss col is set
		/// to default(SQColumn) and the result is false.
		/// </summary>
		public bool FindByName( string colName, out SQColumn col )
		{
			foreach ( object obj in List )
			{
				SQColumn c = (SQColumn) obj;
				if ( c.fld.Name == colName )
				{
					col = c;
					return true;
				}
			}
			col = default(SQColumn);
			return false;
		}

		private string myName = "";
		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}

		public string[] ColumnNames
		{
			get
			{
				string[] names = new string[Count];
				for ( int i = 0; i < Count; ++i )
					names[i] = this[i].ColumnName;
				return names;
			}
			// Clears first, so the collection holds only presentable columns from the new names
			// and may end up shorter than value.
			set
			{
				List.Clear();
				foreach ( string s in value )
				{
					SQColumn c = new SQColumn( s );
					if ( c.fld.IsPresentable ) // excluding computed columns which do not exist in database anymore
						Add( c );
				}
			}
		}


		#region Serialization

		public void Load( IFormatter formatter, System.IO.Stream stream )
		{
			List.Clear();
			object loadResult = formatter.Deserialize( stream );
			if ( loadResult is NamedValues )
			{
				NamedValues nv = loadResult as NamedValues;
				ColumnNames = (string[]) nv["Names"];
				return;
			}
			// A stream not holding NamedValues must start with a boxed int count, or this cast
			// throws.
			int n = (int)loadResult;
			for ( int i = 0; i < n; ++i)
			{
				string s = (string) formatter.Deserialize( stream );
				SQColumn c = new SQColumn( s );
				if ( c.fld.IsPresentable ) // excluding computed columns which do not exist in database anymore
					Add( c );
			}
		}


		public void Save( IFormatter formatter, System.IO.Stream stream )
		{
			NamedValues nv = new NamedValues("Columns");
			nv["Names"] = ColumnNames;
			formatter.Serialize( stream, nv );
		}

		#endregion



		#region Comparison helpers
		/// <summary>
		/// Comparison is positional, so the same columns in a different order are not equal.
		/// </summary>
		public bool IsEqualContent( QColumnCollection otherCol )
		{
			if ( otherCol == null )
				return false;
			if ( Count != otherCol.Count )
				return false;
			for ( int i = 0; i < Count; ++i )
			{
				if ( !this[i].Equals(otherCol[i]) )
					return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Builds a new list through the copy constructor, adding the same items in the same order.
		/// </summary>
		public QColumnCollection Clone()
		{
			return new QColumnCollection( this );
		}



	}
}
