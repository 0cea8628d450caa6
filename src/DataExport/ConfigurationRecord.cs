/*
 * Holds the settings for one data export and the helpers around them. ConfigurationRecord keeps
 * each setting as a public field and carries it in three ways: as XML elements through
 * SaveToXmlNode and LoadFromXmlNode, as readable summary lines, and as command-line switches.
 * Clone copies a record by saving it to a detached XML node and loading it back, so a new field
 * must be handled in both the save and the load methods or clones will drop it. ExportFormat is a
 * fixed set of instances, and the record compares formats by reference. DisplayName decorates
 * configuration names for display and strips the decoration back off, and DataExportCommon builds
 * the default folder and file paths.
 */
using System;
using System.Xml;
using System.Collections;
using System.IO;
using DalleZo.Avalanche;
using System.Globalization;

namespace DataExport {
	/// <summary>
	/// An ordered list of aspects. The ArrayList indexer returns object, so IsEqualTo compares
	/// entries by reference, position by position: [A, B] and [B, A] are not equal.
	/// </summary>
	public class DataAspectCollection {
		ArrayList myAspects = new ArrayList ();
		/// <summary>
		/// The array's elements are copied into the internal list. A null array makes
		/// ArrayList.AddRange throw ArgumentNullException.
		/// </summary>
		public DataAspectCollection (DataAspect[] aspects) {
			myAspects.AddRange (aspects);
		}
		public bool Contains (DataAspect aspect) {
			return myAspects.Contains (aspect);
		}
		public bool IsEqualTo (DataAspectCollection other) {
			if (myAspects.Count != other.myAspects.Count) return false;
			for (int i = 0; i < myAspects.Count; i++) {
				if (myAspects[i] != other.myAspects[i]) return false;
			}
			return true;
		}
	}

	/// <summary>
	/// The constructor is private, so the four static fields are the only instances. That is why ==
	/// and reference comparisons elsewhere work as identity checks, and why GetByName hands back
	/// these same objects after an XML load.
	/// </summary>
	public class ExportFormat {
		public readonly EExportFormat ID;
		public readonly string Name;
		public readonly static ExportFormat Legacy = new ExportFormat (EExportFormat.Legacy, "Legacy");
		public readonly static ExportFormat SpaceDelimited = new ExportFormat (EExportFormat.SpaceDelimited, "Space Delimited");
		public readonly static ExportFormat CommaDelimited = new ExportFormat (EExportFormat.CommaDelimited, "Comma Delimited");
		public readonly static ExportFormat TabDelimited = new ExportFormat (EExportFormat.TabDelimited, "Tab Delimited");
		/// <summary>
		/// The order of this array sets the order of AllNames and the order in which lookups
		/// search.
		/// </summary>
		public readonly static ExportFormat[] All = new ExportFormat[] {Legacy, SpaceDelimited, CommaDelimited, TabDelimited};

		private ExportFormat (EExportFormat id, string name) {
			ID = id;
			Name = name;
		}

		/// <summary>
		/// Builds a new array on each access, in the order of All: "Legacy", "Space Delimited",
		/// "Comma Delimited", "Tab Delimited".
		/// </summary>
		public static string[] AllNames {
			get {
				ArrayList names = new ArrayList ();
				foreach (ExportFormat format in All) {
					names.Add (format.Name);
				}
				return (string[]) names.ToArray (typeof (string));
			}
		}
		
		/// <summary>
		/// Linear search. Returns null when no format has the id.
		/// </summary>
		public static ExportFormat GetById (EExportFormat id) {
			foreach (ExportFormat format in All) {
				if (format.ID == id) return format;
			}
			return null;
		}
		/// <summary>
		/// Exact, case-sensitive match on the display name: "Comma Delimited" matches, but "comma
		/// delimited" returns null. LoadFromXmlNode assigns this result directly, so an unknown
		/// name leaves the record with a null ExportFormat.
		/// </summary>
		public static ExportFormat GetByName (string name) {
			foreach (ExportFormat format in All) {
				if (format.Name == name) return format;
			}
			return null;
		}
		/// <summary>
		/// Returned without a leading dot. GetDescriptionArray adds "*.".
		/// </summary>
		public string FileExtension {
			get {
				switch (ID) {
				case EExportFormat.Legacy: return "?CH";
				case EExportFormat.SpaceDelimited: return "prn";
				case EExportFormat.CommaDelimited: return "csv";
				case EExportFormat.TabDelimited: return "txt";
				default: return "unknown";
				}
			}
		}
		/// <summary>
		/// Legacy has no delimiter and returns null, so callers must allow for null here.
		/// </summary>
		public string Delimiter {
			get {
				switch (ID) {
				case EExportFormat.Legacy: return null;
				case EExportFormat.SpaceDelimited: return " ";
				case EExportFormat.CommaDelimited: return ",";
				case EExportFormat.TabDelimited: return "\t";
				default: return "unknown";
				}
			}
		}
	}

