/*
 * Keeps a named set of export configuration records, saves them to an XML file with a Default
 * attribute, and turns command-line switches into an adjusted copy of one record. The constructor
 * loads the file when it exists. If there is no file, or the load throws, it seeds an initial
 * record and makes it the default. CommandLineArgs splits argv into raw switch strings, and
 * Read(string[], ...) maps those onto a clone of the chosen record, reporting bad letters as
 * ApplicationException. SymbolWildcardParser splits a symbol list into entries.
 * SingleSymbolWildcardProcessor expands one wildcard entry through an asynchronous symbol search
 * and then per-category symbol or forex lists, reporting progress through status events.
 */
using System;
using System.IO;
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche;

namespace DataExport
{
	/// <summary>
	/// Records are keyed by base name. Lookups that take user-facing names (Contains, Delete, Read,
	/// SetDefault, IsDefault) first strip display decorations with DisplayName.GetBaseName, while
	/// Insert and Update key by rec.Name exactly as given.
	/// </summary>
	public class ConfigurationManager
	{
		/// <summary>
		/// Both element names are shared by saveToFile and loadFromFile, so changing either one
		/// makes previously saved files unreadable.
		/// </summary>
		private const string ROOT_NODE_NAME = "DataExport";
		private const string CFG_REC_NODE_NAME = "ConfigurationRecord";

		/// <summary>
		/// Base name of the default record. Nothing ties it to myRecords, so it can name a record
		/// that does not exist, and GetDefault then returns null.
		/// </summary>
		private string myDefault;

		/// <summary>
		/// Maps record name to ConfigurationRecord. Hashtable enumeration order is unspecified, so
		/// AllDisplayNames, AllBaseNames and the saved file list records in no fixed order.
		/// </summary>
		private Hashtable myRecords = new Hashtable();

		public ConfigurationManager()
		{
			// Read or build the configuration file:
			bool loaded = false;
			// Any exception from Load is swallowed and leaves loaded false. Examples are malformed
			// XML, a missing Default attribute, or a duplicate record name.
			if(CanLoad)
			{
				try
				{
					Load();
					loaded = true;
				}
				catch(Exception)
				{
				}
			}
			// Reached when no file exists or loading threw; the initial record is inserted and
			// named as the default, so GetDefault has something to return.
			if(!loaded)
			{
				// Do build if config file doesn't exist (or fails to load):
				ConfigurationRecord cr = ConfigurationRecord.CreateInitialRecord();
				Insert(cr);
				myDefault = cr.Name;
			}
		}

		#region Disk File Persistence

		public bool CanLoad
		{
			// Load and Save use this same path, so the file checked here is the one that Load
			// reads.
			get { return File.Exists(DataExportCommon.ConfigFilePath); }
		}

		public  void Load()
		{
			// Clearing first means the file's records replace everything in memory, and myDefault
			// is then taken from the file's Default attribute.
			myRecords.Clear();
			loadFromFile(DataExportCommon.ConfigFilePath);
		}

		public void Save()
		{
			// Writes every record currently held plus the current default name; XmlDocument.Save
			// replaces any existing file.
			saveToFile(DataExportCommon.ConfigFilePath);
		}

		#endregion

		#region CRUD

		public bool Contains(string recName)
		{
			// Accepts a display name, such as one returned by AllDisplayNames, and reduces it to
			// the base name before the lookup.
			string bname = DisplayName.GetBaseName(recName);
			return myRecords.Contains(bname);
		}

		/// <summary>
		/// Name in this configuration record object must not exist. Returns false (and does nothing) otherwise
		/// </summary>
		/// <param name="rec"></param>
		/// <returns></returns>
		public bool Insert(ConfigurationRecord rec)
		{
			// The key is rec.Name as given, with no GetBaseName reduction, so the name stored here
			// is what later lookups must reduce to.
			if(myRecords.Contains(rec.Name))
				return false;

			myRecords.Add(rec.Name, rec);
			return true;
		}
		/// <summary>
		/// Name in this configuration record object must exist. Returns false (indicating an error) otherwise
		/// </summary>
		/// <param name="rec"></param>
		/// <returns></returns>
		public bool Update(ConfigurationRecord rec)
		{
			if(!myRecords.Contains(rec.Name))
				return false;

			// The stored object is replaced by rec itself; later changes to rec show up in this
			// manager and in the next Save.
			myRecords[rec.Name] = rec;
			return true;
		}
		/// <summary>
		/// Returns false if update failed (no such record)
		/// </summary>
		/// <param name="rec"></param>
		/// <returns></returns>
		public bool Delete(string recName)
		{
			string bname = DisplayName.GetBaseName(recName);

			if(!myRecords.Contains(bname))
				return false;

			// Deleting the default record leaves myDefault naming a missing key, and GetDefault
			// then returns null.
			myRecords.Remove(bname);
			return true;
		}
		/// <summary>
		/// Returns null if no such record
		/// </summary>
		/// <param name="rec"></param>
		/// <returns></returns>
		public ConfigurationRecord Read(string recName)
		{
			string bname = DisplayName.GetBaseName(recName);
			if(!myRecords.Contains(bname))
				return null;

			return myRecords[bname] as ConfigurationRecord;
		}

