using System;
using System.Collections;
using System.IO;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;
using DalleZo.Avalanche.Utility.News;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// A class representing news information of a Quantum (dallezo) server.
	/// </summary>
	internal class QuantumNewsInfoUpdate : NewsServerInfoUpdate
	{
		private QuantumKit mySession;
		private ArrayList myFields = new ArrayList();
		private ArrayList myAttributes = new ArrayList();
		private MDSNewsFilter myFilter   = new MDSNewsFilter();

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="session"> Quantum kit object who owns this quantum news info update. </param>
		public QuantumNewsInfoUpdate(QuantumKit session)
		{
			Param.Check(session != null);
			
			this.mySession = session;
		}

		/// <summary>
		/// Read data from the input stream and store it in this object
		/// </summary>
		/// <param name="inStream">input BinaryReader</param>
		public override void Read(BinaryReader inStream)
		{
			// The reply holds three sections in a fixed order: fields, attributes, filters. Each
			// starts with a count and must be read completely to stay aligned.
			int fieldCount = ReadCount(inStream);
			myFields = new ArrayList();
			
			int i;
			for (i = 0; i < fieldCount; i++)
			{
				string field = QuantumReader.ReadString(inStream);
				NewsField newsField = MDSNewsFields.InputToField(field);
				// Unknown field names are still read from the stream but dropped, so the list can
				// be shorter than fieldCount.
				if (newsField != null)
				{
					myFields.Add(newsField);
				}
			}

			int attrCount = ReadCount(inStream);
			for (i = 0; i < attrCount; i++)
			{
				string attr = QuantumReader.ReadString(inStream);
				NewsAttribute newsAttribute = MDSNewsAttributes.InputToAttribute(attr);
				if (newsAttribute != null)
				{
					myAttributes.Add(newsAttribute);
				}
			}

			int filterCount = ReadCount(inStream);
			for (i = 0; i < filterCount; i++)
			{
				// Filter
				string type = QuantumReader.ReadString(inStream);
				NewsAttribute attribute = MDSNewsAttributes.InputToAttribute(type);
				int filtValEntries = ReadCount(inStream);
				// Values of an unknown filter attribute are still read and discarded, so the
				// stream stays positioned at the next filter.
				if(attribute == null)
				{
					for (int j = 0; j < filtValEntries; j++)
					{
						QuantumReader.ReadString(inStream);
					}
					continue;
				}
				ArrayList attrVals = new ArrayList();
				for (int j = 0; j < filtValEntries; j++)
				{
					// Filter values
					string value = QuantumReader.ReadString(inStream);
					object attrVal = null;
					if (attribute.ValueType == typeof(string))
					{
						attrVal = value;
					}
					else if (attribute.ValueType == typeof(DateTime))
					{
						// The value is seconds since 1970-01-01, e.g. "86400" gives 1970-01-02.
						// The DateTime has Kind Unspecified, and Convert.ToInt32 throws on text
						// that is not an integer.
						attrVal = new DateTime(1970, 1, 1) + TimeSpan.FromSeconds(Convert.ToInt32(value));
					}
					else if (attribute.ValueType == typeof(NewsService))
					{
						// A NewsService value carries extra records on the stream: a description,
						// then a counted list of IDs. These must be read here to keep later values
						// aligned.
						string description = QuantumReader.ReadString(inStream);

						int idcount = ReadCount(inStream);

						ArrayList symbols = new ArrayList();
						for (int k = 0; k < idcount; k++)
						{
							// the IDs are special symbol type identifiers like:
							// fs index_future agsma|01, fs platts_category pcri_nugc
							symbols.Add(QuantumReader.ReadString(inStream));
						}
						attrVal = new StandardNewsService(value, description, (string[]) symbols.ToArray(typeof(string)));
					}
					// A value type other than the three handled above adds null to the list.
					attrVals.Add(attrVal);
				}
				myFilter[attribute] = attrVals.ToArray();
			}
		}

		private static int ReadCount(BinaryReader inStream)
		{
			int count = QuantumReader.ReadInt32(inStream);
			// A negative count is treated as a corrupt reply, so the loops never get a nonsense
			// bound.
			if (count < 0)
			{
				throw new ServerProblemException("QuantumNewsInfoUpdate: invalid entry count");
			}
			return count;
		}

		/// <summary>
		/// Distribute the update to whatever else is necessary in the Kit.
		/// </summary>
		public override void Run()
		{
			mySession.DispatchNewsInfoUpdate(this);
		}

		/// <value> A collection of NewsField objects. </value>
		public ArrayList Fields
		{
			get
			{
				return myFields;
			}
		}

		/// <value>
		/// A collection of NewsAttributes i.e. all the things
		/// that are known to be sortable as news.
		/// </value>
		public ArrayList Attributes
		{
			get
			{
				return myAttributes;
			}
		}
		
		/// <value> A search filter </value>
		public MDSNewsFilter Filter
		{
			get
			{
				return myFilter;
			}
		}
	}
}
