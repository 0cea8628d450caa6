/*
 * Maps an RSS document onto plain classes and writes them back out through the EasyXml reader and
 * writer. Each element class pairs a static Parse with a static Write. Parse enters its node
 * through AutoReadNode and returns null when no token comes back, and Write emits nothing for a
 * null object. Classes that implement IEasyXmlSymmetricTarget list their attributes and child
 * nodes once in ReadOrWrite, so reading and writing share one field order. SRssRoot.Parse is the
 * entry point: it accepts an rss, rdf:RDF or rdf root, reads the channel with its items, then
 * looks for item and image elements beside the channel.
 */
using System;
using System.Collections;

using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader {
	/// <summary>
	/// Holds the cloud element; all five values are attributes, kept as raw strings, so port is not
	/// checked or converted to a number.
	/// </summary>
	public class SRssCloud : IEasyXmlSymmetricTarget {
		public const string XML_NAME = "cloud";

		public string domain;
		public string port;
		public string path;
		public string registerProcedure;
		public string protocol;

		/// <summary>
		/// Expects the reader to be inside the cloud node already, as Parse arranges before calling
		/// it.
		/// </summary>
		public SRssCloud(EasyXmlReader rd) {
			ReadOrWrite(rd);
		}

		/// <summary>
		/// One method serves both directions: a reader fills the ref fields and a writer emits
		/// them, so a field added here is covered for reading and writing alike.
		/// </summary>
		public void ReadOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWAttribute("domain", ref domain);
			rw.RWAttribute("port", ref port);
			rw.RWAttribute("path", ref path);
			rw.RWAttribute("registerProcedure", ref registerProcedure);
			rw.RWAttribute("protocol", ref protocol);
		}

		public static SRssCloud Parse(EasyXmlReader rd) {
			// A null token means no cloud node was entered and null is returned; otherwise the
			// using block disposes the token once the object is built.
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssCloud(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssCloud cloud) {
			// A null cloud writes nothing, so an optional element that was absent on input stays
			// absent on output.
			if(cloud != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					cloud.ReadOrWrite(wr);
				}
			}
		}
	}

	/// <summary>
	/// Unlike cloud, image carries its values as child elements, so RWNode is used; width and
	/// height stay strings.
	/// </summary>
	public class SRssImage : IEasyXmlSymmetricTarget {
		public const string XML_NAME = "image";

		public string url;
		public string title;
		public string link;
		public string width;
		public string height;

		public SRssImage(EasyXmlReader rd) {
			ReadOrWrite(rd);
		}

		public void ReadOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWNode("url", ref url);
			rw.RWNode("title", ref title);
			rw.RWNode("link", ref link);
			rw.RWNode("width", ref width);
			rw.RWNode("height", ref height);
		}

		public static SRssImage Parse(EasyXmlReader rd) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssImage(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssImage image) {
			if(image != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					image.ReadOrWrite(wr);
				}
			}
		}
	}

	/// <summary>
	/// Same pattern as SRssImage, with four child-element values of textInput.
	/// </summary>
	public class SRssTextInput : IEasyXmlSymmetricTarget {
		public const string XML_NAME = "textInput";

		public string title;
		public string description;
		public string name;
		public string link;

		public SRssTextInput(EasyXmlReader rd) {
			ReadOrWrite(rd);
		}

		public void ReadOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWNode("title", ref title);
			rw.RWNode("description", ref description);
			rw.RWNode("name", ref name);
			rw.RWNode("link", ref link);
		}

		public static SRssTextInput Parse(EasyXmlReader rd) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssTextInput(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssTextInput textInput) {
			if(textInput != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					textInput.ReadOrWrite(wr);
				}
			}
		}
	}

	/// <summary>
	/// Keeps the hour entries of skipHours as strings in document order, without converting them to
	/// numbers.
	/// </summary>
	public class SRssSkipHours {
		public const string XML_NAME = "skipHours";

		private string[] mySkipHours;

		public SRssSkipHours(EasyXmlReader rd) {
			Read(rd);
		}

		/// <summary>
		/// Collects each consecutive hour child: BeginReadNode enters the first, NextNode moves on
		/// until it returns false, and EndReadNode runs only when the first was entered. With no
		/// hour child the array ends up empty, not null.
		/// </summary>
		public void Read(EasyXmlReader rd) {
			ArrayList itemz = new ArrayList();

			if(rd.BeginReadNode("hour")) {
				do {
					itemz.Add(rd.Value);
				} while(rd.NextNode("hour"));
				rd.EndReadNode();
			}

			mySkipHours = (string[])itemz.ToArray(typeof(string));
		}

		public void Write(EasyXmlWriter wr) {
			// Each stored string becomes one hour element, in the order it was read.
			foreach(string s in mySkipHours) {
				wr.AddNode("hour", s);
			}
		}

		public int Count {
			get {
				return mySkipHours == null ? 0 : mySkipHours.Length;
			}
		}

		/// <summary>
		/// The array is indexed directly, so an index outside 0 to Count-1 throws.
		/// </summary>
		public string this[int index] {
			get {
				return mySkipHours[index];
			}
		}

		public static SRssSkipHours Parse(EasyXmlReader rd) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssSkipHours(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssSkipHours skipHours) {
			if(skipHours != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					skipHours.Write(wr);
				}
			}
		}
	}

	/// <summary>
	/// Same shape as SRssSkipHours, for the day entries under skipDays.
	/// </summary>
	public class SRssSkipDays {
		public const string XML_NAME = "skipDays";

		private string[] mySkipDays;

		public SRssSkipDays(EasyXmlReader rd) {
			Read(rd);
		}

		/// <summary>
		/// Yields an empty array, not null, when no day child exists.
		/// </summary>
		public void Read(EasyXmlReader rd) {
			ArrayList itemz = new ArrayList();

			if(rd.BeginReadNode("day")) {
				do {
					itemz.Add(rd.Value);
				} while(rd.NextNode("day"));
				rd.EndReadNode();
			}

			mySkipDays = (string[])itemz.ToArray(typeof(string));
		}

		public void Write(EasyXmlWriter wr) {
			foreach(string s in mySkipDays) {
				wr.AddNode("day", s);
			}
		}

		public int Count {
			get {
				return mySkipDays == null ? 0 : mySkipDays.Length;
			}
		}

		public string this[int index] {
			get {
				return mySkipDays[index];
			}
		}

		public static SRssSkipDays Parse(EasyXmlReader rd) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssSkipDays(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssSkipDays skipDays) {
			if(skipDays != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					skipDays.Write(wr);
				}
			}
		}
	}

	/// <summary>
	/// All enclosure values are attributes; length stays a string and is not checked as a number.
	/// </summary>
	public class SRssEnclosure : IEasyXmlSymmetricTarget {
		public const string XML_NAME = "enclosure";

		public string url;
		public string length;
		public string type;

		public SRssEnclosure(EasyXmlReader rd) {
			ReadOrWrite(rd);
		}

		public void ReadOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWAttribute("url", ref url);
			rw.RWAttribute("length", ref length);
			rw.RWAttribute("type", ref type);
		}

		public static SRssEnclosure Parse(EasyXmlReader rd) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssEnclosure(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssEnclosure enclosure) {
			if(enclosure != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					enclosure.ReadOrWrite(wr);
				}
			}
		}
	}

	/// <summary>
	/// url is an attribute, while title is the element's own text, read through RWValue.
	/// </summary>
	public class SRssSource : IEasyXmlSymmetricTarget {
		public const string XML_NAME = "source";

		public string title;
		public string url;

		public SRssSource(EasyXmlReader rd) {
			ReadOrWrite(rd);
		}

		public void ReadOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWAttribute("url", ref url);
			rw.RWValue(ref title);
		}

		public static SRssSource Parse(EasyXmlReader rd) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssSource(rd) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssSource source) {
			if(source != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					source.ReadOrWrite(wr);
				}
			}
		}
	}

	/// <summary>
	/// One feed item. The scalar children go through readOrWrite, while enclosure and source are
	/// nested objects handled after them by their own Parse and Write.
	/// </summary>
	public class SRssItem : IEasyXmlTarget {
		public string title;
		public string link;
		public string description;
		public string author;
		public string category;
		public string comments;
		public string guid;
		public string pubDate;
		public SRssEnclosure enclosure;
		public SRssSource source;

		public SRssItem(EasyXmlReader rd) {
			Read(rd);
		}

		/// <summary>
		/// Writes in the same order Read consumes: scalars, then enclosure, then source. A null
		/// nested object is skipped.
		/// </summary>
		public void Write(EasyXmlWriter wr) {
			readOrWrite(wr);
			SRssEnclosure.Write(wr, enclosure);
			SRssSource.Write(wr, source);
		}

		public void Read(EasyXmlReader rd) {
			readOrWrite(rd);
			enclosure = SRssEnclosure.Parse(rd);
			source = SRssSource.Parse(rd);
		}

		private void readOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWNode("title", ref title);
			rw.RWNode("link", ref link);
			rw.RWNode("description", ref description);
			rw.RWNode("author", ref author);
			rw.RWNode("category", ref category);
			rw.RWNode("comments", ref comments);
			rw.RWNode("guid", ref guid);
			rw.RWNode("pubDate", ref pubDate);
		}

		/// <summary>
		/// Identity for the item: guid when it has text, else link. Example: guid "" or null with
		/// link L returns L.
		/// </summary>
		public string guidExt {
			get {
				if(guid == null || guid.Length <= 0) {
					return link;
				}
				return guid;
			}
		}

		/// <summary>
		/// Any exception from parsing pubDate is caught and Value.UndefinedDateTime is returned
		/// instead, so callers check for that value rather than catching.
		/// </summary>
		public DateTime calcTimeStamp() {
			try {
				return RssParser.ParseRssDateTime(pubDate);
			} catch(Exception) {
				return Value.UndefinedDateTime;
			}
		}
	}

	/// <summary>
	/// Array of items where null stands for none; Count reports 0 in that case.
	/// </summary>
	public class SRssItems {
		private SRssItem[] myItems;

		/// <summary>
		/// Used only to build Empty, leaving the array null.
		/// </summary>
		private SRssItems() {
			myItems = null;
		}

		public SRssItems(EasyXmlReader rd) {
			Read(rd);
		}

		public void Clear() {
			myItems = null;
		}

		/// <summary>
		/// Reads consecutive item elements at the reader's current level. When none is found, any
		/// earlier contents are dropped and the array becomes null.
		/// </summary>
		public void Read(EasyXmlReader rd) {
			if(rd.BeginReadNode("item")) {
				ArrayList items = new ArrayList();

				do {
					items.Add(new SRssItem(rd));
				} while(rd.NextNode("item"));

				rd.EndReadNode();

				myItems = (SRssItem[])items.ToArray(typeof(SRssItem));
			} else {
				myItems = null;
			}
		}

		/// <summary>
		/// Wraps each item in its own item element, and the item writes its children inside it.
		/// </summary>
		public void Write(EasyXmlWriter wr) {
			if(myItems != null) {
				foreach(SRssItem item in myItems) {
					wr.BeginWriteNode("item");
					item.Write(wr);
					wr.EndWriteNode();
				}
			}
		}

		/// <summary>
		/// Shared instance with no items, handed out by SRssChannel when items are not read.
		/// </summary>
		public static readonly SRssItems Empty = new SRssItems();

		public int Count {
			get {
				return myItems == null ? 0 : myItems.Length;
			}
		}

		public SRssItem this[int index] {
			get {
				return myItems[index];
			}
		}

		/// <summary>
		/// There is no wrapper node: items are read at the current level, so a missing item list
		/// gives an object with Count 0 rather than null.
		/// </summary>
		public static SRssItems Parse(EasyXmlReader rd) {
			return new SRssItems(rd);
		}

		public static void Write(EasyXmlWriter wr, SRssItems rssItems) {
			if(rssItems != null) {
				rssItems.Write(wr);
			}
		}
	}

	/// <summary>
	/// Channel metadata as raw strings, plus the optional nested elements and the items. encoding
	/// records the reader's encoding at read time and is not written back.
	/// </summary>
	public class SRssChannel {
		public const string XML_NAME = "channel";

		public string title;
		public string link;
		public string description;

		public string language;
		public string copyright;
		public string managingEditor;
		public string webMaster;
		public string pubDate;
		public string lastBuildDate;

		public string category;
		public string generator;
		public string docs;
		public string ttl;
		public string rating;

		public SRssCloud cloud;
		public SRssImage image;
		public SRssTextInput textInput;
		public SRssSkipHours skipHours;
		public SRssSkipDays skipDays;

		public SRssItems items;

		public string encoding;

		/// <summary>
		/// With readItems false, items is left as the shared SRssItems.Empty.
		/// </summary>
		public SRssChannel(EasyXmlReader rd, bool readItems) {
			Read(rd, readItems);
		}

		private void readOrWrite(IEasyXmlSymmetricRW rw) {
			rw.RWNode("title", ref title);
			rw.RWNode("link", ref link);
			rw.RWNode("description", ref description);

			rw.RWNode("language", ref language);
			rw.RWNode("copyright", ref copyright);
			rw.RWNode("managingEditor", ref managingEditor);
			rw.RWNode("webMaster", ref webMaster);
			rw.RWNode("pubDate", ref pubDate);
			rw.RWNode("lastBuildDate", ref lastBuildDate);

			rw.RWNode("category", ref category);
			rw.RWNode("generator", ref generator);
			rw.RWNode("docs", ref docs);
			rw.RWNode("ttl", ref ttl);
			rw.RWNode("rating", ref rating);
		}

		/// <summary>
		/// With writeItems false, items are left out even when present.
		/// </summary>
		public void Write(EasyXmlWriter wr, bool writeItems) {
			readOrWrite(wr);

			SRssCloud.Write(wr, cloud);
			SRssImage.Write(wr, image);
			SRssTextInput.Write(wr, textInput);
			SRssSkipHours.Write(wr, skipHours);
			SRssSkipDays.Write(wr, skipDays);

			if(writeItems) SRssItems.Write(wr, items);
		}

		/// <summary>
		/// Nested elements are parsed in a fixed order after the scalar nodes, and each yields null
		/// when its element is missing.
		/// </summary>
		public void Read(EasyXmlReader rd, bool readItems) {
			readOrWrite(rd);

			cloud = SRssCloud.Parse(rd);
			image = SRssImage.Parse(rd);
			textInput = SRssTextInput.Parse(rd);
			skipHours = SRssSkipHours.Parse(rd);
			skipDays = SRssSkipDays.Parse(rd);

			items = readItems ? SRssItems.Parse(rd) : SRssItems.Empty;
			encoding = rd.Encoding;
		}

		/// <summary>
		/// Called by SRssRoot after the channel node is closed, so it sees the root level, where
		/// RSS 1.0 style documents place item and image beside channel. Each field is replaced only
		/// when such a node exists, so values read inside the channel are kept otherwise.
		/// </summary>
		public void AdditionalRead(EasyXmlReader rd) {
			if(rd.ContainsNode("item")) {
				items = SRssItems.Parse(rd);
			}
			if(rd.ContainsNode("image")) {
				image = SRssImage.Parse(rd);
			}
		}

		public static SRssChannel Parse(EasyXmlReader rd, bool readItems) {
			using(IDisposable tktmp = rd.AutoReadNode(XML_NAME)) {
				return tktmp != null ? new SRssChannel(rd, readItems) : null;
			}
		}

		public static void Write(EasyXmlWriter wr, SRssChannel channel, bool writeItems) {
			if(channel != null) {
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					channel.Write(wr, writeItems);
				}
			}
		}
	}

	public class SRssRoot : IEasyXmlTarget {
		public const string XML_NAME = "rss";
		public const string RSS_VERSION = "2.0";

		public string version;
		public SRssChannel channel;

		public SRssRoot(EasyXmlReader rd) {
			Read(rd);
		}

		public void Write(EasyXmlWriter wr) {
			// The version attribute is written only when it is not empty.
			wr.SetAttributeIfNotEmpty("version", version);

			SRssChannel.Write(wr, channel, true);
		}

		/// <summary>
		/// The channel is read with its items before AdditionalRead scans the root level for items
		/// and images outside it.
		/// </summary>
		public void Read(EasyXmlReader rd) {
			version = rd.SafeReadAttribute("version", RSS_VERSION);

			channel = SRssChannel.Parse(rd, true);
			// Skipped when no channel was found, leaving only the version set.
			if(channel != null) channel.AdditionalRead(rd);
		}

		public static SRssRoot Parse(EasyXmlReader rd) {
			// Tries rss, then rdf:RDF, then rdf, and stops at the first root entered. If none
			// matches, null is returned without calling EndReadNode.
			if(!rd.BeginReadNode(XML_NAME) && !rd.BeginReadNode("rdf:RDF") && !rd.BeginReadNode("rdf")) {
				return null;
			}
			SRssRoot tarz = new SRssRoot(rd);
			// Closes whichever root was entered. Begin and End are paired by hand here because
			// three root names are tried.
			rd.EndReadNode();
			return tarz;
		}

		public static void Write(EasyXmlWriter wr, SRssRoot root) {
			if(root != null) {
				// The output root is rss even when the input root was rdf:RDF or rdf.
				using(IDisposable tktmp = wr.AutoWriteNode(XML_NAME)) {
					root.Write(wr);
				}
			}
		}
	}
}