		/// <summary>
		/// Can return null. This is not supposed to happen, but we must handle this unexpected case..
		/// </summary>
		/// <returns></returns>
		public ConfigurationRecord GetDefault()
		{
			// The Hashtable indexer returns null for a missing key, so a stale default name gives
			// null here rather than an exception.
			return myRecords[myDefault] as ConfigurationRecord;
		}
		/// <summary>
		/// Must exist, else sets to non-existant. Exception NOT thrown!
		/// </summary>
		/// <param name="recName"></param>
		public void SetDefault(string recName)
		{
			// Because the name is reduced first, a decorated name taken from AllDisplayNames can
			// be passed back unchanged.
			myDefault = DisplayName.GetBaseName(recName);
		}
		/// <summary>
		/// Can return false even if default name not set. A configuration record must exist
		/// with recName.
		/// </summary>
		/// <param name="recName"></param>
		/// <returns></returns>
		public bool IsDefault(string recName)
		{
			return myDefault == DisplayName.GetBaseName(recName);
		}
		/// <summary>
		/// Enumerates names, with * for default. Useful for listing UIs
		/// </summary>
		public string[] AllDisplayNames
		{
			get
			{
				ArrayList names = new ArrayList();

				foreach(ConfigurationRecord rec in myRecords.Values)
				{
					string bname = rec.Name;
					// Stored records are listed as unmodified, so the modified flag passed to
					// Compose is always false here.
					bool isDef = bname == myDefault;
					bool isMod = false;

					string dispName = DisplayName.Compose(bname, isDef, isMod);
					names.Add(dispName);
				}

				// ToArray with typeof(string) builds a real string[], so the as cast does not
				// yield null.
				return names.ToArray(typeof(string)) as string[];
			}
		}

		public string DefaultDisplayName
		{
			// Composed from myDefault even when no record by that name exists.
			get { return DisplayName.Compose(myDefault, true, false); }
		}

		public string[] AllBaseNames
		{
			get
			{
				ArrayList names = new ArrayList();

				foreach(ConfigurationRecord rec in myRecords.Values)
				{
					names.Add(rec.Name);
				}

				return names.ToArray(typeof(string)) as string[];
			}
		}

		#endregion

		#region Command-line Arguments procdessing

