/*
 * Lets any object take part as a DomObject by holding it in WrappedObject.
 */
using System;

namespace DalleZo.Utility.Undo
{
	public class DomObjectWrapper : DomObject
	{
		public readonly Object WrappedObject;

		public DomObjectWrapper( Object obj )
		{
			WrappedObject = obj;
		}
	}
}
