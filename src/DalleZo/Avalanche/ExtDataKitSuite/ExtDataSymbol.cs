/*
 * An ExtDataSymbol pairs an ExtDataLink with parsing options and display settings: a display
 * format, a refresh interval in minutes, a refresh flag and a gap flag. It is saved and loaded
 * through EasyXmlReader/EasyXmlWriter. Private string properties turn the interval and gap flag
 * into optional XML text, using empty strings for default values. FormatDef is built from
 * DisplayFormat and cached. Setting DisplayFormat or Options, or calling Read, clears that cache.
 */
using System;

using DalleZo.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// A ExtDataSymbol is a data link plus its parsing options (about how to treat the raw data).
	/// </summary>
	public class ExtDataSymbol : ExtDataSymbolBase
	{
		private bool myIsRefresh;
		private ExtDataLink myLink;
		private ExtDataParsingOptions myOptions;
		private string myDisplayFormat;
		private int myRefreshIntervalInMinutes;
		private bool myShowGaps;
		private FormatDefinition myFormatDef;

		public ExtDataSymbol()
		{
			myLink = null;
			myOptions = new ExtDataParsingOptions();
			// The default interval is one minute, which matches the smallest value the string
			// setter allows.
			myRefreshIntervalInMinutes = 1;
			myShowGaps = false;
		}

		/// <summary>
		/// This constructor skips the default setup. Read creates Link and Options when they are
		/// null, so the object is complete afterwards.
		/// </summary>
		public ExtDataSymbol(EasyXmlReader rd)
		{
			Read(rd);
		}

		public ExtDataLink Link
		{
			get { return myLink; }
			set { myLink = value; }
		}

		public ExtDataParsingOptions Options
		{
			get { return myOptions; }
			set { myOptions = value; myFormatDef = null; }
		}

		public string DisplayFormat
		{
			get
			{
				// An explicit display format wins; otherwise the options' PriceFormat is used.
				if (myDisplayFormat != null) return myDisplayFormat;
				if (myOptions != null) return myOptions.PriceFormat;
				return null;
			}
			set
			{
				myDisplayFormat = value;
				myFormatDef = null;
			}
		}


		public int RefreshIntervalInMinutes
		{
			get
			{
				return myRefreshIntervalInMinutes;
			}
			set
			{
				myRefreshIntervalInMinutes = value;
			}
		}


		#region IsRefresh async or one time


		public bool IsRefresh
		{
			get { return myIsRefresh; }
			set { myIsRefresh = value; }
		}

		#endregion


		private string StrRefreshIntervalInMinutes
		{
			get
			{
				// An interval of zero or less gives "", so Write leaves out the RefreshMS node.
				if (myRefreshIntervalInMinutes <= 0) return "";
				return myRefreshIntervalInMinutes.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			set
			{
				// The stored value is always at least 1. Missing text gives 1, "0" gives 1, "abc"
				// gives 1 (through the catch), and "15" gives 15.
				if (value == null || value.Length == 0)
					myRefreshIntervalInMinutes = 1;
				else
				{
					try
					{
						myRefreshIntervalInMinutes = Math.Max(1, int.Parse(value, System.Globalization.CultureInfo.InvariantCulture));
					}
					catch
					{
						myRefreshIntervalInMinutes = 1;
					}
				}
			}
		}

		public bool ShowGaps
		{
			get
			{
				return myShowGaps;
			}
			set
			{
				myShowGaps = value;
			}
		}

		private string StrShowGaps
		{
			get
			{
				if (myShowGaps == false) return "";
				return "true";
			}
			set
			{
				// Only the exact text "true" turns the flag on; "True" or a missing node turns it
				// off.
				myShowGaps = (value == "true");
			}
		}

		public override void Read(EasyXmlReader rd)
		{
			Name = rd.ReadNode("Name");
			// An existing Link or Options object is reused and filled in place, not replaced.
			if (Link == null) Link = new ExtDataLink();
			rd.EasyReadNode("Link", Link);
			if (Options == null) Options = new ExtDataParsingOptions();
			rd.EasyReadNode("Options", Options);
			DisplayFormat = rd.SafeReadNode("DisplayFormat", null);
			Category = rd.SafeReadNode("Category", null);
			Description = rd.SafeReadNode("Description", null);
			StrRefreshIntervalInMinutes = rd.SafeReadNode("RefreshMS", null);
			StrShowGaps = rd.SafeReadNode("ShowGaps", null);

			string strIsRefresh = rd.SafeReadNode("IsRefresh", null);
			bool b;
			// If IsRefresh is missing or cannot be parsed, it falls back to the interval check.
			// The interval setter has already forced the interval to at least 1, so this fallback
			// gives true.
			if (bool.TryParse(strIsRefresh, out b)) IsRefresh = b; else IsRefresh = myRefreshIntervalInMinutes > 0;

			myFormatDef = null;
		}

		public override void Write(EasyXmlWriter wr)
		{
			wr.AddNode("Prefix", ExtDataPrefix);
			wr.AddNode("Name", Name);
			wr.EasyWriteNode("Link", Link);
			wr.EasyWriteNode("Options", Options);
			// Only an explicitly set format is written. The fallback to Options.PriceFormat is not
			// stored, so it is worked out again after the next Read.
			wr.AddNodeIfNotEmpty("DisplayFormat", myDisplayFormat);
			wr.AddNodeIfNotEmpty("Category", Category);
			wr.AddNodeIfNotEmpty("Description", Description);
			wr.AddNodeIfNotEmpty("RefreshMS",StrRefreshIntervalInMinutes);
			wr.AddNodeIfNotEmpty("ShowGaps", StrShowGaps);
			wr.AddNode("IsRefresh", IsRefresh.ToString());
		}


		public FormatDefinition FormatDef
		{
			get
			{
				// Built lazily from DisplayFormat and cached until the next Read; setting
				// DisplayFormat or Options also clears the cache.
				if (myFormatDef == null) myFormatDef = ExtDataParser.GetFormatDefFor(DisplayFormat);
				return myFormatDef;
			}
		}

		public override string DisplayName
		{
			get
			{
				return ExtDataPrefix + Name;
			}
		}

		public override string DisplayPath
		{
			get
			{
				return Link.FilePath;
			}
		}

		public override string DisplayAttributes
		{
			get
			{
				// For example "Sheet: Prices". A text link has no sheet name and shows "Sheet: ".
				return string.Format("Sheet: {0}", Link.SheetName);
			}
		}
	}
}