		/// <summary>
		/// Converts command line args to equivalent ConfigurationRecord, so engine may
		/// perform equivalent operation. Errors reported through ApplicationExeption.
		/// Starts from the configuration named in the command line (or the default one).
		/// </summary>
		/// <param name="argv"></param>
		/// <param name="isModified">Indicates whether configurqtion has been modified by command-line switches</param>
		/// <param name="notProcessedArgs">Returns tokens that aren't recognized as command-line switches</param>
		/// <returns></returns>
		public ConfigurationRecord Read(string[] argv, out bool isModified,
			out string[] notProcessedArgs)
		{
			// Every token of argv passes through CommandLineArgs; tokens that match no switch come
			// back in notProcessedArgs for the caller to handle.
			CommandLineArgs cmdArgs = new CommandLineArgs(argv);
			notProcessedArgs = cmdArgs.notProcessed;
			isModified = cmdArgs.IsConfigurationModified;

			// Build configuration record
			ConfigurationRecord baseRec = cmdArgs.configuration == null ?
				GetDefault() : Read(cmdArgs.configuration);
			// /c names a record by display or base name, and without /c the default is used; null
			// means that name matched nothing, or the default is missing.
			if(baseRec == null)
			{
				ThrowError("Error resolving configuration record");
			}

			// All overrides below are applied to the result of Clone, not to baseRec, so the
			// stored record object is not assigned here.
			ConfigurationRecord rec = baseRec.Clone();

			// Modify it as per command line
			if(cmdArgs.symbols != null)
			{
				// The symbol list string replaces the record's list as a whole; it is not merged
				// with the stored one.
				rec.Symbols = cmdArgs.symbols;
			}
			if(cmdArgs.timePeriod != null)
			{
				// A bare /t switch gives an empty value, which is reported here rather than
				// indexed.
				if(cmdArgs.timePeriod.Length == 0)
				{
					ThrowError("Time period letter not specified"); // shouldn't happen
				}
				else
				{
					// Only the first letter, upper-cased, picks the period, and for T, D, W and M
					// the rest is ignored. For example, "i15" becomes IntraDay with MinutesPerBar
					// 15, while a bare "I" keeps the record's existing bar size.
					char chrFirst = cmdArgs.timePeriod.ToUpper()[0];
					switch(chrFirst)
					{
						case 'T':
							rec.TimePeriod = TimePeriod.Tick;
							break;
						case 'I':
							rec.TimePeriod = TimePeriod.IntraDay;
							if(cmdArgs.timePeriod.Length > 1)
							{
								string striMPB = cmdArgs.timePeriod.Substring(1);
								// int.Parse throws FormatException rather than
								// ApplicationException on non-numeric text such as "I5m".
								rec.MinutesPerBar = int.Parse(striMPB);
							}
							break;
						case 'D':
							rec.TimePeriod = TimePeriod.Daily;
							break;
						case 'W':
							rec.TimePeriod = TimePeriod.Weekly;
							break;
						case 'M':
							rec.TimePeriod = TimePeriod.Monthly;
							break;
						default:
							ThrowError("Time period letter " + chrFirst + " not recognized");
							break;
					}
				}
			}
			if(cmdArgs.range != null)
			{
				if(cmdArgs.range.Length == 0)
				{
					ThrowError("Range letter not specified"); // shouldn't happen
				}
				else
				{
					// Same first-letter scheme as the time period: "n500" selects NumberOfRecords
					// with RecordCount 500, and a bare letter keeps the stored count.
					char chrFirst = cmdArgs.range.ToUpper()[0];
					switch(chrFirst)
					{
						case 'A':
							rec.Range = Range.AllAvailableData;
							break;
						case 'N':
							rec.Range = Range.NumberOfRecords;
							if(cmdArgs.range.Length > 1)
							{
								string stri = cmdArgs.range.Substring(1);
								rec.RecordCount = int.Parse(stri);
							}
							break;
						case 'D':
							rec.Range = Range.NumberOfDays;
							if(cmdArgs.range.Length > 1)
							{
								string stri = cmdArgs.range.Substring(1);
								rec.DayCount = int.Parse(stri);
							}
							break;
						case 'R':
							rec.Range = Range.DateRange;
							if(cmdArgs.range.Length > 1)
							{
								string str = cmdArgs.range.Substring(1);
								// Text after R is split at commas. The first part is the from date
								// and the optional second part is the to date, which otherwise
								// defaults to today. Both are parsed with DateTime.Parse under the
								// current culture.
								string[] fromto = str.Split(new Char[]{','});
								rec.FromDate = DateTime.Parse(fromto[0]);
								if(fromto.Length > 1)
									rec.ToDate = DateTime.Parse(fromto[1]);
								else
									rec.ToDate = DateTime.Today;
							}
							else
							{
								// A bare R covers the span from seven days before today up to
								// today.
								rec.ToDate = DateTime.Today;
								rec.FromDate = rec.ToDate;
								rec.FromDate = rec.FromDate.AddDays(-7);
							}
							break;
						default:
							ThrowError("Range letter " + chrFirst + " not recognized");
							break;
					}
				}
			}
			if(cmdArgs.format != null)
			{
				if(cmdArgs.format.Length == 0)
				{
					ThrowError("Format letter not specified"); // shouldn't happen
				}
				else
				{
					// L for Legacy is accepted here as well as the three delimiter letters.
					char chrFirst = cmdArgs.format.ToUpper()[0];
					switch(chrFirst)
					{
						case 'L':
							rec.ExportFormat = ExportFormat.Legacy;
							break;
						case 'S':
							rec.ExportFormat = ExportFormat.SpaceDelimited;
							break;
						case 'C':
							rec.ExportFormat = ExportFormat.CommaDelimited;
							break;
						case 'T':
							rec.ExportFormat = ExportFormat.TabDelimited;
							break;
						default:
							ThrowError("Format letter " + chrFirst + " not recognized");
							break;
					}
				}
			}
			if(cmdArgs.priceFormat != null)
			{
				char chrFirst = cmdArgs.priceFormat.ToUpper()[0];
				switch(chrFirst)
				{
					case 'C':
						rec.PriceFormat = EPriceFormat.Classic;
						break;
					case 'F':
						rec.PriceFormat = EPriceFormat.Formatted;
						break;
					case 'D':
						rec.PriceFormat = EPriceFormat.Decimal;
						break;
					default:
						ThrowError("Price format letter " + chrFirst + " not recognized");
						break;
				}
			}
			if(cmdArgs.dateFormat != null)
			{
				// The whole value, such as "dd/MM/yy", is handed to DateFormatter without a letter
				// lookup.
				rec.DateFormat = new DateFormatter(cmdArgs.dateFormat);
			}
			if(cmdArgs.timeDisplayZone != null)
			{
				char chrFirst = cmdArgs.timeDisplayZone.ToUpper()[0];
				switch(chrFirst)
				{
					case 'L':
						rec.TimeDisplayZone = ETimeDisplayZone.Local;
						break;
					case 'U':
						rec.TimeDisplayZone = ETimeDisplayZone.UTC;
						break;
					case 'E':
						rec.TimeDisplayZone = ETimeDisplayZone.Exchange;
						break;
					default:
						ThrowError("Time display zone letter " + chrFirst + " not recognized");
						break;
				}
			}
			if(cmdArgs.lastRecordFirst != null)
			{
				// No arg(s) means "on"
				rec.IsLastRecordFirst = procSwitchOption(cmdArgs.lastRecordFirst);
			}
			if(cmdArgs.writeHeader != null)
			{
				// No arg(s) means "on"
				rec.WriteHeader = procSwitchOption(cmdArgs.writeHeader);
			}
			if(cmdArgs.exportEmpty != null)
			{
				// No arg(s) means "on"
				rec.ExportEmpty = procSwitchOption(cmdArgs.exportEmpty);
			}
			if(cmdArgs.expiredContracts != null)
			{
				// No arg(s) means "on"
				rec.ExpiredContracts = procSwitchOption(cmdArgs.expiredContracts);
			}
			if(cmdArgs.aspectList != null)
			{
				// The three legacy aspect names are matched without regard to case; any other
				// value is treated as a comma-separated aspect list.
				if(cmdArgs.aspectList.ToUpper() == "OHLC")
				{
					rec.LegacyAspect = ELegacyDataAspect.OHLC;
				}
				else if(cmdArgs.aspectList.ToUpper() == "VOI")
				{
					rec.LegacyAspect = ELegacyDataAspect.VOI;
				}
				else if(cmdArgs.aspectList.ToUpper() == "OHLCVOI")
				{
					rec.LegacyAspect = ELegacyDataAspect.OHLCVOI;
				}
				else
				{
					// rec.TimePeriod has already been updated by any /t switch, so aspects are
					// checked against the new period whatever order the switches had on the
					// command line.
					rec.Aspects = getAspectList(cmdArgs.aspectList, rec.TimePeriod);
				}
			}
			if(cmdArgs.legacy32to16bits != null)
			{
				// CommandLineArgs only produces "16" (from /16) or "32" (from /32), so /32 turns
				// the conversion off.
				if(cmdArgs.legacy32to16bits=="16")
					rec.LegacyConvert32to16 = true;
				else
					rec.LegacyConvert32to16 = false;
			}
			if(cmdArgs.outputPath != null)
			{
				rec.OutputPath = cmdArgs.outputPath;
			}

			return rec;
		}

