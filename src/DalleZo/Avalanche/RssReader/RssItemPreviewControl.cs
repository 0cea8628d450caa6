/*
 * Shows a selected RSS item in an embedded browser control, and supplies helpers that rewrite
 * date-time text into a shorter, more regular form. DateTimeStringFixer first asks the shared
 * MultiSubstringShortener to cut month and weekday names to three letters, each cut done by a
 * SingleSubstringShortener built once per name, then pads a one-digit hour with a leading zero.
 * RssItemPreviewControl re-renders whenever its item or preview mode changes and forwards link
 * clicks from the browser through its LinkRequest event.
 */
using System;
using System.Drawing;

using DalleZo.Utility;
using DalleZo.Avalanche.DrawingResourceKit;

namespace DalleZo.Avalanche.RssReader
{
	/// <summary>
	/// Replaces every prefix of one word that is longer than the target length with the word's
	/// first dstLength characters; a word no longer than dstLength makes the instance invalid, and
	/// it then leaves strings unchanged.
	/// </summary>
	internal class SingleSubstringShortener {
		private string myFullString = null;
		private int myDstLength = 0;
		private bool myIsValid = false;
		private string myDstString = null;
		private string myTestString = null;
		private string [] myToReplaceStrings = null;
		public SingleSubstringShortener (string fullString, int dstLength) {
		    myFullString = fullString;
			myDstLength = dstLength;

			// minLength is the number of prefixes to replace, e.g. "January" with 3 gives 4.
			int minLength = myFullString.Length - dstLength; if (minLength <= 0) {myIsValid = false; return;}

		    myDstString = myFullString.Substring (0, dstLength);
			// The test string is the shortest prefix that needs cutting; a string lacking it has
			// nothing to replace.
			myTestString = myFullString.Substring (0, dstLength + 1);

			myToReplaceStrings = new string [minLength];
			// Prefixes run from longest to shortest, e.g. "January", "Januar", "Janua", "Janu" for
			// "Jan"; longest first matters, since cutting "Janu" first would turn "January" into
			// "Janary".
			for (int i = 0; i < minLength; ++i) {
				int length = myFullString.Length - i;
				myToReplaceStrings [i] = myFullString.Substring (0, length);
			}
			myIsValid = true;
		}

		public bool CanMakeShorter (string s) {
			if (!myIsValid) {return (false);}
			return (s.IndexOf (myTestString) >= 0);
		}

		public string MakeShorter (string s) {
			if (!myIsValid) {return (s);}
			string dstString = s;
			if (CanMakeShorter (dstString)) {
				// Replace acts on every occurrence, including ones inside longer words.
				foreach (string toReplace in myToReplaceStrings) {
					dstString = dstString.Replace (toReplace, myDstString);
				}
			}
			return (dstString);
		}
	}

	internal class MultiSubstringShortener {
		/// <summary>
		/// Each name is cut to three letters; "May" is already three long, so its shortener is
		/// invalid and never changes anything.
		/// </summary>
		private static readonly string [] ToMakeShorter = new string [] {
				"January",
				"February",
				"March",
				"April",
				"May",
				"June",
				"July",
				"August",
				"September",
				"October",
				"November",
				"December",
				"Monday",
				"Tuesday",
				"Wednesday",
				"Thursday",
				"Friday",
				"Saturday",
				"Sunday"
			};

		private SingleSubstringShortener [] myShorteners;

		private MultiSubstringShortener () {
			myShorteners = new SingleSubstringShortener [ToMakeShorter.Length];
			for (int i = 0; i < myShorteners.Length; ++i) {
				myShorteners [i] = new SingleSubstringShortener (ToMakeShorter [i], 3);
			}
		}

		public bool CanMakeShorter (string s) {
			foreach (SingleSubstringShortener shortener in myShorteners) {
				if (shortener.CanMakeShorter (s)) {return (true);}
			}
			return (false);
		}

		public string MakeShorter (string s) {
			string dstString = s;
			// Each shortener sees the output of the previous one, so a string holding several
			// names has all of them cut.
			foreach (SingleSubstringShortener shortener in myShorteners) {
				if (shortener.CanMakeShorter (dstString)) {
					dstString = shortener.MakeShorter (dstString);
				}
			}
			return (dstString);
		}

		/// <summary>
		/// Scans all shorteners once first and returns the input untouched when no name needs
		/// cutting.
		/// </summary>
		public string TryToMakeShorter (string s) {
			if (CanMakeShorter (s))  {return (MakeShorter (s));}
			return (s);
		}

