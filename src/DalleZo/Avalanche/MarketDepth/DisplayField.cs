using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketDepth
{
    /// <summary>
    /// Display Field
    /// </summary>
    [Serializable]
    public class DisplayField : ISerializable
    {
        private string myName;
        private string myDisplayName;
        private string myLongDisplayName;
        private RecordField myRecordField;

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="displayName">Display Name</param>
        /// <param name="longDisplayName">Long Display Name</param>
        /// <param name="recordField">Recordfield</param>
        public DisplayField(string name, string displayName, string longDisplayName, RecordField recordField)
        {
            myName = name;
            myDisplayName = displayName;
            myLongDisplayName = longDisplayName;
            myRecordField = recordField;
        }

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="displayName">Display Name</param>
        /// <param name="longDisplayName">Long Display Name</param>
        public DisplayField(string name, string displayName, string longDisplayName)
            : this(name, displayName, longDisplayName, null)
        {
        }

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="displayName">Display Name</param>
        public DisplayField(string name, string displayName)
            : this(name, displayName, displayName, null)
        {
        }

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="displayName">Display Name</param>
        /// <param name="field">Recordfield</param>
        public DisplayField(string name, string displayName, RecordField field)
            : this(name, displayName, displayName, field)
        {
        }

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="name">Name</param>
        /// <param name="field">Recordfield</param>
        public DisplayField(string name, RecordField field)
            : this(name, name, name, field)
        {
        }

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="name">Name</param>
        public DisplayField(string name)
            : this(name, name, name, null)
        {
        }

        /// <summary>
        /// Construct new display field
        /// </summary>
        /// <param name="info">Serialization Info</param>
        /// <param name="context">Streaming context</param>
        public DisplayField(SerializationInfo info, StreamingContext context)
        {
            myName = info.GetString("Name");
            // A stored name written as "Theoretical Price" is read as "TheoreticalPrice". Every
            // other name is kept as stored.
            if (myName == "Theoretical Price") myName = "TheoreticalPrice";
            myDisplayName = info.GetString("DisplayName");
            myLongDisplayName = info.GetString("LongDisplayName");
            // The record field is never serialized. It is resolved again from the name on first
            // use.
            myRecordField = null;
        }

        /// <summary>
        /// Get Serialization info
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Streaming context</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the three strings are written, under the same keys the deserializing
            // constructor reads.
            info.AddValue("Name", myName);
            info.AddValue("DisplayName", myDisplayName);
            info.AddValue("LongDisplayName", myLongDisplayName);
        }

        public override string ToString()
        {
            // Lists and combo boxes show the long display name, not the internal name.
            return myLongDisplayName;
        }

        /// <summary>
        /// Field name
        /// </summary>
        public string Name { get { return myName; } }

        /// <summary>
        /// Field display name
        /// </summary>
        public string DisplayName { get { return myDisplayName; } }

        /// <summary>
        /// Field long display name
        /// </summary>
        public string LongDisplayName { get { return myLongDisplayName; } }

        /// <summary>
        /// Record Field
        /// </summary>
        public RecordField RecordField
        {
            get
            {
                // The field is looked up by name once and cached. If the lookup returns null, it
                // is tried again on every get.
                if (myRecordField != null) return myRecordField;

                myRecordField = MDDataSource.RecordFieldFromName(myName);

                return myRecordField;
            }
        }
    }
}