		public static string CommandLineSwitches
		{
			get { return CommandLineArgs.CommandLineSwitches; }
		}

		/// <summary>
		/// Each comma-separated name is trimmed, must be a known aspect, and must appear in the
		/// names applicable to tp. The first failing name throws. The result keeps input order and
		/// repeats duplicates. The applicability check compares exact strings through
		/// StringCollection.Contains.
		/// </summary>
		private DataAspect[] getAspectList(string aspectList, TimePeriod tp)
		{
			ArrayList aspects = new ArrayList();

			StringCollection appAspNames = new StringCollection();
			appAspNames.AddRange(DataAspect.GetApplicableAspectNames(tp));

			string[] spl = aspectList.Split(new Char[]{','});
			foreach(string strAsp in spl)
			{
				string asp = strAsp.Trim();
				if(DataAspect.GetByName(asp) == null)
				{
					ThrowError("Aspect '" + asp + "' not found");
				}
				else if(!appAspNames.Contains(asp))
				{
					ThrowError("Aspect '" + asp + "' is not applicable for time period " + 
						tp.Name);
				}
				else
				{
					aspects.Add(DataAspect.GetByName(asp));
				}
			}

			return aspects.ToArray(typeof(DataAspect)) as DataAspect[];
		}

		private bool procSwitchOption(string optString)
		{
			// A bare switch such as "/h" arrives here as an empty string after Substring and Trim.
			if(optString.Length==0) // no option after switch is same as "on"
				return true;
			if(optString=="+")
				return true;
			if(optString=="-")
				return false;
			ThrowError("expected '+' or '-' instead of '" + optString + "'");
			// ThrowError always throws, so this return is never reached; it only completes the
			// method's return path.
			return true;
		}

		private void ThrowError(string message)
		{
			// Every switch error, apart from int and date parsing, surfaces as
			// ApplicationException whose message can be shown to the user.
			throw new ApplicationException(message);
		}
		#endregion

		#region private methods
		private void saveToFile(string fileName)
		{
			// The layout is one root element carrying the Default attribute, with one
			// ConfigurationRecord child per record that rec.SaveToXmlNode fills in. loadFromFile
			// expects exactly this layout.
			XmlDocument doc = new XmlDocument();

			XmlNode rootNode = doc.CreateNode(XmlNodeType.Element, ROOT_NODE_NAME, "");
			XmlAttribute defAtt = doc.CreateAttribute("", "Default", "");
			defAtt.Value = myDefault;
			rootNode.Attributes.Append(defAtt);

			foreach(ConfigurationRecord rec in myRecords.Values)
			{
				XmlNode cfgNode = doc.CreateNode(XmlNodeType.Element, CFG_REC_NODE_NAME, "");
				rec.SaveToXmlNode(cfgNode, doc);
				rootNode.AppendChild(cfgNode);
			}

			// The root is attached only after all children are built, and doc.Save then writes the
			// whole tree.
			doc.AppendChild(rootNode);
			doc.Save(fileName);
		}

		private void loadFromFile(string fileName)
		{
			XmlDocument doc = new XmlDocument();
			// Load errors such as a missing file or bad XML propagate to the caller; the
			// constructor swallows them and falls back to an initial record.
			doc.Load(fileName);

			// Only a top-level element named DataExport is read; a file without one leaves the
			// records empty and myDefault unchanged.
			foreach(XmlNode xn in doc.ChildNodes)
			{
				if(xn.Name == ROOT_NODE_NAME)
				{
					// A missing Default attribute makes the indexer return null, and reading Value
					// then throws NullReferenceException.
					myDefault = xn.Attributes["Default"].Value; // Ex if fails

					foreach(XmlNode xn1 in xn.ChildNodes)
					{
						// Child elements with any other name are skipped.
						if(xn1.Name == CFG_REC_NODE_NAME)
						{
							ConfigurationRecord rec = new ConfigurationRecord(xn1);
							// Hashtable.Add throws ArgumentException on a repeated name, which
							// stops the load with earlier records already added.
							myRecords.Add(rec.Name, rec); // Ex if fails
						}
					}
				}
			}
		}

		#endregion
	}

	/// <summary>
	/// CommandLine reader/encoder, utility class only.
	/// Not designed for general-purpose use (customized responses and Exceptions)
	/// </summary>
	class CommandLineArgs
	{
		// Command line switches:

		//              /c<config-name> - configuration to use

		//              /s<symbol-list> - comma separated symbol/mask list

