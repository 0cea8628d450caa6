using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using DalleZo.Utility;

namespace DalleZo.Utility.Serialization
{
    // This a general class with a bit of stuff in it designed to make implementing custom
    // serialization simpler.

    // It (currently) does not include the SerializationHelper class which is more involved
    // and related to the Hierarchical XML formatter, only because that class is more tightly
    // bound by external dependencies and won't port as easily.  That can be moved to this file
    // as it becomes more generic.

    public class SerializationHelpers
    {
        public static readonly Type[] ISerializableConstructorSignature =
            new Type[] { typeof(SerializationInfo), typeof(StreamingContext) };

        /// <summary>
        /// Number of base types above t, e.g. 0 for object and 1 for a class deriving straight from
        /// object.
        /// </summary>
        private static int GetClassHeightInHierarchy(Type t)
        {
            int rtn = 0;
            while(true)
            {
                t = t.BaseType;
                if (t == null)
                    break;
                ++rtn;
            }
            return rtn;
        }

        /// <summary>
        /// Adding the depth in the hierarchy keeps same-named private fields in base and derived
        /// classes apart, e.g. "value_1" and "value_2".
        /// </summary>
        public static string GetFieldNameForSerialization(FieldInfo field)
        {
            return field.Name + "_" + GetClassHeightInHierarchy(field.DeclaringType);
        }

        public static ConstructorInfo GetISerializationConstructor(Type t)
        {
            return t.GetConstructor(SerializationHelpers.ISerializableConstructorSignature);
        }

        public static FieldInfo[] GetFieldsThatContainAttribute(Type t, Type attributeType)
        {
            // Fields are collected from the most derived type to the root; DeclaredOnly keeps
            // inherited fields from being counted twice.
            Param.Check(t.IsSerializable);
            ArrayList list = new ArrayList();

            for (Type walk = t; walk != null; walk = walk.BaseType)
            {
                FieldInfo[] fields = 
                    walk.GetFields(
                        BindingFlags.DeclaredOnly |
                        BindingFlags.Public |
                        BindingFlags.Instance |
                        BindingFlags.NonPublic);
                foreach (FieldInfo field in fields)
                {
                    if (field.GetCustomAttributes(attributeType, true).Length != 0)
                    {
                        list.Add(field);
                    }
                }
            }
            return (FieldInfo[])list.ToArray(typeof(FieldInfo));
        }

        public static FieldInfo[] GetSerializableFields(Type t)
        {
            Param.Check(t.IsSerializable);
            ArrayList list = new ArrayList();

            for (Type walk = t; walk != null; walk = walk.BaseType)
            {
                FieldInfo[] fields =
                    walk.GetFields(
                        BindingFlags.DeclaredOnly |
                        BindingFlags.Public |
                        BindingFlags.Instance |
                        BindingFlags.NonPublic);
                foreach (FieldInfo field in fields)
                {
                    // Skips only fields marked NonSerialized; serializability of base classes is
                    // not checked.
                    if (!field.IsNotSerialized)
                    {
                        list.Add(field);
                    }
                }
            }
            return (FieldInfo[])list.ToArray(typeof(FieldInfo));
        }
    }
}
