/*
 * Defines the columns an RSS item list can show, each a display name plus a horizontal alignment,
 * as shared static instances. A column's identity is its name alone: equality, hashing, FindByName
 * and the dispatch in ReadCellValue all compare names, so a column rebuilt from a stored name
 * behaves like the static one. ReadCellValue turns an item and a column into cell text.
 */
using System;
using System.Globalization;

using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.RssReader {
	public struct RssItemColumn {
		public readonly string Name;
		public readonly EHorAlign HorAlignment;

	// column names
		public static readonly RssItemColumn  unknown			 = new RssItemColumn ("");
		public static readonly RssItemColumn  title				 = new RssItemColumn ("Headline");
		public static readonly RssItemColumn  link				 = new RssItemColumn ("Link");
		public static readonly RssItemColumn  description		 = new RssItemColumn ("Description");
		public static readonly RssItemColumn  author			 = new RssItemColumn ("Author");
		/// <summary>
		/// Field names and display names can differ, as category shows "Topic"; lookups go by the
		/// display string.
		/// </summary>
		public static readonly RssItemColumn  category			 = new RssItemColumn ("Topic");
		public static readonly RssItemColumn  comments			 = new RssItemColumn ("Comments");
		public static readonly RssItemColumn  guid				 = new RssItemColumn ("Guid");
		public static readonly RssItemColumn  pubDate			 = new RssItemColumn ("Publishing Date", EHorAlign.Right);
		public static readonly RssItemColumn  read				 = new RssItemColumn ("Read", EHorAlign.Center);
		public static readonly RssItemColumn  flag				 = new RssItemColumn ("Flag", EHorAlign.Center);
		public static readonly RssItemColumn  timeStamp			 = new RssItemColumn ("Time Stamp");
		public static readonly RssItemColumn  categoryTitle      = new RssItemColumn ("Feed Title");
		public static readonly RssItemColumn  ageInDays		     = new RssItemColumn ("Age in Days", EHorAlign.Right);

		/// <summary>
		/// Leaves out unknown, so FindByName never finds it by search; an empty or unmatched name
		/// still yields unknown through the fallback.
		/// </summary>
		public static readonly RssItemColumn [] All = new RssItemColumn [] {
			title,
			link,
			description,
			author,
			category,
			comments,
			guid,
			pubDate,
			read,
			flag,
			timeStamp,
			categoryTitle,
			ageInDays
		};
		
		/// <summary>
		/// Holds the same five columns as DefaultCategoryColumns, in the same order.
		/// </summary>
		public static readonly RssItemColumn [] DefaultChannelColumns = new RssItemColumn [] {
			title,
			category,
			pubDate,
			ageInDays,
			comments
		};

		public static readonly RssItemColumn [] DefaultCategoryColumns = new RssItemColumn [] {
			title,
			category,
			pubDate,
			ageInDays,
			comments
		};

	// constructors/destructors
	//
		public RssItemColumn (string colName) : this (colName, EHorAlign.Left) {}

		public RssItemColumn (string colName, EHorAlign horAlignment) {
			Name = colName;
			HorAlignment = horAlignment;
		}

	// interface
	//
		public override bool Equals (object obj) {
			// Only Name is compared, so two columns with the same name but different alignment
			// count as equal.
			return (Name == ((RssItemColumn) obj).Name);
		}

		/// <summary>
		/// Hashes the name only, which keeps it consistent with Equals.
		/// </summary>
		public override int GetHashCode () {
			return (Name.GetHashCode ());
		}

		public override string ToString () {
			return (Name);
		}

		/// <summary>
		/// Returns an empty string for a null item and "?" for a column matching no known name,
		/// such as unknown. Read and flag give "+" when set and empty text otherwise; categoryTitle
		/// reads the same Category value as category; the publishing date uses the current
		/// culture's default format while the age uses invariant formatting.
		/// </summary>
		public static string ReadCellValue (RssItem item, RssItemColumn col) {
			if (item == null) {
				return ("");
			} else {
				if (col.Equals (title)) {
					return (item.Title);
				} else if (col.Equals (link)) {
					return (item.Link);
				} else if (col.Equals (description)) {
					return (item.Description);
				} else if (col.Equals (author)) {
					return (item.Author);
				} else if (col.Equals (category)) {
					return (item.Category);
				} else if (col.Equals (comments)) {
					return (item.Comments);
				} else if (col.Equals (guid)) {
					return (item.Guid);
				} else if (col.Equals (pubDate)) {
					return (item.PubDate.ToString ());
				} else if (col.Equals (read)) {
					return ((item.IsRead) ? "+" : "");
				} else if (col.Equals (flag)) {
					return ((item.IsFlagged) ? "+" : "");
				} else if (col.Equals (timeStamp)) {
					return ("");
				} else if (col.Equals (categoryTitle)) {
					return (item.Category);
				} else if (col.Equals (ageInDays)) {
					return (item.AgeInDays.ToString (CultureInfo.InvariantCulture));
				} else {
					return ("?");
				}
			}
		}

		/// <summary>
		/// Linear, case-sensitive search of All returning the first column with that exact name;
		/// names not found give unknown.
		/// </summary>
		public static RssItemColumn FindByName (string name) {
			foreach (RssItemColumn col in All) {
				if (col.Name == name) {return (col);}
			}
			return (unknown);
		}
	}
}