		//              /t<time-period> - Time period 
		//                   T - Tick
		//                   I<nn> - Intraday (<nn> minutes per bar)
		//                    D - Daily
		//                    W - Weekly
		//                    M - Monthly

		//              /r<range>
		//                   A - All
		//                   N<nn> - Number of records
		//                   D<nn> - number of Days
		//                   R<fd,td> - date Range

		//              /fs<format-separator>
		//                   S - Space delimited
		//                  C - Comma delimited
		//                   T - Tab delimited

		//              /fp - price format
		//					C - Classic
		//					F - Formatted
		//					D - Decimal

		//              /fd<date-format> - date format
		//					MM/dd/yyyy
		//					MM/dd/yy
		//					dd/MM/yyyy
		//					dd/MM/yy
		//					or custom-defined date format

		//              /fz<time-display-zone>
		//					L - Local
		//					U - UTC
		//					E - Exchange

		//              /i[+|-] - Last record first (on/off)
		//              /h[+|-] - Write header (on/off)
		//              /e[+|-] - Export empty symbol files (on/off)

		//              /x[+|-] - Include expired contracts

		//              /a<aspect-list> - Comma separated aspect list
		//										(must be applicable to time period)
		//                  If tick: Date,Time,Close,Size
		//                  If IntraDay: Date,Time,Open,High,Low,Close,Tick Count
        //                  If anything else (Daily, Weekly or Monthly): Date,Open,High,Low,Close,Volume,OpenInt

		//              /o<output-path> - string output path

		public readonly string configuration;
		/// <summary>
		/// In each switch field, null means the switch was absent and an empty string means it was
		/// given with nothing after its prefix.
		/// </summary>
		public readonly string symbols;
		public readonly string timePeriod;
		public readonly string range;
		public readonly string format;
		public readonly string priceFormat;
		public readonly string dateFormat;
		public readonly string timeDisplayZone;
		public readonly string lastRecordFirst;
		public readonly string writeHeader;
		public readonly string exportEmpty;
		public readonly string expiredContracts;
		public readonly string aspectList;
		public readonly string outputPath;
		/// <summary>
		/// Set only by the exact tokens /32 and /16; when both appear, the last one wins.
		/// </summary>
		public readonly string legacy32to16bits;

		public readonly string[] notProcessed;

