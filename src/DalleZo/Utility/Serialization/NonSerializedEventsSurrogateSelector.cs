/*
 * Serializes and deserializes objects that have instance events marked NonSerializedEvent or
 * fields marked InitFromContext, writing marked event delegates out as null. GetSurrogate decides
 * once per type whether the surrogate applies, caches that answer, and otherwise defers to the
 * next selector in the chain. The nested surrogate writes the object's serializable fields by
 * reflection. On reading, it restores those fields and then fills every InitFromContext field from
 * the dictionary passed as the StreamingContext's Context.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;
using System.Reflection;
using System.Collections.Specialized;
using DalleZo.Utility;
using System.Collections.Generic;

namespace DalleZo.Utility.Serialization{
    /// <summary>
    ///  Specifies that the member should not be serialized.
    /// </summary>

    [Serializable]
    [AttributeUsage(AttributeTargets.Event)]  
    public class NonSerializedEventAttribute : System.Attribute{
        public NonSerializedEventAttribute()
        {
        }
    }


    /// <summary>
    ///  Specifies that a field should be initiated from some context.
    /// </summary>

    [Serializable]
    [AttributeUsage(AttributeTargets.Field)]  
    public class InitFromContext : System.Attribute{
        /// <summary>
        /// Key looked up in the IDictionary held by StreamingContext.Context when the object is
        /// deserialized.
        /// </summary>
        public readonly string ContextKey;

        public InitFromContext(string contextKey)
        {
            ContextKey = contextKey;
        }
    }



    /// <summary>
    ///  This selector removes any non-serialized events from an object before
    ///  serializing it.  If object is serializable, there are non serialized events
    ///  in the object graph, and no selectors were added before this one which
    ///  handled it, a surrogate is used to serialize/deserialize it.
    /// </summary>
    public class NonSerializedEventsSurrogateSelector : ConvenientSurrogateSelectorBase
    {
        /// <summary>
        /// Reflection-based surrogate; if given an underlying surrogate, it forwards to that
        /// surrogate instead of doing its own field work.
        /// </summary>
        class NonSerializedEventsSurrogate : ISerializationSurrogate
        {
            public NonSerializedEventsSurrogate()
            {
            }

            public NonSerializedEventsSurrogate(ISerializationSurrogate underlyingSurrogate, ISurrogateSelector underlyingSelector)
            {
                myUnderlyingSurrogate = underlyingSurrogate;
                myUnderlyingSelector  = underlyingSelector;
            }

            /// <summary>
            /// ISerializable objects write their own data. Other objects get every serializable
            /// field written under its serialization name, with delegates in marked events replaced
            /// by null.
            /// </summary>
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                if (info==null) 
                    return;
                if (myUnderlyingSurrogate!=null)
                    myUnderlyingSurrogate.GetObjectData(obj, info, context);
                else
                {
                    if (obj is ISerializable)
                    {
                        ISerializable s = obj as ISerializable;
                        s.GetObjectData(info, context);
                    }
                    else
                    {
                        // Collect the names of marked events, including inherited ones, since
                        // GetCustomAttributes is called with inherit set to true.
                        EventInfo[] events      = obj.GetType().GetEvents(BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance);
                        StringCollection eventNames = new StringCollection();
                        foreach (EventInfo e in events)
                            if (e.GetCustomAttributes(typeof(NonSerializedEventAttribute),true).Length>0)					
                                eventNames.Add(e.Name);


                        FieldInfo[] fields = SerializationHelpers.GetSerializableFields(obj.GetType());
                        // vals lines up index by index with fields, so vals[i] is the value of
                        // fields[i].
                        object[] vals = FormatterServices.GetObjectData(obj, fields);		
			
                        for (int i=0; i<fields.Length; i++)
                        {		
                            // Events are matched to fields by name. With a marked event Changed
                            // and a field Changed holding a handler, the field is written as null;
                            // a non-delegate value in such a field is written unchanged.
                            if (eventNames.IndexOf(fields[i].Name)!=-1)
                            {
                                if (vals[i] is Delegate)
                                    info.AddValue(SerializationHelpers.GetFieldNameForSerialization(fields[i]), null);
                                else
                                    info.AddValue(SerializationHelpers.GetFieldNameForSerialization(fields[i]), vals[i]);
                            }
                            else
                                info.AddValue(SerializationHelpers.GetFieldNameForSerialization(fields[i]), vals[i]);

                        }		
                    }
                }
            }

            /// <summary>
            /// Shared by all instances and never read by the code here.
            /// </summary>
            static System.Runtime.Serialization.IFormatterConverter ourFormatterConverter = new System.Runtime.Serialization.FormatterConverter();

            /// <summary>
            /// Restores field values into the already allocated obj, then applies the context
            /// fields on every path, including the forwarded and ISerializable ones.
            /// </summary>
            public object SetObjectData(
                object obj, SerializationInfo info,
                StreamingContext context, ISurrogateSelector selector)
            {
                if (info==null) 
                    return obj;
                if (myUnderlyingSurrogate!=null)		
                    myUnderlyingSurrogate.SetObjectData(obj,
                        info, context, myUnderlyingSelector);		
                else if (obj is ISerializable)
                {
                    // Runs the type's (SerializationInfo, StreamingContext) constructor on the
                    // existing instance rather than creating a new one.
                    ConstructorInfo ci = SerializationHelpers.GetISerializationConstructor(obj.GetType());
                    ci.Invoke(obj, new object[]{info, context});
                }
                else
                {
                    FieldInfo[] fields = SerializationHelpers.GetSerializableFields(obj.GetType());		
                    foreach (FieldInfo f in fields)
                    {
                        string name=SerializationHelpers.GetFieldNameForSerialization(f);
                        // Primitive fields are read converted to their own type; others come back
                        // as stored. An enum field stored as the string "Red" is parsed back into
                        // that enum value.
                        object val=info.GetValue(name, (f.FieldType.IsPrimitive ? f.FieldType : typeof(object)));                        
                        if (f.FieldType.IsEnum && val is string)                        
                            f.SetValue(obj, Enum.Parse(f.FieldType, (string)val));
                        else
                            f.SetValue(obj, val);
                    }
                }

                {
                    // Needs context.Context to be an IDictionary whenever the type has
                    // InitFromContext fields; a missing key sets the field to whatever the
                    // dictionary returns for it.
                    FieldInfo[] initFromContextFields = SerializationHelpers.GetFieldsThatContainAttribute(obj.GetType(), typeof(InitFromContext));
                    foreach (FieldInfo f in initFromContextFields)
                    {
                        InitFromContext attrib = (InitFromContext)f.GetCustomAttributes(typeof(InitFromContext), true)[0];
                        object val = ((IDictionary)context.Context)[attrib.ContextKey];
                        f.SetValue(obj, val);                    
                    }
                }

                return obj;
            }

            private ISerializationSurrogate myUnderlyingSurrogate=null;
            private ISurrogateSelector myUnderlyingSelector=null;
        }

        /// <summary>
        /// Per-type cache of whether the surrogate applies, holding boxed bools so a null lookup
        /// means the type has not been checked yet.
        /// </summary>
        private Hashtable myTypeToContainsNonSerializedEvents = new Hashtable();
        /// <summary>
        /// One surrogate instance, without underlying surrogate or selector, is returned for every
        /// matching type.
        /// </summary>
        private NonSerializedEventsSurrogate mySurrogate = new NonSerializedEventsSurrogate();

        #region ISurrogateSelector Members

        /// <summary>
        /// Returns this selector and its surrogate for matching types; otherwise the answer comes
        /// from the next selector, or null if there is none.
        /// </summary>
        public override ISerializationSurrogate GetSurrogate(Type type, 
            StreamingContext context, out ISurrogateSelector selector)
        {                        
            Param.NotNull(type, context);
            // Interfaces get no surrogate, and the next selector is not asked about them.
            if (type.IsInterface)
            {
                selector = null;
                return null;
            }
            object cached=myTypeToContainsNonSerializedEvents[type];
            bool isValidType=false;
            if (cached!=null)
                isValidType=(bool)cached;
            else
            {
                // ISerializable types are cached as false without inspecting their events, so they
                // always fall through to the next selector.
                if (!typeof(ISerializable).IsAssignableFrom(type))
                    isValidType = TypeContainsNonSerializedEvents(type, context);
                myTypeToContainsNonSerializedEvents[type]=isValidType;
            }

            if (isValidType)
            {
                selector = this;
                return mySurrogate;
            }
            else
            {               
                ISurrogateSelector nextSelector=GetNextSelector();
                if (nextSelector!=null)
                    return nextSelector.GetSurrogate(type, context, out selector);

                selector=null;
                return null;
            }
        }

        /// <summary>
        /// True if the type has any InitFromContext field or any instance event, public or not,
        /// carrying NonSerializedEvent.
        /// </summary>
        private bool TypeContainsNonSerializedEvents(Type t, StreamingContext context)
        {
            FieldInfo[] initFromContextFields = SerializationHelpers.GetFieldsThatContainAttribute(t, typeof(InitFromContext));
            if (initFromContextFields.Length>0)
                return true;
            EventInfo[] events = t.GetEvents(BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Instance);
            foreach (EventInfo ei in events)
                if (ei.GetCustomAttributes(typeof(NonSerializedEventAttribute),true).Length>0)
                    return true;
            return false;
        }

        #endregion
    }
}
