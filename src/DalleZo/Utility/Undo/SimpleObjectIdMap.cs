/*
 * Gives each object a ulong id and keeps two Hashtables in step, so either one can be found from
 * the other. Ids start at 1 because 0 stands for null. SaveObjectId writes an object's id to a
 * formatter stream and can drop the mapping. RestoreObjectId reads an id back and binds it to the
 * given object, so GetObject with that id now finds that object. Instance lazily creates one map
 * held in a static field.
 */
using System;
using System.Collections;

namespace DalleZo.Utility.Undo
{
	public class SimpleObjectIdMap
	{
		static SimpleObjectIdMap ourMap; // singleton

		Hashtable myIdToObjectMap = new Hashtable();
		Hashtable myObjectToIdMap = new Hashtable();
		
		ulong	  myNextId = 1;

		void dbg( string msg, object obj, ulong id )
		{
		}

		public ulong GetId( object obj )
		{
			// Null always maps to 0, and no object ever receives 0.
			if ( obj == null ) return 0;

			if ( myObjectToIdMap.Contains( obj ) )
			{
				return (ulong)myObjectToIdMap[ obj ];
			}

			// The returned id only becomes taken when it is stored below, which pushes the next
			// call past it.
			ulong newId = nextFreeId();
			myObjectToIdMap[ obj ] = newId;
			myIdToObjectMap[ newId ] = obj;
			dbg( "id created:", obj, newId );
			return newId;
		}

		public object GetObject( ulong id )
		{
			return myIdToObjectMap[ id ];
		}

		public void RemoveObject( object obj )
		{
			if ( !myObjectToIdMap.Contains( obj ) )
				return;

			ulong id = (ulong)myObjectToIdMap[ obj ];
			myObjectToIdMap.Remove( obj );
			myIdToObjectMap.Remove( id );
			dbg( "RemoveObject:", obj, id );
		}

		public void SaveObjectId( object obj, System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream, bool remove )
		{
			ulong id = GetId( obj );
			formatter.Serialize( stream, id );
			if ( remove )
				RemoveObject( obj );
			dbg( "SaveObjectId:", obj, id );
		}

		public void RestoreObjectId( object obj, System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream )
		{
			ulong id = (ulong)formatter.Deserialize( stream );
			// Entries are overwritten without checks: an id already bound to another object now
			// points to obj.
			myObjectToIdMap[ obj ] = id;
			myIdToObjectMap[ id ] = obj;
			dbg( "RestoreObjectId:", obj, id );
		}

		private ulong nextFreeId()
		{
			// Skips 0 and any id already bound, including restored ones. If the id was freed by
			// RemoveObject, e.g. id 1 given and then removed, the next GetId hands out 1 again.
			while ( myNextId == 0 || myIdToObjectMap.Contains( myNextId ) )
				++myNextId;

			return myNextId;
		}

		// singleton stuff
		public static SimpleObjectIdMap Instance
		{
			get
			{						
				if ( ourMap == null )
					ourMap = new SimpleObjectIdMap();

				return ourMap;
			}
		}
	}
}