		/// <summary>
		/// Each token is matched by a case-sensitive prefix in the order below, and a repeated
		/// switch overwrites the earlier value. For example, "/cMain" sets configuration to "Main",
		/// "/i-" sets lastRecordFirst to "-", and "/C" matches no switch, so it goes to
		/// notProcessed.
		/// </summary>
		public CommandLineArgs(string[] argv)
		{
			ArrayList notProc = new ArrayList();
			foreach(string arg in argv)
			{
				if(arg.StartsWith("/c"))
				{
					configuration=arg.Substring(2).Trim();
				}

				else if(arg.StartsWith("/s"))
				{
					symbols=arg.Substring(2).Trim();
				}

				else if(arg.StartsWith("/t"))
				{
					timePeriod=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/r"))
				{
					range=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/fs"))
				{
					format=arg.Substring(3).Trim();
				}
				else if(arg.StartsWith("/fp"))
				{
					priceFormat=arg.Substring(3).Trim();
				}
				else if(arg.StartsWith("/fd"))
				{
					dateFormat=arg.Substring(3).Trim();
				}
				else if(arg.StartsWith("/fz"))
				{
					timeDisplayZone=arg.Substring(3).Trim();
				}
				else if(arg.StartsWith("/i"))
				{
					lastRecordFirst=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/h"))
				{
					writeHeader=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/e"))
				{
					exportEmpty=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/x"))
				{
					expiredContracts=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/a"))
				{
					aspectList=arg.Substring(2).Trim();
				}
				else if(arg.StartsWith("/o"))
				{
					outputPath=arg.Substring(2).Trim();
				}
				else if(arg=="/32")
				{
					legacy32to16bits="32";
				}
				else if(arg=="/16")
				{
					legacy32to16bits="16";
				}
				else
				{
					notProc.Add(arg);
				}
			}

			// Unmatched tokens keep their original order.
			notProcessed = notProc.ToArray(typeof(string)) as string[];
		}

		public static string CommandLineSwitches
		{
			// The help text mirrors the comment block above the fields, so a new switch needs
			// adding in both places as well as in the constructor.
			get {return "\n" +
"/c<config-name> - configuration to use\n" +
"/s<symbol-list> - comma separated symbol/mask list\n" +
"/t<time-period> - Time period \n" +
"\tT - Tick \n" +
"\tI<nn> - Intraday (<nn> minutes per bar)\n" +
"\tD - Daily\n" +
"\tW - Weekly\n" +
"\tM - Monthly\n" +
"/r<range>\n" +
"\tA - All\n" +
"\tN<nn> - Number of records\n" +
"\tD<nn> - number of Days\n" +
"\tR<fd,td> - date Range\n" +
"/fs<format-separator>\n" +
"\tS - Space delimited\n" +
"\tC - Comma delimited\n" +
"\tT - Tab delimited\n" +
"/fp - price format\n" +
"\tC - Classic\n" +
"\tF - Formatted\n" +
"\tD - Decimal\n" +
"/fd<date-format>\n" +
"\tMM/dd/yyyy\n" +
"\tMM/dd/yy\n" +
"\tdd/MM/yyyy\n" +
"\tdd/MM/yy\n" +
"\tor custom-defined date format\n" +
"/fz<time-display-zone>\n" +
"\tL - Local\n" +
"\tU - UTC\n" +
"\tE - Exchange\n" +
"/i[+|-] - Last record first (on/off)\n" +
"/h[+|-] - Write header (on/off)\n" +
"/e[+|-] - Export empty symbol files (on/off)\n" +
"/x[+|-] - Include expired contracts\n" +
"/a<aspect-list> - Comma separated aspect list (must be applicable to time period)\n" +
"\tTick: Date, Time, Close, Size\n" +
"\tIntra-Day: Date, Time, Open, High, Low, Close, Tick Count\n" +
"\tDaily, Weekly, Monthly: Date, Open, High, Low, Close, Volume, OpenInt\n" +
"/o<output-path>\n";  }
		}

		/// <summary>
		/// True if configuration switch found in commmand line
		/// </summary>
		public bool IsConfigurationSpecified
		{
			// True even for a bare /c, whose empty name is still looked up by Read.
			get { return configuration != null; }
		}
		/// <summary>
		/// True if any switch other than the configuration switch was specified
		/// </summary>
		public bool IsConfigurationModified
		{
			get 
			{
				// The /c switch itself is excluded, so a command line with only /c reports false.
				return 
					symbols != null ||
					timePeriod != null ||
					range != null ||
					format != null ||
					priceFormat != null ||
					dateFormat != null ||
					lastRecordFirst != null ||
					writeHeader != null ||
					exportEmpty != null ||
					expiredContracts != null ||
					aspectList != null ||
					outputPath != null; 
			}
		}
	}

	/// <summary>
	/// Helps parse "AAA, BBB, C*" style strings
	/// </summary>
	public class SymbolWildcardParser
	{
		/// <summary>
		/// Parse fills only Symbol and IsWildcard; the instrument-type fields keep their default
		/// false and null values.
		/// </summary>
		public class ParsedInfo
		{
			public string Symbol;
			public bool IsWildcard;

			public bool HasInstrumentTypes;
			public string[] InstrumentTypes;
			public bool IsWildcardInstrumentType;
			
			public ParsedInfo()
			{
			}
		}

		public class ParsingException : ApplicationException
		{
			public ParsingException(string errorMessage) : base(errorMessage)
			{
			}
		}

		/// <summary>
		/// Splits the line at commas; entries ending with '*' are marked as wildcards.
		/// </summary>
		public static ParsedInfo[] Parse(string wCardLine)
		{
			// The delimiter set holds both '*' and ','. Each step takes text up to whichever of
			// the two comes next, and the reported delimiter decides whether the entry is plain or
			// a wildcard.
			ArrayList pis = new ArrayList();

			DalleZo.Utility.CharacterSet csWCard = new DalleZo.Utility.CharacterSet("*,");

			DalleZo.Utility.Parser parser = new DalleZo.Utility.Parser(wCardLine);
			while(true)
			{
				// Each pass adds at most one entry; the loop ends at end of input, or after the
				// final undelimited remainder is taken.
				if(parser.IsEOS(true))
				{
					break;
				}

				ParsedInfo pi = new ParsedInfo();

				char chrDelim;
				string str = parser.GetUpToDelimiterFromSet(csWCard, true, out chrDelim);

				if(str == null)
				{
					// Text with no further delimiter is the last entry; only this remainder is
					// trimmed here.
					pi.Symbol = parser.GetRemainingContent(true).Trim();
					pis.Add(pi);
					break;
				}
				else
				{
					if(chrDelim == ',')
					{
						pi.Symbol = str;
						pis.Add(pi);
					}
					else
					{
						// For an entry ending in '*', the star itself is not part of Symbol. "C*"
						// stores "C" with IsWildcard set, and the comma after it is skipped so the
						// next pass starts on the following entry.
						pi.Symbol = str;
						pi.IsWildcard = true;
						pis.Add(pi);

						parser.SkipChar(',', /*cancat*/false, /*skipws*/true);
					}
				}
			}

			return pis.ToArray(typeof(ParsedInfo)) as ParsedInfo[];
		}
	}


	/// <summary>
	/// A non-wildcard entry finishes with Success inside the constructor. A wildcard entry starts a
	/// search and then one list per included category. Events fired from the constructor reach no
	/// listener, since none can be attached yet, so callers should read StatusCode after
	/// construction.
	/// </summary>
	public class SingleSymbolWildcardProcessor : StatusSource, IDisposable
	{
		event StatusChanged myStatusChanged;

		SymbolWildcardParser.ParsedInfo myInfo;
		bool myIncludeExpired;
		/// <summary>
		/// Built lazily on the first shouldIncludeCategory call, then reused for every later
		/// category.
		/// </summary>
		StringCollection myCategoriesToExport;
		bool myExportAllCategories;
		/// <summary>
		/// Once set, it makes the composite status RequestFailed for good.
		/// </summary>
		bool myIsInError;

		SymbolSearchFacet myFacet;
		LiveSymbolSearch mySearch;
		SymbolCategory[] myCategories;
		LiveSymbolOrForexList[] mySymbolOrForexLists;

		/// <summary>
		/// Wraps exactly one of a symbol list or a forex list, and re-raises its status changes
		/// with the wrapper as the source.
		/// </summary>
		class LiveSymbolOrForexList : StatusSource
		{
			public readonly LiveSymbolList SymbolList;
			public readonly LiveForexList ForexList;

			event StatusChanged myStatusChanged;

			public LiveSymbolOrForexList(LiveSymbolList symList)
			{
				SymbolList = symList;
				SymbolList.StatusChangedEvent += new StatusChanged(SymbolList_StatusChangedEvent);

				ForexList = null;
			}

			public LiveSymbolOrForexList(LiveForexList fxList)
			{
				SymbolList = null;

				ForexList = fxList;
				ForexList.StatusChangedEvent += new StatusChanged(ForexList_StatusChangedEvent);
			}

			public StatusCode StatusCode
			{
				// Falls back to RequestFailed only when neither list is set.
				get { return SymbolList != null ? SymbolList.StatusCode : ForexList != null ? ForexList.StatusCode : StatusCode.RequestFailed; }

			}
			public StatusDescription StatusDescription
			{
				get { return SymbolList != null ? SymbolList.StatusDescription : ForexList.StatusDescription; }
			}

			
			public event StatusChanged StatusChangedEvent
			{
				add { myStatusChanged += value; }
				remove { myStatusChanged -= value; }
			}


			/// <summary>
			/// Collects the Symbol of every hit from whichever list is present.
			/// </summary>
			public string[] Symbols
			{
				get
				{
					ArrayList al = new ArrayList();

					if(SymbolList != null)
					{
						foreach(SearchedSymbol s in SymbolList.Hits)
						{
							al.Add(s.Symbol);
						}
					}
					else
					{
						foreach(SearchedForex s in ForexList.Hits)
						{
							al.Add(s.Symbol);
						}
					}

					return al.ToArray(typeof(string)) as string[];
				}
			}


			/// <summary>
			/// The wrapper passes itself rather than the inner list, so handlers see the wrapper as
			/// the source.
			/// </summary>
			void SymbolList_StatusChangedEvent(StatusSource source)
			{
				if(myStatusChanged != null)
					myStatusChanged(this);
			}
			void ForexList_StatusChangedEvent(StatusSource source)
			{
				if(myStatusChanged != null)
					myStatusChanged(this);
			}
		}


		/// <summary>
		/// includeExpired only affects the per-category GetSymbols calls; the search itself is
		/// issued with expired set to false.
		/// </summary>
		public SingleSymbolWildcardProcessor(DalleZo.Avalanche.KitSupport.Kit kit, SymbolWildcardParser.ParsedInfo info, bool includeExpired)
		{
			myInfo = info;
			myIncludeExpired = includeExpired;

			if(!myInfo.IsWildcard)
			{
				FireStatus(StatusCode.Success);
				return;
			}

			myFacet = kit as SymbolSearchFacet;

			mySearch = myFacet.GetSymbolSearchFor('I', myInfo.Symbol, /*expired*/false);
			mySearch.StatusChangedEvent += new StatusChanged(SearchStatusChangedEvent);

			// Only records Incomplete as the last fired code, since no handler can be attached
			// during construction.
			FireStatus(StatusCode.Incomplete);
		}

		public void Dispose()
		{
		}

		public string[] DownloadedSymbols
		{
			get
			{
				// Returns null until the composite status is Success, for example while any
				// category list is still Incomplete.
				if(StatusCode != StatusCode.Success)
				{
					return null;
				}

				if(!myInfo.IsWildcard)
				{
					// The entry is returned on its own, upper-cased with the invariant culture, so
					// "abc" becomes "ABC".
					return new string[]{myInfo.Symbol.ToUpper(System.Globalization.CultureInfo.InvariantCulture)};
				}

				ArrayList al = new ArrayList();
				foreach(LiveSymbolOrForexList lsl in mySymbolOrForexLists)
				{
					// Symbols are concatenated in category order with no removal of duplicates.
					al.AddRange(lsl.Symbols);
				}
				return al.ToArray(typeof(string)) as string[];
			}
		}
	
		public StatusDescription StatusDescription
		{
			// Built anew from the composite status on each read.
			get { return new DalleZo.Avalanche.Utility.SimpleStatusDescription(StatusCode); }
		}

		
		public event StatusChanged StatusChangedEvent
		{
			add { myStatusChanged += value; }
			remove { myStatusChanged -= value; }
		}

		/// <summary>
		/// Starts at RequestFailed, so a first Success or Incomplete counts as a change, while a
		/// first RequestFailed is not raised.
		/// </summary>
		StatusCode myLastFiredStatusCode = StatusCode.RequestFailed;

		public StatusCode StatusCode { get { return SymbolListCompositeStatus; } }


		string comparableCategoryName(string name)
		{
			// Gives a comparison key that ignores case and surrounding spaces, so " future "
			// becomes "FUTURE"; ToUpper uses the current culture.
			return name.ToUpper().Trim();
		}
		
		/// <summary>
		/// Precedence is: a wildcard instrument type exports all categories; otherwise the listed
		/// types are used; otherwise only Index and Future. A category matches on either its short
		/// or its long type name. Entries from SymbolWildcardParser.Parse never set those flags, so
		/// they take the Index and Future default.
		/// </summary>
		bool shouldIncludeCategory(SymbolCategory category)
		{
			if(myCategoriesToExport == null)
			{
				myCategoriesToExport = new StringCollection();
				if(myInfo.IsWildcardInstrumentType)
				{
					myExportAllCategories = true;
				}
				else if(myInfo.HasInstrumentTypes)
				{
					foreach(string s in myInfo.InstrumentTypes)
					{
						myCategoriesToExport.Add(comparableCategoryName(s));	
					}
				}
				else // wildcard symbol witrhout instument type means export all futures, indexes
				{
					myCategoriesToExport.Add(comparableCategoryName("Index"));
					myCategoriesToExport.Add(comparableCategoryName("Future"));
				}
			}

			if(myExportAllCategories)
			{
				return true;
			}

			return myCategoriesToExport.Contains(comparableCategoryName(category.SymbolType.ShortName)) || 
				myCategoriesToExport.Contains(comparableCategoryName(category.SymbolType.LongName));
		}

		void SearchStatusChangedEvent(DalleZo.Avalanche.StatusSource source)
		{
			// Ignores events from any source other than this instance's own search.
			if(mySearch != source)
			{
				return;
			}

			// Other codes, such as Incomplete, leave everything as it is until the search settles.
			if(mySearch.StatusCode == DalleZo.Avalanche.StatusCode.Success)
			{
				ArrayList al = new ArrayList();
				foreach(SymbolCategory ct in mySearch.Hits)
				{
					if(shouldIncludeCategory(ct))
					{
						al.Add(ct);
					}
				}

				myCategories = al.ToArray(typeof(SymbolCategory)) as SymbolCategory[];
				
				// One wrapper is built per included category. FOREX categories use GetForexes, and
				// the others use GetSymbols with the exclude-expired flag set to the inverse of
				// myIncludeExpired.
				mySymbolOrForexLists = new LiveSymbolOrForexList[myCategories.Length];
				for(int i=0; i<myCategories.Length; i++)
				{
					if(myCategories[i].SymbolType.TypeCode == DalleZo.Avalanche.SymbolType.FOREX)
						mySymbolOrForexLists[i] = new LiveSymbolOrForexList(myCategories[i].GetForexes());
					else
						mySymbolOrForexLists[i] = new LiveSymbolOrForexList(myCategories[i].GetSymbols(/*excExp*/!myIncludeExpired));
					mySymbolOrForexLists[i].StatusChangedEvent += new StatusChanged(SymbolListStatusChangedEvent);
				}

				// With no matching categories, no list will ever raise an event, so Success has to
				// be reported here; DownloadedSymbols then returns an empty array.
				if(mySymbolOrForexLists.Length == 0)
				{
					FireStatus(StatusCode.Success);
				}

			}
			else if(mySearch.StatusCode == DalleZo.Avalanche.StatusCode.RequestFailed)
			{
				myIsInError = true;
				FireStatus(StatusCode.RequestFailed);
			}
		}

		/// <summary>
		/// Until the category lists exist, this follows the search status. After that, any failed
		/// list gives RequestFailed and any incomplete list gives Incomplete. For example, lists in
		/// Success, Incomplete and Success give Incomplete, while Incomplete and RequestFailed give
		/// RequestFailed.
		/// </summary>
		StatusCode SymbolListCompositeStatus
		{
			get
			{
				if(!myInfo.IsWildcard)
				{
					return StatusCode.Success;
				}

				if(myIsInError) 
				{
					return StatusCode.RequestFailed;
				}

				if(mySymbolOrForexLists == null)
				{
					if(mySearch == null)
					{
						return StatusCode.RequestFailed;
					}
					return mySearch.StatusCode;
				}

				bool incomplete = false;
				foreach(LiveSymbolOrForexList sl in mySymbolOrForexLists)
				{
					if(sl.StatusCode == StatusCode.RequestFailed)
					{
						return StatusCode.RequestFailed;
					}

					if(sl.StatusCode == StatusCode.Incomplete)
					{
						incomplete = true;
					}
				}

				return incomplete ? StatusCode.Incomplete : StatusCode.Success;
			}
		}

		void SymbolListStatusChangedEvent(DalleZo.Avalanche.StatusSource source)
		{
			// Recomputed on every list change: the last list to finish turns the composite into
			// Success and fires it once, and intermediate Incomplete states fire nothing.
			switch(SymbolListCompositeStatus)
			{
				case StatusCode.Success:
					ProcDownloadedSymbolList();
					break;
				
				case StatusCode.RequestFailed:
					myIsInError = true;
					FireStatus(StatusCode.RequestFailed);
					break;
				
				default:
					break;
			}
		}

		/// <summary>
		/// Success is only raised once every category list has reported Success; DownloadedSymbols
		/// reads the lists directly at that point.
		/// </summary>
		void ProcDownloadedSymbolList()
		{
			FireStatus(StatusCode.Success);
		}

		/// <summary>
		/// Raises the event only when the code differs from myLastFiredStatusCode. That field is
		/// updated with every new code, whether or not a listener is attached. Callers should still
		/// poll StatusCode for the real state.
		/// </summary>
		void FireStatus(StatusCode statusCode)
		{
			// Repeated codes are not raised again, so several lists reaching Success produce only
			// one event.
			if(statusCode != myLastFiredStatusCode)
			{
				myLastFiredStatusCode = statusCode;
				if(myStatusChanged != null)
				{
					myStatusChanged(this);
				}
			}
		}



	}
}