	/// <summary>
	/// The config file and the log file sit in the same folder as the default export path, under
	/// the user's Personal folder. Each property is worked out again on every access.
	/// </summary>
	public class DataExportCommon {
		public static string ConfigDirectory { get { return DefaultExportPath; } }
		public static string ConfigFilePath { get { return Path.Combine (ConfigDirectory, "DataExportConfig.xml"); } }
		public static string DefaultExportPath { get { return Path.Combine (System.Environment.GetFolderPath (System.Environment.SpecialFolder.Personal), @"My DalleZo Workspaces\Export"); } }

		public static string DataExportLogFilePath {
			get { return Path.Combine (DataExportCommon.ConfigDirectory, "DataExport.log"); }
		}
	}

	/// <summary>
	/// Display names are the base name, then "*" when modified, then " (default)" when default.
	/// Analyze strips them in reverse order, so Compose("Daily", true, true) gives "Daily*
	/// (default)", and Analyze of that gives "Daily", true, true.
	/// </summary>
	public class DisplayName {
		const string NO_NAME = "no name";
		const string DIRTY_MARK = "*";
		const string DEFAULT_MARK = " (default)";

		/// <summary>
		/// baseName must not be null. An empty base is shown as "no name", and Analyze turns that
		/// back into "".
		/// </summary>
		public static string Compose (string baseName, bool isDefault, bool isModified) {
			string result = baseName.Length > 0 ? baseName : NO_NAME;
			if (isModified) result += DIRTY_MARK;
			if (isDefault) result += DEFAULT_MARK;
			return result;
		}
		/// <summary>
		/// The default mark is removed before the dirty mark because Compose appends it last.
		/// Reversing these steps would leave "*" inside names such as "Daily* (default)".
		/// </summary>
		public static void Analyze (string displayName, out string baseName, out bool isDefault, out bool isModified) {
			baseName = displayName;

			isDefault = baseName.EndsWith (DEFAULT_MARK);
			if (isDefault) baseName = baseName.Substring (0, baseName.Length - DEFAULT_MARK.Length);

			isModified = baseName.EndsWith (DIRTY_MARK);
			if (isModified) baseName = baseName.Substring (0, baseName.Length - DIRTY_MARK.Length);

			// Only an exact, case-sensitive "no name" maps back to empty. "No Name" is kept as a
			// base name.
			if (baseName == NO_NAME) baseName = "";
		}
		/// <summary>
		/// Names that contain either mark, or any case variant of "no name", are rejected, so
		/// Compose followed by Analyze always returns the same base name.
		/// </summary>
		public static bool IsBaseNameValid (string baseName) {
			if (baseName == null || baseName.Length == 0) return false;

			if (baseName.IndexOf ("\\") >= 0) return false;
			if (baseName.IndexOf ("/") >= 0) return false;
			if (baseName.IndexOf (DEFAULT_MARK) >= 0) return false;
			if (baseName.IndexOf (DIRTY_MARK) >= 0) return false;
			if (baseName.ToUpper () == NO_NAME.ToUpper ()) return false;

			return true;
		}

		/// <summary>
		/// This and the next three helpers each run the full Analyze and keep one output.
		/// </summary>
		public static string GetBaseName (string displayName) {
			string baseName;
			bool isDefault;
			bool isModified;

			Analyze (displayName, out baseName, out isDefault, out isModified);
			return baseName;
		}
        public static bool IsDefault (string displayName) {
			string baseName;
			bool isDefault;
			bool isModified;

			Analyze (displayName, out baseName, out isDefault, out isModified);
			return isDefault;
        }
        public static bool IsModified (string displayName) {
			string baseName;
			bool isDefault;
			bool isModified;

			Analyze (displayName, out baseName, out isDefault, out isModified);
			return isModified;
        }
        /// <summary>
        /// True for "no name", "no name*" and "no name (default)", and also for "" or "*", because
        /// these strip down to an empty base.
        /// </summary>
        public static bool IsUnnamed (string displayName) {
			string baseName;
			bool isDefault;
			bool isModified;

			Analyze (displayName, out baseName, out isDefault, out isModified);
			return baseName.Length == 0;
        }
	}

