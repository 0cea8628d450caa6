/*
 * A serialization surrogate for RefCounted objects that optionally wraps a surrogate from a
 * further selector. Writing and reading each try the wrapped surrogate, then ISerializable, then
 * reflected fields. After reading, it ensures a count of at least one and adds the object to a
 * list shared with RefCountedSurrogateSelector, which decrements the recorded objects later.
 */
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;

using DalleZo.Utility.Serialization;


namespace DalleZo.Utility
{
	public class RefCountedSurrogate : ISerializationSurrogate
	{
		/// <summary>
		/// Set from the next selector in the chain; null when that selector offered no surrogate.
		/// </summary>
		private ISerializationSurrogate myTargetSurrogate;
		private ISurrogateSelector myTargetSelector;
		private ArrayList myObjects;

		public RefCountedSurrogate(ISerializationSurrogate targetSurrogate, ISurrogateSelector targetSelector, ArrayList objects)
		{
			myTargetSurrogate = targetSurrogate;
			myTargetSelector = targetSelector;
			myObjects = objects;
		}

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
		{
			// With no info there is nowhere to write, so nothing is done.
			if (info == null)
				return;

			if (myTargetSurrogate != null)
			{
				myTargetSurrogate.GetObjectData(obj, info, context);
				return;
			}

			if (obj is ISerializable)
			{
				ISerializable iser = obj as ISerializable;
				iser.GetObjectData(info, context);
				return;
			}

			FieldInfo[] fields = SerializationHelpers.GetSerializableFields(obj.GetType());
			object[] values = FormatterServices.GetObjectData(obj, fields);

			for (int ii = 0; ii < fields.Length; ii++)
				info.AddValue(SerializationHelpers.GetFieldNameForSerialization(fields[ii]), values[ii]);
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
		{
			if (info == null)
				return obj;

			if (myTargetSurrogate != null)
				myTargetSurrogate.SetObjectData(obj, info, context, myTargetSelector);
			else if (obj is ISerializable)
			{
				ConstructorInfo ci = SerializationHelpers.GetISerializationConstructor(obj.GetType());
				// Invokes the serialization constructor on the already allocated obj rather than
				// creating a new instance.
				ci.Invoke(obj, new object[] { info, context });
			}
			else
			{
				FieldInfo[] fields = SerializationHelpers.GetSerializableFields(obj.GetType());
				foreach (FieldInfo fi in fields)
				{
					string fieldName = SerializationHelpers.GetFieldNameForSerialization(fi);
					// Primitive fields are requested by their exact type, all other fields as
					// object.
					object value = info.GetValue(fieldName, fi.FieldType.IsPrimitive ? fi.FieldType : typeof(object));
					fi.SetValue(obj, value);
				}
			}

			if (obj is RefCounted)
			{
				RefCounted refCounted = (RefCounted)obj;
				if (refCounted.RefCount == 0) // if the custom deserialization logic failed to preserve RefCount
					refCounted.IncrementRefCount();
				// Every deserialized RefCounted is recorded, whatever its count was.
				myObjects.Add(refCounted);
			}

			return obj;
		}
	}
}
