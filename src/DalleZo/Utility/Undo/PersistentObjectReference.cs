/*
 * Holds an object as an id in the shared SimpleObjectIdMap and not as a direct reference, so
 * serialization stores only the number, and Reference looks the object up again on each read.
 */
using System;

namespace DalleZo.Utility.Undo
{
	[Serializable]
	public class PersistentObjectReference
	{
		ulong myId;

		public PersistentObjectReference( object obj )
		{
			Reference = obj;
		}

		public object Reference
		{
			get
			{
				// An id no longer in the map, e.g. after RemoveObject, reads back as null, and
				// null is stored as id 0.
				return SimpleObjectIdMap.Instance.GetObject( myId );
			}
			set
			{
				myId = SimpleObjectIdMap.Instance.GetId( value );
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class SerializeReferenceOnlyAttribute : Attribute
	{
		public SerializeReferenceOnlyAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class AppDomainLifetimeAttribute : Attribute
	{
		public AppDomainLifetimeAttribute()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class RecordAfterExecuteAttribute : Attribute
	{
		public RecordAfterExecuteAttribute()
		{
		}
	}
}