	/// <summary>
	/// Wraps a custom format string that is passed to DateTime.ToString, so the current culture
	/// applies. In the default format "MM/dd/yyyy", '/' is the culture's date separator.
	/// </summary>
	public class DateFormatter {
		private string myFormatString;
		public DateFormatter (string formatString) {
			this.myFormatString = formatString;
		}
		public string Format (DateTime dt) {
			return dt.ToString (myFormatString);
		}

		public string FormatString {
			get { return myFormatString; }
			set { myFormatString = value; }
		}

		/// <summary>
		/// Returns a new instance on each access, so records never share one mutable formatter.
		/// </summary>
		public static DateFormatter Default { get { return new DateFormatter ("MM/dd/yyyy"); } }
	}

	/// <summary>
	/// Field initializers are the values a setting keeps when the XML it is loaded from lacks the
	/// matching element.
	/// </summary>
	public class ConfigurationRecord {
		public string Name = "";

		public string Symbols = "";
		public TimePeriod TimePeriod = TimePeriod.Tick;
		/// <summary>
		/// Used only when TimePeriod is IntraDay, both in comparison and in the /t switch.
		/// </summary>
		public int MinutesPerBar = 1;
		public Range Range = Range.AllAvailableData;
		/// <summary>
		/// RecordCount applies only to Range.NumberOfRecords and DayCount only to
		/// Range.NumberOfDays.
		/// </summary>
		public int RecordCount = 1000;
		public int DayCount = 100;
		/// <summary>
		/// Used only for Range.DateRange. The parameterless constructor overwrites these, but the
		/// XML constructor leaves them at MinValue unless the elements are present.
		/// </summary>
		public DateTime FromDate = DateTime.MinValue;
		public DateTime ToDate = DateTime.MinValue;

		public ExportFormat ExportFormat = ExportFormat.SpaceDelimited;

		public EPriceFormat PriceFormat = EPriceFormat.Decimal;
		public DateFormatter DateFormat = DateFormatter.Default;
		public bool IsLastRecordFirst = true;

		public bool WriteHeader = true;
		public bool ExportEmpty = false;
		public bool ExpiredContracts = false;

		/// <summary>
		/// Aspects is used for every format except Legacy. LegacyAspect and LegacyConvert32to16
		/// below are used only for Legacy.
		/// </summary>
		public DataAspect[] Aspects = DataAspect.TickAspects;
		public ELegacyDataAspect LegacyAspect = ELegacyDataAspect.OHLCVOI;
		public bool LegacyConvert32to16 = false;

		public string OutputPath = DataExportCommon.DefaultExportPath;
		public ETimeDisplayZone TimeDisplayZone = ETimeDisplayZone.Exchange;

		/// <summary>
		/// The default date range runs from seven days before today to today.
		/// </summary>
		public ConfigurationRecord () {
			FromDate = DateTime.Today.AddDays (-7);
			ToDate = DateTime.Today;
		}
		public ConfigurationRecord (XmlNode xmlNode) {
			LoadFromXmlNode (xmlNode);
		}

