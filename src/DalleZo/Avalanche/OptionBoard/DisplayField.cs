/*
 * Describes one option-board column: an internal name, a short caption, a long caption and an
 * optional RecordField link. InternalRecordFields provides the record fields for the Calls and
 * Puts group columns. Serialization stores only the three strings. After loading, the RecordField
 * getter looks the link up again by name through OBDataSource.RecordFieldFromName.
 */
using System;
using System.Runtime.Serialization;

using DalleZo.Avalanche.RecordSuite;

namespace DalleZo.Avalanche.OptionBoard
{
    internal abstract class InternalRecordFields
    {
        protected InternalRecordFields() { }

		public static readonly RecordField CALLS =
			new RecordField("Calls", "C", typeof (string));
		public static readonly RecordField PUTS =
			new RecordField("Puts", "P", typeof (string));
	}

	[Serializable]
	public class DisplayField : ISerializable
	{
		private string myName;
		private string myDisplayName;
		private string myLongDisplayName;
        private RecordField myRecordField;

        public DisplayField(string name, string displayName, string longDisplayName, RecordField recordField)
        {
            myName = name;
            myDisplayName = displayName;
            myLongDisplayName = longDisplayName;
            myRecordField = recordField;
        }

        public DisplayField(string name, string displayName, string longDisplayName) :
             this(name, displayName, longDisplayName, null)
        {
        }

        public DisplayField(string name, string displayName) :
            this(name, displayName, displayName, null)
        {
        }

        public DisplayField(string name, string displayName, RecordField field) :
             this(name, displayName, displayName, field)
        {
        }

        /// <summary>
        /// Uses the name for both captions, so ("Bid", BID) gives name, short and long text all
        /// equal to "Bid".
        /// </summary>
        public DisplayField(string name, RecordField field) : 
            this(name, name, name, field)
        {
        }

        public DisplayField(string name) :
            this(name, name, name, null)
        {
        }

        public DisplayField(SerializationInfo info, StreamingContext context)
        {
            myName = info.GetString("Name");
            // A stored name "Theoretical Price" is rewritten to "TheoreticalPrice" so that it
            // matches the analytic key used by OBDataSource lookups.
            if (myName == "Theoretical Price")
            {
                myName = "TheoreticalPrice";
            }
            myDisplayName = info.GetString("DisplayName");
            myLongDisplayName = info.GetString("LongDisplayName");
            // The link is not stored, so the RecordField getter resolves it on first access.
            myRecordField = null;
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Name", myName);
            info.AddValue("DisplayName", myDisplayName);
            info.AddValue("LongDisplayName", myLongDisplayName);
        }

        /// <summary>
        /// Any string conversion of the field shows the long caption.
        /// </summary>
        public override string ToString()
        {
            return myLongDisplayName;
        }

		public string Name
		{
			get
			{
				return myName;
			}
		}

		public string DisplayName
		{
			get
			{
				return myDisplayName;
			}
		}

		public string LongDisplayName
		{
			get
			{
				return myLongDisplayName;
			}
		}

		public RecordField RecordField
		{
			get
			{
			    if (myRecordField != null)
			    {
			        return myRecordField;
			    }
				// The lookup can return null for an unknown name or during a nested search, so a
				// null cache causes a new lookup on the next access.
				myRecordField = OBDataSource.RecordFieldFromName(myName);
				return myRecordField;
			}
		}
	}
}
