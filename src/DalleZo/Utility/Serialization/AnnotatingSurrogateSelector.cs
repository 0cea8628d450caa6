/*
 * Wraps serialization so each object passing through a formatter gets extra annotation data
 * written after its normal state and read back after it is restored. The selector hands out a
 * surrogate that either delegates to a chained selector's surrogate or serializes the object
 * itself, through ISerializable or its serializable fields. In both cases it then calls the adder
 * or reader delegate on the same SerializationInfo.
 */
namespace DalleZo.Utility.Serialization {
	using System;
	using System.Reflection;
	using System.Runtime.Serialization;
	using DalleZo.Utility;

	public class AnnotatingSurrogateSelector : ConvenientSurrogateSelectorBase {
		private class AnnotatingSerializationSurrogate : ISerializationSurrogate {
			private ISerializationSurrogate myUnderlyingSurrogate;
			private ISurrogateSelector myUnderlyingSelector;
			private AnnotationDataAdder myAnnotationDataAdder;
			private AnnotationDataReader myAnnotationDataReader;

			/// <summary>
			/// Creates an AnnotatingSerializationSurrogate that wraps all calls to the default Object-Serializing-routines
			/// </summary>
			public AnnotatingSerializationSurrogate(AnnotationDataAdder adder, AnnotationDataReader reader) {
				myAnnotationDataAdder = adder;
				myAnnotationDataReader = reader;
			}

			/// <summary>
			/// Creates an AnnotatingSerializationSurrogate that wraps all calls to the given Object-Serializing-routines
			/// </summary>
			public AnnotatingSerializationSurrogate(ISerializationSurrogate underlyingSurrogate, ISurrogateSelector underlyingSelector, AnnotationDataAdder adder, AnnotationDataReader reader) {
				myUnderlyingSurrogate = underlyingSurrogate;
				myUnderlyingSelector = underlyingSelector;
				myAnnotationDataAdder = adder;
				myAnnotationDataReader = reader;
			}

			/// <summary>
			/// Copies the member array into a FieldInfo array; the serializable members returned
			/// for a type are its fields, so each element fits.
			/// </summary>
			private static FieldInfo[] GetSerializableFields(Type t) {
				MemberInfo[] members = FormatterServices.GetSerializableMembers(t);
				FieldInfo[] fields = new FieldInfo[members.Length];
				members.CopyTo(fields, 0);
				return fields;
			}

			/// <summary>
			/// Writes the object's own state first, then lets the adder append its entries to the
			/// same info; since AddValue rejects a repeated name, annotation names must differ from
			/// field names.
			/// </summary>
			public void GetObjectData(object obj, SerializationInfo info, StreamingContext context) {
				Assert.Check(obj != null);
				Assert.Check(info != null);

				if (info == null) {
					return;
				}
				if (myUnderlyingSurrogate != null) {
					myUnderlyingSurrogate.GetObjectData(obj, info, context);
				}
				else {
					if (obj is ISerializable) {
						ISerializable iser = obj as ISerializable;
						iser.GetObjectData(info, context);

					}
					else {
						// get all serializable fields
						FieldInfo[] fields = GetSerializableFields(obj.GetType());
						// serialize according to field declarations
						object[] values = FormatterServices.GetObjectData(obj, fields);
						// Each field is stored under the name SerializationHelpers gives it, and
						// SetObjectData reads the value back by that same name.
						for (int i=0; i<fields.Length; ++i) {
							info.AddValue(SerializationHelpers.GetFieldNameForSerialization(fields[i]), values[i]);
						}
					}
				}
				if (myAnnotationDataAdder != null) {
					myAnnotationDataAdder(obj, info, context);
				}
			}

			/// <summary>
			/// Restores the existing instance in place and returns it. It delegates to the
			/// underlying surrogate with its own selector, reruns the ISerializable constructor, or
			/// fills fields by name, then lets the reader pick up the annotations.
			/// </summary>
			public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector) {
				Assert.Check(obj != null);
				Assert.Info(info != null);

				if (info == null) {
					return obj;
				}
				if (myUnderlyingSurrogate != null) {
					myUnderlyingSurrogate.SetObjectData(obj, info, context, myUnderlyingSelector);
				}
				else {
					if (obj is ISerializable) {
						// The public serialization constructor is tried first, then a non-public
						// one. Invoking it with obj as the target runs it on the instance already
						// allocated instead of creating a new one.
						ConstructorInfo ci = obj.GetType().GetConstructor(SerializationHelpers.ISerializableConstructorSignature);
						if (ci == null) {
							ci = obj.GetType().GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, SerializationHelpers.ISerializableConstructorSignature, null);
						}
						ci.Invoke(obj, new object[] { info, context } );
					}
					else {
						// get all serializable fields
						FieldInfo[] fields = GetSerializableFields(obj.GetType());
						// serialize it according to field declarations
						object[] values = new Object[fields.Length];
						for (int i=0; i<fields.Length; ++i) {
							values[i] = info.GetValue(SerializationHelpers.GetFieldNameForSerialization(fields[i]), fields[i].FieldType);
						}
						// All fields are written at once from the values read by name, in the same
						// order.
						FormatterServices.PopulateObjectMembers(obj, fields, values);
					}
				}
				if (myAnnotationDataReader != null) {
					myAnnotationDataReader(obj, info, context);
				}
				return obj;
			}
		}

		/// <summary>
		/// Shared surrogate returned for types that no chained selector handles.
		/// </summary>
		private AnnotatingSerializationSurrogate mySurrogate;
		private AnnotationDataAdder myAnnotationDataAdder;
		private AnnotationDataReader myAnnotationDataReader;

		/// <summary>
		/// Either the adder or the reader may be left out through the single-delegate constructors;
		/// the surrogate skips a null delegate.
		/// </summary>
		public AnnotatingSurrogateSelector(AnnotationDataAdder adder) {
			Param.NotNull(adder);
			Init(adder, null);
		}
		public AnnotatingSurrogateSelector(AnnotationDataReader reader) {
			Param.NotNull(reader);
			Init(null, reader);
		}
		public AnnotatingSurrogateSelector(AnnotationDataAdder adder, AnnotationDataReader reader) {
			Param.NotNull(adder, reader);
			Init(adder, reader);
		}
		private void Init(AnnotationDataAdder adder, AnnotationDataReader reader) {
			myAnnotationDataAdder = adder;
			myAnnotationDataReader = reader;
			mySurrogate = new AnnotatingSerializationSurrogate(adder, reader);
		}

		public override ISerializationSurrogate GetSurrogate(Type type, StreamingContext context, out ISurrogateSelector selector) {
			Param.NotNull(type, context);
			// Arrays and the runtime's unity and delegate serialization holders are not
			// annotated; they pass straight down the chain.
			if (type.IsArray || type.FullName == "System.UnitySerializationHolder" || type.FullName == "System.DelegateSerializationHolder") {
				if (GetNextSelector() != null) {
					return GetNextSelector().GetSurrogate(type, context, out selector);
				}
				selector = null;
				return null;
			}

			// For all other types this selector reports itself, and a surrogate from further down
			// the chain is wrapped so that annotation still happens around it.
			selector = this;
			if (GetNextSelector() != null) {
				ISurrogateSelector chainedSelector;
				ISerializationSurrogate chainedSurrogate = GetNextSelector().GetSurrogate(type, context, out chainedSelector);
				if (chainedSurrogate != null) {
					return new AnnotatingSerializationSurrogate(chainedSurrogate, chainedSelector, myAnnotationDataAdder, myAnnotationDataReader);
				}
			}
			return mySurrogate;
		}
	}
}