		/// <summary>
		/// Makes a deep copy through XML, Name included. A value that SaveToXmlNode does not write,
		/// or LoadFromXmlNode does not read, falls back to its field default in the copy.
		/// </summary>
		public ConfigurationRecord Clone () {
			XmlDocument xmlDoc = new XmlDocument ();
			XmlNode node = xmlDoc.CreateNode (XmlNodeType.Element, "ClonedNode", "");

			SaveToXmlNode (node, xmlDoc);
			return new ConfigurationRecord (node);
		}
		public void LoadFromXmlNode (XmlNode xmlNode) {
			// A node with no "name" attribute gives a null indexer result, and this line throws
			// NullReferenceException.
			Name = xmlNode.Attributes["name"].Value;

			// Child order does not matter. Unknown elements and non-element nodes are skipped, and
			// a repeated element overwrites the earlier value.
			foreach (XmlNode child in xmlNode.ChildNodes) {
				if (child.NodeType == XmlNodeType.Element) {
					// int.Parse, bool.Parse and DateTime.Parse throw FormatException on malformed
					// text. Dates are parsed with the invariant culture to match how SaveToXmlNode
					// writes them.
					if (child.Name == "Symbols") Symbols = child.InnerText;
					else if (child.Name == "TimePeriod") TimePeriod = TimePeriod.GetByName (child.InnerText);
					else if (child.Name == "MinutesPerBar") MinutesPerBar = int.Parse (child.InnerText);
					else if (child.Name == "Range") Range = Range.GetByName (child.InnerText);
					else if (child.Name == "RecordCount") RecordCount = int.Parse (child.InnerText);
					else if (child.Name == "DayCount") DayCount = int.Parse (child.InnerText);
					else if (child.Name == "FromDate") FromDate = DateTime.Parse (child.InnerText, CultureInfo.InvariantCulture);
					else if (child.Name == "ToDate") ToDate = DateTime.Parse (child.InnerText, CultureInfo.InvariantCulture);
					else if (child.Name == "ExportFormat") ExportFormat = DataExport.ExportFormat.GetByName (child.InnerText);
					else if (child.Name == "PriceFormat") {
						// Any unrecognised text falls back to Decimal.
						switch (child.InnerText) {
						case "Classic": PriceFormat = EPriceFormat.Classic; break;
						case "Decimal": PriceFormat = EPriceFormat.Decimal; break;
						case "Formatted": PriceFormat = EPriceFormat.Formatted; break;
						default: PriceFormat = EPriceFormat.Decimal; break;
						}
					}
					else if (child.Name == "DateFormat") DateFormat = new DateFormatter (child.InnerText);
					else if (child.Name == "TimeDisplayZone") {
						// Any unrecognised text falls back to Exchange.
						switch (child.InnerText) {
						case "Local": TimeDisplayZone = ETimeDisplayZone.Local; break;
						case "UTC": TimeDisplayZone = ETimeDisplayZone.UTC; break;
						case "Exchange": TimeDisplayZone = ETimeDisplayZone.Exchange; break;
						default: TimeDisplayZone = ETimeDisplayZone.Exchange; break;
						}
					}
					else if (child.Name == "IsLastRecordFirst") IsLastRecordFirst = bool.Parse (child.InnerText);
					else if (child.Name == "WriteHeader") WriteHeader = bool.Parse (child.InnerText);
					else if (child.Name == "ExportEmpty") ExportEmpty = bool.Parse (child.InnerText);
					else if (child.Name == "ExpiredContracts") ExpiredContracts = bool.Parse (child.InnerText);
					else if (child.Name == "Aspects") {
						// Names that DataAspect.GetByName does not resolve are dropped. An empty
						// Aspects element replaces the default aspects with an empty array.
						ArrayList a = new ArrayList ();
						foreach (XmlNode aspectChild in child.ChildNodes) {
							if (aspectChild.NodeType == XmlNodeType.Element && aspectChild.Name == "Aspect") {
								DataAspect aspect = DataAspect.GetByName (aspectChild.InnerText);
								if (aspect != null) a.Add (aspect);
							}
						}
						Aspects = (DataAspect[]) a.ToArray (typeof (DataAspect));
					}
					else if (child.Name == "LegacyAspects") {
						// Unlike the switches above, unrecognised text leaves LegacyAspect at its
						// previous value.
						if (child.InnerText == "OHLC") LegacyAspect = ELegacyDataAspect.OHLC;
						else if (child.InnerText == "VOI") LegacyAspect = ELegacyDataAspect.VOI;
						else if (child.InnerText == "OHLCVOI") LegacyAspect = ELegacyDataAspect.OHLCVOI;
					}
					else if (child.Name == "Legacy32to16") LegacyConvert32to16 = bool.Parse (child.InnerText);
					else if (child.Name == "OutputPath") OutputPath = child.InnerText;
				}
			}
		}
		/// <summary>
		/// Appends to the given node without clearing it. The element names written here must match
		/// the names LoadFromXmlNode looks for.
		/// </summary>
		public XmlNode SaveToXmlNode (XmlNode node, XmlDocument xmlDoc) {
			XmlAttribute attName = xmlDoc.CreateAttribute ("name");
			attName.Value = Name;
			node.Attributes.Append (attName);

			XmlNode nSymbols = xmlDoc.CreateNode (XmlNodeType.Element, "Symbols", "");
			nSymbols.InnerText = Symbols;
			node.AppendChild (nSymbols);

			XmlNode nTimePeriod = xmlDoc.CreateNode (XmlNodeType.Element, "TimePeriod", "");
			nTimePeriod.InnerText = TimePeriod.Name;
			node.AppendChild (nTimePeriod);

			XmlNode nMinutesPerBar = xmlDoc.CreateNode (XmlNodeType.Element, "MinutesPerBar", "");
			nMinutesPerBar.InnerText = MinutesPerBar.ToString ();
			node.AppendChild (nMinutesPerBar);

			XmlNode nRange = xmlDoc.CreateNode (XmlNodeType.Element, "Range", "");
			nRange.InnerText = Range.Name;
			node.AppendChild (nRange);

			XmlNode nRecordCount = xmlDoc.CreateNode (XmlNodeType.Element, "RecordCount", "");
			nRecordCount.InnerText = RecordCount.ToString ();
			node.AppendChild (nRecordCount);

			XmlNode nDayCount = xmlDoc.CreateNode (XmlNodeType.Element, "DayCount", "");
			nDayCount.InnerText = DayCount.ToString ();
			node.AppendChild (nDayCount);

			XmlNode nFromDate = xmlDoc.CreateNode (XmlNodeType.Element, "FromDate", "");
			// The invariant culture makes the text read back the same way on machines with any
			// regional settings.
			nFromDate.InnerText = FromDate.ToString (CultureInfo.InvariantCulture);
			node.AppendChild (nFromDate);

			XmlNode nToDate = xmlDoc.CreateNode (XmlNodeType.Element, "ToDate", "");
			nToDate.InnerText = ToDate.ToString (CultureInfo.InvariantCulture);
			node.AppendChild (nToDate);

			XmlNode nExportFormat = xmlDoc.CreateNode (XmlNodeType.Element, "ExportFormat", "");
			nExportFormat.InnerText = ExportFormat.Name;
			node.AppendChild (nExportFormat);

			XmlNode nPriceFormat = xmlDoc.CreateNode (XmlNodeType.Element, "PriceFormat", "");
			// An enum value outside these cases leaves the element empty, and loading then falls
			// back to Decimal.
			switch (PriceFormat) {
			case EPriceFormat.Classic: nPriceFormat.InnerText = "Classic"; break;
			case EPriceFormat.Decimal: nPriceFormat.InnerText = "Decimal"; break;
			case EPriceFormat.Formatted: nPriceFormat.InnerText = "Formatted"; break;
			}
			node.AppendChild (nPriceFormat);

			XmlNode nDateFormat = xmlDoc.CreateNode (XmlNodeType.Element, "DateFormat", "");
			nDateFormat.InnerText = DateFormat.FormatString;
			node.AppendChild (nDateFormat);

			XmlNode nTimeDisplayZone = xmlDoc.CreateNode (XmlNodeType.Element, "TimeDisplayZone", "");
			switch (TimeDisplayZone) {
			case ETimeDisplayZone.Exchange: nTimeDisplayZone.InnerText = "Exchange"; break;
			case ETimeDisplayZone.Local: nTimeDisplayZone.InnerText = "Local"; break;
			case ETimeDisplayZone.UTC: nTimeDisplayZone.InnerText = "UTC"; break;
			}
			node.AppendChild (nTimeDisplayZone);

			XmlNode nIsLastRecordFirst = xmlDoc.CreateNode (XmlNodeType.Element, "IsLastRecordFirst", "");
			// bool.ToString writes "True" or "False", which bool.Parse accepts on load.
			nIsLastRecordFirst.InnerText = IsLastRecordFirst.ToString ();
			node.AppendChild (nIsLastRecordFirst);

			XmlNode nWriteHeader = xmlDoc.CreateNode (XmlNodeType.Element, "WriteHeader", "");
			nWriteHeader.InnerText = WriteHeader.ToString ();
			node.AppendChild (nWriteHeader);

			XmlNode nExportEmpty = xmlDoc.CreateNode (XmlNodeType.Element, "ExportEmpty", "");
			nExportEmpty.InnerText = ExportEmpty.ToString ();
			node.AppendChild (nExportEmpty);

			XmlNode nExpiredContracts = xmlDoc.CreateNode (XmlNodeType.Element, "ExpiredContracts", "");
			nExpiredContracts.InnerText = ExpiredContracts.ToString ();
			node.AppendChild (nExpiredContracts);

			XmlNode nAspects = xmlDoc.CreateNode (XmlNodeType.Element, "Aspects", "");
			// One Aspect child per entry, in order, so the order-sensitive comparison in IsEqualTo
			// gives the same result after a round trip.
			foreach (DataAspect aspect in Aspects) {
				XmlNode nAspect = xmlDoc.CreateNode (XmlNodeType.Element, "Aspect", "");
				nAspect.InnerText = aspect.Name;
				nAspects.AppendChild (nAspect);
			}
			node.AppendChild (nAspects);
			
			XmlNode nLegacyAspects = xmlDoc.CreateNode (XmlNodeType.Element, "LegacyAspects", "");
			switch (LegacyAspect) {
			case ELegacyDataAspect.OHLC: nLegacyAspects.InnerText = "OHLC"; break;
			case ELegacyDataAspect.VOI: nLegacyAspects.InnerText = "VOI"; break;
			case ELegacyDataAspect.OHLCVOI: nLegacyAspects.InnerText = "OHLCVOI"; break;
			}
			node.AppendChild (nLegacyAspects);

			XmlNode nLegacy32to16 = xmlDoc.CreateNode (XmlNodeType.Element, "Legacy32to16", "");
			nLegacy32to16.InnerText = LegacyConvert32to16.ToString ();
			node.AppendChild (nLegacy32to16);

			XmlNode nOutputPath = xmlDoc.CreateNode (XmlNodeType.Element, "OutputPath", "");
			nOutputPath.InnerText = OutputPath;
			node.AppendChild (nOutputPath);

			return node;
		}
		/// <summary>
		/// Produces one summary line per setting. Lines or details that do not apply to the chosen
		/// period, range or format are left out.
		/// </summary>
		public string[] GetDescriptionArray () {
			ArrayList list = new ArrayList ();

			list.Add ("Symbols: " + Symbols);

			string sTimePeriod = "Time Period: " + TimePeriod.Name;
			if (TimePeriod == TimePeriod.IntraDay) sTimePeriod += ", Minutes per bar = " + MinutesPerBar.ToString ();
			list.Add (sTimePeriod);

			// With Range.NumberOfDays and DayCount 100, this gives "Range: " plus the range name
			// plus ", Day count = 100".
			string sRange = "Range: " + Range.Name;
			if (Range != Range.AllAvailableData) {
				if (Range == Range.NumberOfRecords) sRange += ", Record count = " + RecordCount.ToString ();
				else if (Range == Range.NumberOfDays) sRange += ", Day count = " + DayCount.ToString ();
				else if (Range == Range.DateRange) sRange += ", From " + FromDate.ToShortDateString () + " To " + ToDate.ToShortDateString ();
			}
			list.Add (sRange);

			list.Add ("Export format: " + ExportFormat.Name + " (*." + ExportFormat.FileExtension + ")");

			string sPriceFormat = "Price format: ";
			switch (PriceFormat) {
			case EPriceFormat.Classic: sPriceFormat += "Classic"; break;
			case EPriceFormat.Decimal: sPriceFormat += "Decimal"; break;
			case EPriceFormat.Formatted: sPriceFormat += "Formatted"; break;
			}
			list.Add (sPriceFormat);

			list.Add ("Date format: " + DateFormat.FormatString);

			string sTimeZone = "Time Zone: ";
			switch (TimeDisplayZone) {
			case ETimeDisplayZone.Exchange: sTimeZone += "Exchange"; break;
			case ETimeDisplayZone.Local: sTimeZone += "Local"; break;
			case ETimeDisplayZone.UTC: sTimeZone += "UTC"; break;
			}
			list.Add (sTimeZone);

			list.Add ("Last record first: " + (IsLastRecordFirst ? "yes" : "no"));
			list.Add ("Write header: " + (WriteHeader ? "yes" : "no"));
			list.Add ("Export empty: " + (ExportEmpty ? "yes" : "no"));
			// The expired-contracts line is left out for Tick and IntraDay periods.
			if (TimePeriod != TimePeriod.Tick && TimePeriod != TimePeriod.IntraDay)
				list.Add ("Expired contracts: " + (ExpiredContracts ? "yes" : "no"));

			string sAspects = "Aspects: ";
			// Legacy shows LegacyAspect instead of the Aspects list, and only Legacy gets the
			// 32-to-16 line.
			if (ExportFormat == ExportFormat.Legacy) {
				switch (LegacyAspect) {
				case ELegacyDataAspect.OHLC: sAspects += "OHLC"; break;
				case ELegacyDataAspect.VOI: sAspects += "VOI"; break;
				case ELegacyDataAspect.OHLCVOI: sAspects += "OHLCVOI"; break;
				}
			} else {
				for (int i = 0; i < Aspects.Length; i++) {
					if (i > 0) sAspects += ", ";
					sAspects += Aspects[i].Name;
				}
			}
			list.Add (sAspects);
			if (ExportFormat == ExportFormat.Legacy)
				list.Add ("Convert 32 to 16 bits: " + (LegacyConvert32to16 ? "yes" : "no"));

			list.Add ("Output path: " + OutputPath);

			return (string[]) list.ToArray (typeof (string));
		}

