/*
 * Two-way map between string keys and objects, filled by Register. GetKey returns an empty string
 * for null, and both lookups pass a missing entry to Param.NotNull as null.
 */
using System.Collections;

namespace DalleZo.Utility.Undo
{
	public class SimpleObjectKeyMap
	{
		private Hashtable myKeyToObjectMap = new Hashtable();
		private Hashtable myObjectToKeyMap = new Hashtable();

		public string GetKey( object obj )
		{
			if ( obj == null )
				return "";

			string key = (string)myObjectToKeyMap[ obj ];
			Param.NotNull( key );
			return key;
		}

		public object GetObject( string key )
		{
			object obj = myKeyToObjectMap[ key ];
			Param.NotNull( obj );
			return obj;
		}

		public void Register( string key, object obj )
		{
			Param.NotNull( key );
			Param.NotNull( obj );
			// Registering an object again under a new key leaves the old key mapped to it as well.
			myObjectToKeyMap[ obj ] = key;
			myKeyToObjectMap[ key ] = obj;
		}
	}
}