	// singleton related
	//
		private static MultiSubstringShortener ourInstance = null;

		/// <summary>
		/// Created on first use and then shared by every caller.
		/// </summary>
		public static MultiSubstringShortener Instance {
			get {
				if (ourInstance == null) {
					ourInstance = new MultiSubstringShortener ();
				}
				return (ourInstance);
			}
		}
	}

	internal class DateTimeStringFixer {
		public static string TryFixing (string dateTimeString) {
			string shortened = MultiSubstringShortener.Instance.TryToMakeShorter (dateTimeString);
			string fixedString = FixTimeString (shortened);
			return (fixedString);
		}

		/// <summary>
		/// Pads only when the first two colons are three apart and exactly one digit sits before
		/// the first, e.g. "5 Jan 2004 1:23:45" becomes "5 Jan 2004 01:23:45", while "12:34:56" or
		/// "1:23" is unchanged.
		/// </summary>
		public static string FixTimeString (string s) {
			// if time is not 01:23:45 but 1:23:45, then add 0 before 1, to stop our system fron interpreting this string incorrectly
			int i = s.IndexOf (':');
			int j = (i >= 0) ? s.IndexOf (':', i + 1) : -1;
			if ((i > 0) && (j > 0) && (j - i == 3)) {
				if (Char.IsDigit (s, i - 1)) {
					// i == 1 means the digit starts the string, so there is no character at i - 2
					// to test.
					if (i == 1 || !Char.IsDigit (s, i - 2)) {
						s = s.Insert (i - 1, "0");
					}
				}
			}
			return (s);
		}
	}

	/*
	 * class RssItemPreviewControl
	 */
	public class RssItemPreviewControl : System.Windows.Forms.UserControl {
		private RssBrowserControl myBrowser;
		private System.ComponentModel.Container components = null;

	// constructor/destructor
	//
		public RssItemPreviewControl (RssManager rssManager, RssControl rssControl) {
			// The browser must exist before events and the context menu are attached to it.
			InitializeComponent ();
			myRssManager = rssManager;
			myRssControl = rssControl;
			InitEvents ();

			initContextMenu ();
		}