		/// <summary>
		/// Values that only matter in one mode are compared only in that mode: two NumberOfDays
		/// records that differ only in RecordCount are equal. The legacy fields and the aspect list
		/// are compared whatever the format.
		/// </summary>
		public bool IsEqualTo (ConfigurationRecord other) {
			if (Symbols != other.Symbols) return false;

			if (TimePeriod != other.TimePeriod) return false;
			if (TimePeriod == TimePeriod.IntraDay && MinutesPerBar != other.MinutesPerBar) return false;

			if (Range != other.Range) return false;
			if (Range == Range.NumberOfDays && DayCount != other.DayCount) return false;
			else if (Range == Range.NumberOfRecords && RecordCount != other.RecordCount) return false;
			else if (Range == Range.DateRange) {
				if (FromDate != other.FromDate) return false;
				if (ToDate != other.ToDate) return false;
			}

			// Reference comparison works because ExportFormat instances are unique.
			if (ExportFormat != other.ExportFormat) return false;

			if (PriceFormat != other.PriceFormat) return false;
			// Formatters are compared by their format string, because each record holds its own
			// DateFormatter instance.
			if (DateFormat.FormatString != other.DateFormat.FormatString) return false;
			if (TimeDisplayZone != other.TimeDisplayZone) return false;

			if (IsLastRecordFirst != other.IsLastRecordFirst) return false;
			// Name takes no part in the comparison.
			if (WriteHeader != other.WriteHeader) return false;
			if (ExportEmpty != other.ExportEmpty) return false;
			if (LegacyAspect != other.LegacyAspect) return false;
			if (LegacyConvert32to16 != other.LegacyConvert32to16) return false;
			if (ExpiredContracts != other.ExpiredContracts) return false;
			
			// Same length and same order are both required.
			if (Aspects.Length != other.Aspects.Length) return false;
			for (int i = 0; i < Aspects.Length; i++) {
				if (Aspects[i] != other.Aspects[i]) return false;
			}

			if (OutputPath != other.OutputPath) return false;

			return true;
		}

