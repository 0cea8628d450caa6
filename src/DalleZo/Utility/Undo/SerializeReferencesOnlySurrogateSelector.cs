/*
 * A surrogate selector and its surrogate make the formatter write marked fields as references
 * instead of object graphs. For each type, the selector decides whether any serializable field
 * carries AppDomainLifetimeAttribute, or SerializeReferenceOnlyAttribute when not restricted to
 * lifetime fields, and caches the answer. It returns its one shared surrogate for those types and
 * passes every other type down the chain. The surrogate writes reference-only fields as object
 * path strings from the ObjectPathManager and lifetime fields as keys from the SimpleObjectKeyMap,
 * and on reading resolves them back through the same two objects. The selector hands its flag to
 * the surrogate, so both agree on which attributes count.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;

namespace DalleZo.Utility.Undo {
	public class SerializeReferencesOnlySurrogateSelector : DalleZo.Utility.Serialization.ConvenientSurrogateSelectorBase {

		SerializeReferencesOnlySerializationSurrogate mySurrogate;
		bool myHandleOnlyAppDomainLifetimeObjects;

		public SerializeReferencesOnlySurrogateSelector(ObjectPathManager pathManager, SimpleObjectKeyMap persistentObjects, bool handleOnlyAppDomainLifetimeObjects) {
			mySurrogate = new SerializeReferencesOnlySerializationSurrogate(pathManager, persistentObjects, handleOnlyAppDomainLifetimeObjects);
			myHandleOnlyAppDomainLifetimeObjects = handleOnlyAppDomainLifetimeObjects;
		}

		/// <summary>
		/// Caches per type, as a boxed bool, whether this selector handles it; a null lookup means
		/// the type is unchecked, so false results are cached too.
		/// </summary>
		Hashtable myTypeToContainsSerializeReferencesOnly = new Hashtable();

		public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector) {
			object cachedResult = myTypeToContainsSerializeReferencesOnly[type];
			bool result = false;
			if (cachedResult != null)
				result = (bool)cachedResult;
			else {
				// ISerializable types skip the field scan and cache false, so they always go to
				// the next selector.
				if (!typeof(ISerializable).IsAssignableFrom(type))
					result = TypeContainsSerializeReferencesOnlyFields(type, context);
				myTypeToContainsSerializeReferencesOnly[type] = result;
			}
			if (result) {
				selector = this;
				return mySurrogate;
			} else {
				ISurrogateSelector ns = GetNextSelector();
				if (ns != null) {
					return ns.GetSurrogate(type, context, out selector);
				} else {
					selector = null;
					return null;
				}
			}
		}

		bool TypeContainsSerializeReferencesOnlyFields(Type t, StreamingContext context) {
			MemberInfo[] mi = System.Runtime.Serialization.FormatterServices.GetSerializableMembers(t, context);
			FieldInfo[] fi = new FieldInfo[mi.Length];
			mi.CopyTo(fi, 0);
			foreach (FieldInfo f in fi) {
				DalleZo.Utility.Serialization.SerializationHelpers.GetFieldNameForSerialization(f);
				object[] referenceOnlyAttributes = f.GetCustomAttributes(typeof(SerializeReferenceOnlyAttribute), false);
				object[] lifetimeAttributes = f.GetCustomAttributes(typeof(AppDomainLifetimeAttribute), false);
				// && binds before ||, so a lifetime field always counts, while a reference-only
				// field counts only when the flag is false; with the flag true, a field marked
				// only SerializeReferenceOnly is ignored.
				if (!this.myHandleOnlyAppDomainLifetimeObjects && referenceOnlyAttributes.Length != 0 || lifetimeAttributes.Length != 0) return true;
			}
			return false;
		}
	}

	public class SerializeReferencesOnlySerializationSurrogate : ISerializationSurrogate {

		ObjectPathManager myPathManager;
		bool myHandleOnlyAppDomainLifetimeObjects;
		SimpleObjectKeyMap myPersistentObjects;

		public SerializeReferencesOnlySerializationSurrogate(ObjectPathManager pathManager, SimpleObjectKeyMap persistentObjects, bool handleOnlyAppDomainLifetimeObjects) {
			myPathManager = pathManager;
			myPersistentObjects = persistentObjects;
			myHandleOnlyAppDomainLifetimeObjects = handleOnlyAppDomainLifetimeObjects;
		}

		public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) {
			if (info == null) return;
			// The selector never returns this surrogate for ISerializable types, so this branch
			// covers direct use and defers to the object.
			if (obj is ISerializable) {
				((ISerializable)obj).GetObjectData(info, context);
			} else {
				// we know thet obj has fields tagged [SerializeReferenceOnly] or [AppDomainLifetime],
				// so we know it's not implementing ISerializable. So it has its own fields to serialize.
				MemberInfo[] mi = System.Runtime.Serialization.FormatterServices.GetSerializableMembers(obj.GetType(), context);
				FieldInfo[] fi = new FieldInfo[mi.Length];
				mi.CopyTo(fi, 0);
				foreach (FieldInfo f in fi) {
					string fieldName = DalleZo.Utility.Serialization.SerializationHelpers.GetFieldNameForSerialization(f);
					object[] referenceOnlyAttributes = f.GetCustomAttributes(typeof(SerializeReferenceOnlyAttribute), false);
					object[] lifetimeAttributes = f.GetCustomAttributes(typeof(AppDomainLifetimeAttribute), false);
					object v = f.GetValue(obj);
					if (!myHandleOnlyAppDomainLifetimeObjects && referenceOnlyAttributes.Length != 0) {
						// The field value is cast to DomObject and stored as the string form of
						// its object path, not as the object.
						info.AddValue(fieldName, myPathManager.GetObjectPath((DomObject)v).ToString());
					} else if (lifetimeAttributes.Length != 0) {
						if (v != null) {
							info.AddValue(fieldName, PersistentObjectToKey(v));
						} else {
							// Null is written as an unsigned zero rather than a key string.
							info.AddValue(fieldName, 0UL);
						}
					} else info.AddValue(fieldName, v);		// defensive
				}
			}
		}

		public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) {
			if (obj is ISerializable) {
				// The ISerializable constructor is invoked on the existing instance, so it fills
				// obj in place instead of creating a new object.
				ConstructorInfo ci = obj.GetType().GetConstructor(DalleZo.Utility.Serialization.SerializationHelpers.ISerializableConstructorSignature);
				ci.Invoke(obj, new object[] { info, context });
			} else {
				// we know thet obj has fields tagged [SerializeReferenceOnly] or [AppDomainLifetime],
				// so we know it's not implementing ISerializable. So it has its own fields to serialize.
				MemberInfo[] mi = System.Runtime.Serialization.FormatterServices.GetSerializableMembers(obj.GetType(), context);
				FieldInfo[] fi = new FieldInfo[mi.Length];
				mi.CopyTo(fi, 0);
				foreach (FieldInfo f in fi) {
					string fieldName = DalleZo.Utility.Serialization.SerializationHelpers.GetFieldNameForSerialization(f);
					object[] referenceOnlyAttributes = f.GetCustomAttributes(typeof(SerializeReferenceOnlyAttribute), false);
					object[] lifetimeAttributes = f.GetCustomAttributes(typeof(AppDomainLifetimeAttribute), false);
					object v = null;
					// The same flag and attribute tests as in GetObjectData choose the branch, so
					// each field is read back in the form it was written.
					if (!myHandleOnlyAppDomainLifetimeObjects && referenceOnlyAttributes.Length != 0) {
						string s = info.GetString(fieldName);
						v = myPathManager.Resolve(ObjectPath.Parse(s));
					} else if (lifetimeAttributes.Length != 0) {
						// A string value is a key; the 0 written for null is read back as null.
						string k = info.GetValue(fieldName, typeof(object)) as string;
						v = k != null ? KeyToPersistentObject(k) : null;
					} else v = info.GetValue(fieldName, f.FieldType);	// defensive
					f.SetValue(obj, v);
				}
			}
			// Returns the instance it filled.
			return obj;
		}

		private string PersistentObjectToKey(object o) {
			return myPersistentObjects.GetKey(o);
		}

		private object KeyToPersistentObject(string key) {
			return myPersistentObjects.GetObject(key);
		}
	}

}
