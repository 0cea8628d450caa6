/*
 * Models time templates, which are named lists of entries. Each entry gives a bar count, start and
 * end minutes and a session mode for one interval code. A positive code is minutes per intraday
 * bar, 0 marks the default entry, and -1 to -5 match the Daily, Weekly, Monthly, Tick and
 * BidsAsksAndTrades aggregation types. TimeTemplate finds the entry that applies to an Aggregation
 * and compares or copies templates. TimeTemplatesCollection turns the whole set into an XML string
 * and back. IsInValidState records whether the last parse found a TimeTemplates root.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	public delegate void TimeTemplateValueChanged(TimeTemplate tt, object sender);
	public delegate void TimeTemplateDeletion(TimeTemplate tt, object sender);

	/// <summary>
	/// TimeTemplate is defined by a collection of TimeTemplateEntry.
	/// This enables the clients to create TimeTemplates with different settings.
	/// </summary>
	public class TimeTemplate
	{
		private string myName;
		/// <summary>
		/// Holds TimeTemplateEntry objects. Entries exposes this same list, so Clone and the
		/// collection's XML reader add to it directly.
		/// </summary>
		private ArrayList myEntries = new ArrayList();

		public TimeTemplate(string name)
		{
			myName = name;
		}

		public string Name
		{
			get { return myName; }
			set { myName = value; }
		}

		public int EntriesCount
		{
			get { return myEntries.Count; }
		}

		/// <summary>
		/// Returns null instead of throwing when i is out of range.
		/// </summary>
		public TimeTemplateEntry GetAt(int i)
		{
			if (i < 0 || i >= myEntries.Count)
				return null;

			return myEntries[i] as TimeTemplateEntry;
		}

		/// <summary>
		/// The entries of this TimeTemplate.
		/// </summary>
		public ArrayList Entries
		{
			get { return myEntries; }
		}
	
		/// <summary>
		/// Two templates are equal when they have the same name and entry count and each entry here
		/// is found in t by TimeTemplateEntry.IsEqual. Only membership is checked, so [A, A]
		/// compared with [A, B] is equal, while [A, B] compared with [A, A] is not.
		/// </summary>
		public bool IsEqual(TimeTemplate t)
		{
			if (t == null)
				return false;
			
			if (Name != t.Name)
				return false;
			
			if (EntriesCount != t.EntriesCount)
				return false;
			
			foreach(TimeTemplateEntry te in myEntries)
			{
				if (!t.ContainsEntry(te))
					return false;
			}

			return true;
		}

		/// <summary>
		/// Each entry is copied through the seven-argument constructor. The copies therefore have
		/// Date at DateTime.MinValue and IsTransient false, whatever the source entries held.
		/// </summary>
		public TimeTemplate Clone()
		{
			TimeTemplate tt = new TimeTemplate(Name);

			foreach( TimeTemplateEntry te in myEntries )
			{
				tt.Entries.Add( new TimeTemplateEntry(te.Interval, te.NumBars, te.UsesBars, te.StartTime, te.EndTime, te.ForceUtcTimes, te.AutoSessions) );
			}

			return tt;
		}

		/// <summary>
		/// This method returns the TimeTemplateEntry object in this template
		/// which corresponds to the given Aggregation object.
		/// </summary>
		/// <param name="ag">Aggregation for which a TimeTemplateEntry is to be returned.</param>
		/// <returns></returns>
		public TimeTemplateEntry GetEntryForAggregation(Aggregation ag)
		{
			// Maps the aggregation type onto the interval codes used by entries. A type not listed
			// here leaves interval at 0.
			int interval = 0;

			AggregationType type = ag.AggregationType;
			switch(type)
			{
				case AggregationType.Intraday: 
					interval = ag.IntradayMinutes;
					break;

				case AggregationType.Daily: 
					interval = -1; 
					break;

				case AggregationType.Weekly: 
					interval = -2; 
					break;

				case AggregationType.Monthly: 
					interval = -3; 
					break;

				case AggregationType.Tick: 
					interval = -4; 
					break;
					
				case AggregationType.BidsAsksAndTrades: 
					interval = -5; 
					break;
			}
			
			// default TimeTemplate
			TimeTemplateEntry ttDefault = null;

			// An exact match returns at once. An Interval 0 entry is remembered as the default,
			// and the last one found wins. The default serves only positive intervals. For
			// example, with entries 0 and 15, intraday 5 minutes returns the 0 entry, while daily
			// (-1) or an interval of 0 returns null.
			foreach(TimeTemplateEntry te in myEntries)
			{
				if (te.Interval == 0)
				{
					ttDefault = te;
				}
				else if (te.Interval == interval)
				{
					return te;
				}
			}

			// return default if there is no special path for this aggregation...
			if (interval > 0)
				return ttDefault;
			else
				return null;
		}

		/// <summary>
		/// Returns false for an empty template or a null entry. Otherwise it returns true when any
		/// entry matches by TimeTemplateEntry.IsEqual.
		/// </summary>
		private bool ContainsEntry(TimeTemplateEntry te)
		{
			if (EntriesCount == 0 || te == null)
				return false;
			
			foreach( TimeTemplateEntry t1 in myEntries )
			{
				if (t1.IsEqual(te))
					return true;
			}

			return false;
		}
	}

	/// <summary>
	/// TimeTemplateEntry.
	/// </summary>
	[Serializable]
	public class TimeTemplateEntry : ISerializable
	{
		public TimeTemplateEntry(int interval, int nBars, bool usesBars, int startTime, int endTime, bool forceUtcTimes, EAutoSessions autoSessions)
		{
			this.myInterval = interval;
			this.myStartTime = startTime;
			this.myEndTime = endTime;
			this.myForceUtcTimes = forceUtcTimes;
			this.myNumBars = nBars;
			this.myUsesBars = usesBars;
			this.myAutoSessions = autoSessions;
		}

		// only for transient TT
		public TimeTemplateEntry(DateTime date, int startTime, int endTime)
		{
			// A transient entry has interval -5, no bar count, no automatic sessions and a
			// specific date.
			this.myInterval = -5;
			this.myDate = date;
			this.myStartTime = startTime;
			this.myEndTime = endTime;
			this.myNumBars = 0;
			this.myUsesBars = false;
			this.myAutoSessions = EAutoSessions.EASNone;
			this.myIsTransient = true;
		}

		// ISerializable
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only Date, StartTime and EndTime are written. The deserializing constructor below
			// fills in the rest with the same fixed values as the transient constructor.
			info.AddValue("Date", myDate);
			info.AddValue("StartTime", myStartTime);
			info.AddValue("EndTime", myEndTime);
		}

		// ISerializable
		public TimeTemplateEntry(SerializationInfo info, StreamingContext context)
		{
			this.myInterval  = -5;
			this.myDate      = info.GetDateTime("Date");
			this.myStartTime = info.GetInt32("StartTime");
			this.myEndTime   = info.GetInt32("EndTime");
			this.myNumBars      = 0;
			this.myUsesBars     = false;
			this.myAutoSessions = EAutoSessions.EASNone;
			this.myIsTransient  = true;
		}

		/// <summary>
		/// ForceUtcTimes, Date and IsTransient are not compared, so a transient entry equals a
		/// regular -5 entry with the same times.
		/// </summary>
		public bool IsEqual(TimeTemplateEntry t)
		{
			return t != null
				&& Interval == t.Interval
				&& NumBars == t.NumBars
				&& UsesBars == t.UsesBars
				&& StartTime == t.StartTime
				&& EndTime == t.EndTime
				&& AutoSessions == t.AutoSessions;
		}

		/// <summary>
		/// With 100 bars, UsesBars true, interval 5, no auto sessions, start 570 and end 960, this
		/// returns "[100 Bars, 9:30-16:00]". A zero bar count prints Dynamic, UsesBars false prints
		/// Days, and tick entries (-4) print Ticks.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder("[");
			if (myNumBars == 0)
			{
				sb.Append("Dynamic");
			}
			else
			{
				sb.Append(myNumBars.ToString() + " " + (myUsesBars ? (myInterval == -4 ? "Ticks" : "Bars") : "Days"));
			}

			// Session or time text is added only for intervals of 0 or above.
			if (myInterval >= 0)
			{
				switch(myAutoSessions)
				{
					case EAutoSessions.EASNone:
						sb.Append(", "); sb.Append(FormatTime(myStartTime));
						sb.Append("-"); sb.Append(FormatTime(myEndTime));
						break;

					case EAutoSessions.EASFirstSession:
						sb.Append(", First Session Only");
						break;

					case EAutoSessions.EASAllSessions:
						sb.Append(", Auto");
						break;

					case EAutoSessions.EASAllData:
						sb.Append(", All Data");
						break;
				}
			}

			sb.Append("]");
			return sb.ToString();
		}

		/// <summary>
		/// For example, 65 gives "1:05" and 960 gives "16:00".
		/// </summary>
		private string FormatTime(int mins)
		{
			int hrs = mins / 60;
			return hrs.ToString() + ":" + (mins % 60).ToString("00");
		}

		public int Interval
		{
			get { return myInterval; }
		}

		public int NumBars
		{
			get { return this.myNumBars; }
		}

		public bool UsesBars
		{
			get { return this.myUsesBars; }
		}

		public bool ForceUtcTimes
		{
			get { return this.myForceUtcTimes; }
		}

		public int StartTime
		{
			get { return myStartTime; }
		}

		public int EndTime
		{
			get { return myEndTime; }
		}

		public EAutoSessions AutoSessions
		{
			get { return this.myAutoSessions; }
		}

		public DateTime Date
		{
			get { return myDate; }
		}
		
		public bool IsTransient
		{
			get { return myIsTransient; }
		}

		private int   myInterval;
		private int   myNumBars;
		private bool  myUsesBars;
		private bool  myForceUtcTimes;
		private int   myStartTime;
		private int   myEndTime;
		private EAutoSessions myAutoSessions;
		private bool myIsTransient;

		private System.DateTime myDate = DateTime.MinValue;
	}

	/// <summary>
	/// Collection of Time Templates
	/// </summary>
	[Serializable]
	[SerializeAsIList]
	public class TimeTemplatesCollection
		: CollectionBase
	{
		public TimeTemplatesCollection()
		{
			IsInValidState = true;
		}

		public TimeTemplatesCollection(string xml)
			: this()
		{
			this.Xml = xml;
		}

		public void Add(TimeTemplate item)
		{
			List.Add(item);
		}
		
		/// <summary>
		/// Objects that are not TimeTemplate are ignored silently.
		/// </summary>
		public void Add(object obj)
		{
			if (obj is TimeTemplate)
				List.Add(obj);
		}

		public void AddAt(int index, TimeTemplate item)
		{
			List.Insert(index, item);
		}
		
		public void Remove(TimeTemplate item)
		{
			List.Remove(item);
		}
		
		public void Clear()
		{
			base.Clear();
		}

		public int IndexOf(TimeTemplate item)
		{
			return List.IndexOf(item);
		}

		public bool Contains(TimeTemplate item)
		{
			return List.Contains(item);
		}

		public TimeTemplate this[int index]
		{
			get { return (TimeTemplate) (List[index]); }
		}

		public void Sort(IComparer comparer)
		{
			InnerList.Sort(comparer);
		}

		/// <summary>
		/// Indicates whether the collection contains a valid
		/// state
		/// </summary>
		public bool IsInValidState { get; private set; }

		#region XmlSupport

		/// <summary>
		/// Gets or sets the Xml representation of the collection.
		/// </summary>
		public string Xml
		{
			// Writes a TimeTemplates root with one Template per template. Each Template holds a
			// Name, then one Item per entry with Type, StartTime, EndTime, Bars, Interval,
			// UsesBars and Automatic. A Sessions element is added only for first-session or
			// all-data modes. ForceUtcTimes is not written.
			get
			{
				// Create the XmlDocument.
				XmlDocument xmlDoc = new XmlDocument();
						
				// Create the root element and the parent and append to document
				XmlNode parentNode = xmlDoc.CreateNode(XmlNodeType.Element, "TimeTemplates", "");

				foreach(TimeTemplate t in this)
				{
					// Create the node and add it to the Parent Node
					XmlNode itemNode = xmlDoc.CreateNode(XmlNodeType.Element, "Template", "");

					XmlNode templateName = xmlDoc.CreateNode(XmlNodeType.Element, "Name", "");
					templateName.InnerText = t.Name;
					itemNode.AppendChild(templateName);

					foreach(TimeTemplateEntry te in t.Entries)
					{
						XmlNode teNode = xmlDoc.CreateNode(XmlNodeType.Element, "Item", "");
						
						XmlNode type = xmlDoc.CreateNode(XmlNodeType.Element, "Type", "");
						XmlNode interval = xmlDoc.CreateNode(XmlNodeType.Element, "Interval", "");
						// Type IDefault leaves Interval empty. Positive intervals are written as
						// numbers, and -1, -2 and -3 as D, W and M. Any other negative value is
						// written as T, which reads back as -4.
						if (te.Interval == 0)
						{
							type.InnerText = "IDefault";
						}
						else
						{
							type.InnerText = "User";
							if (te.Interval > 0)
								interval.InnerText = te.Interval.ToString();
							else if (te.Interval == -1)
								interval.InnerText = "D";
							else if (te.Interval == -2)
								interval.InnerText = "W";
							else if (te.Interval == -3)
								interval.InnerText = "M";
							else
								interval.InnerText = "T";
						}

						XmlNode stime = xmlDoc.CreateNode(XmlNodeType.Element, "StartTime", "");
						XmlNode etime = xmlDoc.CreateNode(XmlNodeType.Element, "EndTime", "");
						stime.InnerText = te.StartTime.ToString();
						etime.InnerText = te.EndTime.ToString();
						
						XmlNode bars = xmlDoc.CreateNode(XmlNodeType.Element, "Bars", "");
						bars.InnerText = te.NumBars.ToString();

						XmlNode uses = xmlDoc.CreateNode(XmlNodeType.Element, "UsesBars", "");
						uses.InnerText = te.UsesBars ? "Yes" : "No";

						teNode.AppendChild(type);
						teNode.AppendChild(stime);
						teNode.AppendChild(etime);
						teNode.AppendChild(bars);
						teNode.AppendChild(interval);
						teNode.AppendChild(uses);

						// EASAllSessions is written as Automatic Yes with no Sessions element, and
						// the reader maps that absence back to EASAllSessions.
						XmlNode autoUtc = xmlDoc.CreateNode(XmlNodeType.Element, "Automatic", "");
						if (te.AutoSessions == EAutoSessions.EASNone)
						{
							autoUtc.InnerText = "No";
							teNode.AppendChild(autoUtc);
						}
						else
						{
							autoUtc.InnerText = "Yes";
							teNode.AppendChild(autoUtc);
							if (te.AutoSessions == EAutoSessions.EASFirstSession)
							{
								XmlNode sessions = xmlDoc.CreateNode(XmlNodeType.Element, "Sessions", "");
								sessions.InnerText = "First";
								teNode.AppendChild(sessions);
							}
							else if (te.AutoSessions == EAutoSessions.EASAllData)
							{
								XmlNode sessions = xmlDoc.CreateNode(XmlNodeType.Element, "Sessions", "");
								sessions.InnerText = "AllData";
								teNode.AppendChild(sessions);
							}
						}

						itemNode.AppendChild(teNode);
					}

					parentNode.AppendChild(itemNode);
				}

				xmlDoc.AppendChild(parentNode);

				return xmlDoc.InnerXml;
			}
			// If the text fails to load, the catch leaves the existing templates in place and
			// marks the state invalid.
			set
			{
				XmlDocument xmlDoc = new XmlDocument();
				try
				{
					xmlDoc.LoadXml(value);
					// The document's first child is taken as the root. If it is not TimeTemplates,
					// its children are still parsed, but the state ends invalid.
					XmlNode infosNode = xmlDoc.FirstChild;
					if (infosNode.Name != "TimeTemplates")
						IsInValidState = false;

					// Existing templates are dropped only after the text has loaded.
					Clear();
					foreach(XmlNode sheetNode in infosNode.ChildNodes)
					{
						if (sheetNode.Name != "Template")
							continue;

						// The first child is read as the name, whatever its element name, so items
						// are taken from index 1 onward.
						XmlNode templateName = sheetNode.FirstChild;
						if (templateName == null)
							continue;

						TimeTemplate tt = new TimeTemplate(templateName.InnerText);
						try
						{
							for(int i=1; i<sheetNode.ChildNodes.Count; i++)
							{
								XmlNode entryNode = sheetNode.ChildNodes[i];
								if (entryNode.Name != "Item")
									continue;

								// StringDictionary keys are case-insensitive. When an element
								// repeats inside an Item, the last one wins.
								StringDictionary teInfo = new StringDictionary();
								foreach(XmlNode teNode in entryNode.ChildNodes)
								{
									teInfo[teNode.Name] = teNode.InnerText;
								}

								int interval = 0;
								if (teInfo["Type"] == "IDefault")
								{
									interval = 0;
								}
								else if (teInfo["Type"] == "User")
								{
									if (teInfo["Interval"] == "D")
										interval = -1;
									else if (teInfo["Interval"] == "W")
										interval = -2;
									else if (teInfo["Interval"] == "M")
										interval = -3;
									else if (teInfo["Interval"] == "T")
										interval = -4;
									else
									{
										try
										{
											interval = int.Parse(teInfo["Interval"]);
										}
										catch
										{
											// An Interval that is missing or not a number skips
											// only this item.
											continue;
										}
									}
								}
								else
								{
									continue;
								}

								// A missing or non-numeric Bars, StartTime or EndTime throws here.
								// The empty catch below then drops the whole template.
								int    nBars     = int.Parse(teInfo["Bars"]);
								int    startTime = int.Parse(teInfo["StartTime"]);
								int    endTime   = int.Parse(teInfo["EndTime"]);
								// Anything but the exact text Yes reads as false.
								bool usesBars    = teInfo["UsesBars"] == "Yes" ? true : false;

								EAutoSessions autoSessions = EAutoSessions.EASNone;
								if (teInfo["Automatic"] == "Yes")
								{
									if (teInfo.ContainsKey("Sessions"))
									{
										// Any Sessions value other than "First" or
										// "AllData" reads back as EASAllSessions.
										if (teInfo["Sessions"] == "First")
											autoSessions = EAutoSessions.EASFirstSession;
										else if (teInfo["Sessions"] == "AllData")
											autoSessions = EAutoSessions.EASAllData;
										else
											autoSessions = EAutoSessions.EASAllSessions;
									}
									else
									{
										autoSessions = EAutoSessions.EASAllSessions;
									}
								}

								// ForceUtcTimes has no XML form, so entries read back always get
								// false.
								TimeTemplateEntry teItem = new TimeTemplateEntry(interval, nBars, usesBars, startTime, endTime, false, autoSessions);
								tt.Entries.Add(teItem);
							}

							Add(tt);
						}
						catch
						{
						}
					}

					// The state is recomputed here, so it is true only when the root was
					// TimeTemplates.
					IsInValidState = infosNode.Name == "TimeTemplates";
				}
				catch
				{
					IsInValidState = false;
				}
			}
		}

		#endregion
	}
}