		/// <summary>
		/// The object initializer runs after the constructor, so this record keeps the
		/// last-seven-days date range.
		/// </summary>
		public static ConfigurationRecord CreateInitialRecord () {
			return new ConfigurationRecord () {
				Name = "Default",
				Symbols = "us*",
			};
		}
		/// <summary>
		/// Uses DateRange with the constructor's dates, which run from seven days ago to today.
		/// </summary>
		public static ConfigurationRecord CreateAnotherRecord () {
			return new ConfigurationRecord () {
				Name = "Another Configuration",
				TimePeriod = TimePeriod.Daily,
				PriceFormat = EPriceFormat.Decimal,
				Range = Range.DateRange,
				Symbols = "sp, dj, eu",
				ExportFormat = ExportFormat.CommaDelimited,
			};
		}

		/// <summary>
		/// Null text gives a null entry, which ComposeCommandLineArgs adds to its array as is. The
		/// switch and value are joined with no separator. ("/s", "us*") gives "/sus*", and ("/s",
		/// "sp, dj, eu") gives /s"sp, dj, eu".
		/// </summary>
		string composeSwitch (string sw, string text) {
			if (text == null) return null;

			string normalizedText = text.Trim ();

			bool whitespaceFound = false;
			foreach (char ch in normalizedText.ToCharArray ()) {
				if (char.IsWhiteSpace (ch)) {
					whitespaceFound = true;
					break;
				}
			}

			// Only text that still holds whitespace after Trim is quoted.
			if (whitespaceFound) return sw + '"' + normalizedText + '"';
			return sw + normalizedText;
		}
		/// <summary>
		/// Gives, for example, "/i+" for true and "/i-" for false.
		/// </summary>
		string composeFlagSwitch (string sw, bool val) {
			return composeSwitch (sw, val ? "+" : "-");
		}

