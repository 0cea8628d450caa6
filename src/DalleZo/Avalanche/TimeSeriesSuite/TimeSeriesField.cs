/*
 * Describes a time series field as an upper-cased name, a .NET type and a display name, and gives
 * each distinct type and name pair a small integer id from a static table shared by all instances.
 * Equality, hashing and IndexOf compare only that id, so fields with the same type and normalized
 * name are equal whatever their display names. Serialization stores the name, display name, type
 * name and assembly name. Loading resolves the type again and looks up the id, so ids belong to
 * the running process and are never written out.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite
{
    #region using

    using System;
    using System.Collections;
    using System.Xml.Serialization;
    using System.Runtime.Serialization;
    using DalleZo.Utility;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization.Formatters.Soap;
    using System.Runtime.Serialization.Formatters.Binary;

    #endregion

    //
    // struct holding all the relevant information 
    // about time series field
    // 
    [Serializable]
    public struct TimeSeriesField : ISerializable
    {
        #region Constructors and destructor

        /// <summary>
        /// The display name keeps the caller's casing while the name is normalized, so "Close"
        /// gives display name "Close" and name "CLOSE".
        /// </summary>
        public TimeSeriesField (string name, Type cl)
        {
            fieldDisplayName = name;
            fieldName = Normalize(name);
            fieldClass = cl;
            myId = GetId(fieldClass, fieldName);
        }

        /// <summary>
        /// Here the display name is stored exactly as given and only the name is normalized.
        /// </summary>
        public TimeSeriesField (string name, Type cl, string displayName)
        {
            fieldName = Normalize(name);
            fieldClass = cl;
            fieldDisplayName = displayName;
            myId = GetId(fieldClass, fieldName);
        }

        #endregion

        public TimeSeriesField (SerializationInfo info, StreamingContext context)
        {
            // Streams from the older format have no DisplayName entry, so GetString throws and the
            // catch uses the raw stored name instead.
            try
            {
                fieldDisplayName = info.GetString("DisplayName");
            }
            catch
            {
                // Backwards compatible with serialization format which did not contain DisplayName
                fieldDisplayName = info.GetString("Name");
            }

            fieldName = Normalize(info.GetString("Name"));

            // The spaced spelling is mapped to the joined one so that streams using either
            // spelling get the same id.
            if (fieldName == "OPEN INTEREST")
                fieldName = "OPENINTEREST";

            string className = info.GetString("Class");

            // A null Class entry means the field was written with no type. Otherwise the type is
            // loaded from the stored assembly full name, and throwOnError set to true makes a
            // missing type raise rather than return null.
            fieldClass =
                className == null
                ? null
                : System.Reflection.Assembly.Load(info.GetString("Assembly")).GetType(className, true);

            // GetId never issues 0 because it increments the counter before returning it, so
            // fields without a name or type only equal other id-0 fields such as None.
            if (fieldName != null && fieldClass != null)
                myId = GetId(fieldClass, fieldName);
            else
                myId = 0;
        }

        /// <summary>
        /// Only the data needed to rebuild the field is written. The id is left out because it is
        /// assigned again on load.
        /// </summary>
        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", fieldName);
            info.AddValue("DisplayName", fieldDisplayName);
            info.AddValue("Assembly", fieldClass == null ? null : fieldClass.Assembly.FullName);
            info.AddValue("Class", fieldClass == null ? null : fieldClass.FullName);
        }

        public Type FieldType
        {
            get { return fieldClass; }
        }

        public string Name
        {
            get { return fieldName; }
        }

        public string DisplayName
        {
            get { return fieldDisplayName; }
        }

        // Operators

        public static bool operator== (TimeSeriesField f1, TimeSeriesField f2)
        {
            // Compares ids only, so the display name plays no part in equality.
            return f1.myId == f2.myId;
        }

        public static bool operator!= (TimeSeriesField f1, TimeSeriesField f2)
        {
            return !(f1.myId == f2.myId);
        }

        private static string Normalize (string s)
        {
            if (s == null)
                return null;
            // Invariant culture keeps the upper-casing the same whatever the current locale.
            return s.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
        }

        public override bool Equals (object other)
        {
            if (other is TimeSeriesField)
            {
                TimeSeriesField f = (TimeSeriesField) other;
                return this == f;
            }

            return false;
        }

        public override int GetHashCode ()
        {
            // equality compares ids only, so the hash is taken from the id as well
            return myId.GetHashCode ();
        }
        
        /// <summary>
        /// Linear scan using the id-based ==. It returns the first matching index or -1, and it
        /// reads array.Length, so array must not be null.
        /// </summary>
        public static int IndexOf (TimeSeriesField[] array, TimeSeriesField field)
        {
            for (int i = 0; i < array.Length; i++)
            {
                if (array [i] == field)
                    return i;
            }
            return -1;
        }
        
        /// <summary>
        /// Looks up the pair in the shared table and, on a miss, registers it under the next
        /// counter value. The first new pair gets 1 and a second distinct pair gets 2, while
        /// repeating the first pair returns 1 again.
        /// </summary>
        private static int GetId(Type cls, string name)
        {
            FieldIdentity fi = new FieldIdentity();
            fi.fieldClass = cls;
            fi.fieldName = name;

            object oFieldId = ourFieldIdentities[fi];
            if (oFieldId != null)
                    return (int)oFieldId;

            ourFieldIdentityCount++;
            ourFieldIdentities[fi] = ourFieldIdentityCount;
            return  ourFieldIdentityCount;
        }
        
        #region Static stuff
                
        // static members
        public static readonly TimeSeriesField None = new TimeSeriesField();

        private static int ourFieldIdentityCount = 0;
        private static Hashtable ourFieldIdentities = new Hashtable();
        
        /// <summary>
        /// Lookup key for the id table. Two keys match when both the type and the name are equal.
        /// </summary>
        private class FieldIdentity
        {
            public Type fieldClass; 
            public string fieldName;
            
            public override bool Equals(object other)
            {
                FieldIdentity otherId = other as FieldIdentity;
                return otherId != null && fieldClass == otherId.fieldClass && fieldName == otherId.fieldName;
            }
            public override int GetHashCode()
            {
                // Combines the hash codes of the type and the name, so keys with the same name but
                // different types usually land in different buckets.
                return fieldClass.GetHashCode() * 30000 + fieldName.GetHashCode ();
            }
        }

        #endregion

        // private data members

        private readonly Type   fieldClass;
        private readonly string fieldName;
        private readonly string fieldDisplayName;

        // id of the object
        private readonly int myId;
    }
}