		protected override void Dispose( bool disposing ) {
			if (disposing) {
				// Removing a new delegate for the same method and target detaches the handler
				// added in InitEvents.
				DeinitEvents ();
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

	// controls initialisation
	//
		private void InitializeComponent() {
			myBrowser = new RssBrowserControl ();
			SuspendLayout();
			myBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			myBrowser.Location = new System.Drawing.Point(0, 0);
			myBrowser.Size = new System.Drawing.Size(150, 150);
			myBrowser.TabIndex = 0;
			Controls.Add(myBrowser);
			Name = "RssItemPreviewControl";
			ResumeLayout(false);
		}

		public void MakeBrowserVisible () {
			myBrowser.MakeBrowserVisible ();
		}

		public void DetachBrowser () {
			myBrowser.DetachBrowser ();
		}

		/// <summary>
		/// Assigning the current item again does nothing; since the field starts null, assigning
		/// null before any item was set does not render the "No item selected" page.
		/// </summary>
		public RssItem ParentRssItem {
			get {return (myParentRssItem);}
			set {
				if (myParentRssItem == value) {return;}
				myParentRssItem = value;
				setPreview ();
			}
		}

		public event VoidFunctionString LinkRequest;
		protected void fireLinkRequest (string link) {
			if (LinkRequest != null) {
				LinkRequest (link);
			}
		}

		public ERssItemPreview PreviewType {
			get {return (myPreviewType);}
			set {
				if (myPreviewType == value) {return;}
				myPreviewType = value;
				setPreview ();
			}
		}

		/// <summary>
		/// Text mode shows headline, description, link and the date part of the publication date in
		/// the current culture's long format; an empty description gets a placeholder, but a
		/// whitespace-only one is shown as is.
		/// </summary>
		private void setPreviewText () {
			if (myParentRssItem == null) {
				myBrowser.DisplayData (null, "No item selected", "there is no selected rss item", null, null, null);
			} else {
				string encoding = myParentRssItem.Encoding;
				string headline = myParentRssItem.Title;
				string description = myParentRssItem.Description;
				if (description == null || description.Length == 0) {
					description = "rss item description is not defined";
				}
				string link	= myParentRssItem.Link;
				string date	= myParentRssItem.PubDate.Date.ToLongDateString ();
				myBrowser.DisplayData (encoding, headline, description, link, date, null);
			}
		}

		/// <summary>
		/// Link mode navigates when the link has non-blank text, otherwise renders the item with a
		/// message in place of the description.
		/// </summary>
		private void setPreviewLink () {
			if (myParentRssItem == null) {
				myBrowser.DisplayData (null, "No item selected", "there is no selected rss item", null, null, null);
			} else {
				if (myParentRssItem.Link != null && myParentRssItem.Link.Trim ().Length > 0) {
					myBrowser.Navigate (myParentRssItem.Link);
				} else {
					string encoding = myParentRssItem.Encoding;
					string headline = myParentRssItem.Title;
					string description = "Rss item link is not defined";
					string link	= myParentRssItem.Link;
					string date	= myParentRssItem.PubDate.Date.ToLongDateString ();
					myBrowser.DisplayData (encoding, headline, description, link, date, null);
				}
			}
		}

		/// <summary>
		/// Auto mode prefers a non-blank description, then a non-blank link, then a message that
		/// neither exists.
		/// </summary>
		private void setPreviewAuto () {
			if (myParentRssItem == null) {
				myBrowser.DisplayData (null, "No item selected", "there is no selected rss item", null, null, null);
			} else {
				if (myParentRssItem.Description != null && myParentRssItem.Description.Trim().Length > 0) {
					string encoding = myParentRssItem.Encoding;
					string headline = myParentRssItem.Title;
					string description = myParentRssItem.Description;
					string link	= myParentRssItem.Link;
					string date	= myParentRssItem.PubDate.Date.ToLongDateString ();
					myBrowser.DisplayData (encoding, headline, description, link, date, null);
				} else {
					if (myParentRssItem.Link != null && myParentRssItem.Link.Trim ().Length > 0) {
						myBrowser.Navigate (myParentRssItem.Link);
					} else {
						myBrowser.DisplayData (null, "No description nor link", "no item description nor link defined", null, null, null);
					}
				}
			}
		}

		/// <summary>
		/// Unrecognized preview values fall back to Auto.
		/// </summary>
		private void setPreview () {
			switch (PreviewType) {
				case ERssItemPreview.Text:
					setPreviewText ();
					break;
				case ERssItemPreview.Link:
					setPreviewLink ();
					break;
				case ERssItemPreview.Auto:
					setPreviewAuto ();
					break;
				default:
					setPreviewAuto ();
					break;
			}
		}

	// event handling
	//
		private void InitEvents () {
			myBrowser.LinkRequested += new RssBrowserControl.LinkRequestedDelegate (myBrowser_LinkRequested);
		}

		private void DeinitEvents () {
			myBrowser.LinkRequested -= new RssBrowserControl.LinkRequestedDelegate (myBrowser_LinkRequested);
		}

		/// <summary>
		/// Null or empty URLs are dropped, so LinkRequest subscribers get only non-empty strings.
		/// </summary>
		private void myBrowser_LinkRequested(RssBrowserControl source, string url) {
			if (url != null && url.Length > 0) {
				fireLinkRequest (url);
			}
		}

	// Updates
	//
		 public RssItemPreviewTheme Theme {
			get {
			    return (myBrowser.Theme);
			}
			set {
			    myBrowser.Theme = value;
			}
		}

	// rss item previews
		private RssItem myParentRssItem;
		private RssManager myRssManager;
		private RssControl myRssControl;
	// preview type
		private ERssItemPreview myPreviewType;

		private System.Windows.Forms.ContextMenu myContextMenu = null;

		/// <summary>
		/// The menu is attached to the browser, which fills the whole control.
		/// </summary>
		private void initContextMenu () {
			myContextMenu = new System.Windows.Forms.ContextMenu (GetMenuItems ());
			myBrowser.ContextMenu = myContextMenu;
		}

		private System.Windows.Forms.MenuItem [] GetMenuItems () {
			System.Windows.Forms.MenuItem miDisplaySettings = new System.Windows.Forms.MenuItem ("Display Settings...");
			miDisplaySettings.Click += new EventHandler (miDisplaySettings_Click);
			System.Windows.Forms.MenuItem [] menus = new System.Windows.Forms.MenuItem [] {
				miDisplaySettings
			};
			return (menus);
		}

		private void cm_Popup(object sender, EventArgs e) {
			this.ContextMenu.MenuItems.Clear ();
			this.ContextMenu.MenuItems.AddRange (GetMenuItems ());
		}

		/// <summary>
		/// Does nothing when the control was built without an RssControl.
		/// </summary>
		private void miDisplaySettings_Click(object sender, EventArgs e) {
			if (myRssControl != null) {
				myRssControl.actionDisplaySettings ();
			}
		}
	}
}