		/// <summary>
		/// Builds the switches in a fixed order, one entry each, plus "/16" or "/32" for Legacy. A
		/// period, range, format or zone value outside the listed cases produces a null entry.
		/// </summary>
		public string[] ComposeCommandLineArgs () {
			ArrayList list = new ArrayList ();

			list.Add (composeSwitch ("/s", Symbols));

			string swT = null;
			switch (TimePeriod.ID) {
			case ETimePeriod.Tick: swT = "T"; break;
			// IntraDay with 5 minutes per bar gives "/tI5".
			case ETimePeriod.IntraDay: swT = "I" + MinutesPerBar.ToString (); break;
			case ETimePeriod.Daily: swT = "D"; break;
			case ETimePeriod.Weekly: swT = "W"; break;
			case ETimePeriod.Monthly: swT = "M"; break;
			}
			list.Add (composeSwitch ("/t", swT));

			string swR = null;
			switch (Range.ID) {
			case ERange.AllAvailableData: swR = "A"; break;
			case ERange.NumberOfRecords: swR = "N" + RecordCount.ToString (); break;
			case ERange.NumberOfDays: swR = "D" + DayCount.ToString (); break;
			// Dates use the current culture's short format. If that format contains whitespace,
			// the whole value is quoted.
			case ERange.DateRange: swR = "R" + FromDate.ToShortDateString () + "," + ToDate.ToShortDateString (); break;
			}
			list.Add (composeSwitch ("/r", swR));

			string swFS = null;
			switch (ExportFormat.ID) {
			case EExportFormat.Legacy: swFS = "L"; break;
			case EExportFormat.CommaDelimited: swFS = "C"; break;
			case EExportFormat.SpaceDelimited: swFS = "S"; break;
			case EExportFormat.TabDelimited: swFS = "T"; break;
			}
			list.Add (composeSwitch ("/fs", swFS));

			string swFP = null;
			switch (PriceFormat) {
			case EPriceFormat.Classic: swFP = "C"; break;
			case EPriceFormat.Decimal: swFP = "D"; break;
			case EPriceFormat.Formatted: swFP = "F"; break;
			}
			list.Add (composeSwitch ("/fp", swFP));

			// "MM/dd/yyyy" has no whitespace and stays unquoted, while a format such as
			// "MM/dd/yyyy HH:mm" would be quoted.
			list.Add (composeSwitch ("/fd", DateFormat.FormatString));

			string swFZ = null;
			switch (TimeDisplayZone) {
			case ETimeDisplayZone.Exchange: swFZ = "E"; break;
			case ETimeDisplayZone.Local: swFZ = "L"; break;
			case ETimeDisplayZone.UTC: swFZ = "U"; break;
			}
			list.Add (composeSwitch ("/fz", swFZ));

			list.Add (composeFlagSwitch ("/i", IsLastRecordFirst));
			list.Add (composeFlagSwitch ("/h", WriteHeader));
			list.Add (composeFlagSwitch ("/e", ExportEmpty));
			list.Add (composeFlagSwitch ("/x", ExpiredContracts));

			string swA;
			if (ExportFormat == ExportFormat.Legacy) {
				switch (LegacyAspect) {
				case ELegacyDataAspect.OHLC: swA = "OHLC"; break;
				case ELegacyDataAspect.VOI: swA = "VOI"; break;
				case ELegacyDataAspect.OHLCVOI: swA = "OHLCVOI"; break;
				// The default case makes sure swA is always assigned and falls back to OHLCVOI.
				default: swA = "OHLCVOI"; break;
				}
			} else {
				ArrayList aspectNames = new ArrayList ();
				foreach (DataAspect aspect in Aspects) aspectNames.Add (aspect.Name);
				// Names are joined with commas and no spaces, so the value is quoted only if a
				// name itself holds whitespace. An empty list gives a bare "/a".
				swA = string.Join (",", (string[]) aspectNames.ToArray (typeof (string)));
			}
			list.Add (composeSwitch ("/a", swA));
			// A bare flag with no value, emitted only for Legacy.
			if (ExportFormat == ExportFormat.Legacy) {
				if (LegacyConvert32to16) list.Add ("/16");
				else list.Add ("/32");
			}

			// The default path contains spaces, so it is passed quoted.
			list.Add (composeSwitch ("/o", OutputPath));

			return (string[]) list.ToArray (typeof (string));
		}

		/// <summary>
		/// Exchange adds the caller's offset: 14:00 UTC with an offset of -5 hours gives 09:00.
		/// Local converts with the machine's current time zone, and UTC or any other value returns
		/// the input unchanged. offsetFromUTC is used only for Exchange.
		/// </summary>
		public DateTime AdjustTimeDisplayZone (DateTime utcDateTime, TimeSpan offsetFromUTC) {
			DateTime res;
			switch (TimeDisplayZone) {
			case ETimeDisplayZone.Exchange:
				res = utcDateTime + offsetFromUTC;
				break;
			case ETimeDisplayZone.Local:
				res = TimeZone.CurrentTimeZone.ToLocalTime (utcDateTime);
				break;
			case ETimeDisplayZone.UTC:
			default:
				res = utcDateTime;
				break;
			}
			return res;
		}
	}
}
