/*
 * Holds MainForm objects in a typed list over CollectionBase, runs Param membership checks before
 * Add, Insert and Remove, and exposes each form as a DOM sub-object.
 */
using System;
using System.Collections;
using System.Security.Permissions;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace AvalancheUI {

	internal class MainFormCollection: CollectionBase, DomObjectContainer
	{

		public MainForm this[int index]
		{
			get { return (MainForm)List[index]; }
			set { List[index]=value; }
		}
		public void Add (MainForm f)
		{
			Param.NotPartOf (List, f);

			List.Add (f);
		}
		public void Remove (MainForm f)
		{
			Param.PartOf (List, f);
			List.Remove (f);
		}
		public void Insert (int index, MainForm f)
		{
			Param.NotPartOf (List, f);
			List.Insert (index, f);
		}
		public int IndexOf (MainForm f)
		{
			Param.NotNull (f);

			return List.IndexOf (f);
		}
		/// <summary>
		/// Keys are positions as text, such as "0" and "1", so an Insert or Remove shifts the keys
		/// of later forms.
		/// </summary>
		public void GetDomSubObjects( DomObjectCollection collection )
		{
			for ( int i = 0 ; i < this.Count ; ++i )
				collection.Add( i.ToString() , this[i] ) ; 
		}
	}
}
