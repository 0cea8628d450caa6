/*
 * Displays one fixed page: a label at the top carries the story's headline and time, and a
 * WebBrowser below shows HTML built from the theme and the story body. SetStory, SetMessage and
 * SetBodyTheme store their input and call render, which rebuilds the document and the list of live
 * value links. Each link's ValueChanged then writes its new value into its span in the loaded
 * document. Navigation is cancelled and turned into LinkToPage or LinkRequested, keys into
 * AlNumPressed, and right clicks into a menu from PopupMenuItemsDelegate.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.News;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// Shows one fixed page: a title line with the page's headline and time, and the page body as
	/// HTML in a browser. Page links ("page://...") move to another page, other links go to the
	/// host, and the page's live values (DLink and FldLink) are kept up to date in place. Typing a
	/// letter or digit starts entering a service or page number.
	/// </summary>
	public class FixedPagesDisplayControl : UserControl
	{
		private const string PAGE_LINK_PREFIX = "page://";
		/// <summary>
		/// Matches placeholders such as &lt;span&gt;FldLink(ABC,LAST,8R)&lt;/span&gt;: group 1 is
		/// the kind and group 2 the argument list, which cannot hold a closing parenthesis.
		/// </summary>
		private static readonly Regex ourValueLinkSpan = new Regex(@"<span>(DLink|FldLink)\(([^)]*)\)</span>");
		/// <summary>
		/// A length and alignment argument: digits with an optional L, R or M in either case, such
		/// as 8 or 12R.
		/// </summary>
		private static readonly Regex ourLenAlign = new Regex(@"^\d+[LRMlrm]?$");
		/// <summary>
		/// For "p123" the optional service group fails, because it needs a space, colon or slash
		/// after it, so "p" is taken by the letters and the service is empty.
		/// </summary>
		private static readonly Regex ourPageLink = new Regex(@"^(?:([A-Za-z][A-Za-z0-9]*)[ :/])?[A-Za-z]*(\d+)/?$");

		private Kit myKit;
		private Label myHeader;
		private WebBrowser myBrowser;
		private FpThemeRecord myTheme;
		private NewsStory myStory;
		private string myMessage;
		/// <summary>
		/// Links from the last render, in creation order; the id of each is "fpv" plus its index,
		/// which is what OnValueChanged looks up in the document.
		/// </summary>
		private ArrayList myValueLinks = new ArrayList();
		private bool myIsDynamicPage;
		private Timer myFlashTimer;
		private int myFlashTicks;
		private FixedPagesDataSource myDataSource;

		public PopupMenuItemsDelegateType PopupMenuItemsDelegate;
		public event LinkToPageType LinkToPage;
		public event LinkRequested LinkRequested;
		public event AlNumPressedType AlNumPressed;
		public event EventHandler IsDynamicPageChanged;

		public FixedPagesDisplayControl(Kit kit)
		{
			myKit = kit;
			myHeader = new Label();
			myHeader.Dock = DockStyle.Top;
			myHeader.AutoSize = false;
			myHeader.Height = 20;
			// An ampersand in a headline is shown as itself, not taken as an access key.
			myHeader.UseMnemonic = false;
			myHeader.MouseUp += new MouseEventHandler(OnHeaderMouseUp);
			myBrowser = new WebBrowser();
			myBrowser.Dock = DockStyle.Fill;
			myBrowser.IsWebBrowserContextMenuEnabled = false;
			myBrowser.AllowWebBrowserDrop = false;
			myBrowser.Navigating += new WebBrowserNavigatingEventHandler(OnNavigating);
			myBrowser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(OnDocumentCompleted);
			myBrowser.PreviewKeyDown += new PreviewKeyDownEventHandler(OnBrowserPreviewKeyDown);
			Controls.Add(myBrowser);
			// Added last, the header is docked first and takes the top strip; the browser fills
			// the rest.
			Controls.Add(myHeader);
			myFlashTimer = new Timer();
			// Flash sets six ticks, so a flash is six colour swaps over about 0.9 seconds.
			myFlashTimer.Interval = 150;
			myFlashTimer.Tick += new EventHandler(OnFlashTick);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				releaseValueLinks();
				myFlashTimer.Dispose();
			}
			base.Dispose(disposing);
		}

		public FixedPagesDataSource DataSource
		{
			get { return myDataSource; }
			set { myDataSource = value; }
		}

		public Font HeaderFont
		{
			get { return myHeader.Font; }
			set
			{
				myHeader.Font = value;
				// Six pixels above the font height leave room around the text.
				myHeader.Height = value.Height + 6;
			}
		}

		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set
			{
				base.ForeColor = value;
				myHeader.ForeColor = value;
			}
		}

		public override Color BackColor
		{
			get { return base.BackColor; }
			set
			{
				base.BackColor = value;
				myHeader.BackColor = value;
			}
		}

		/// <summary>
		/// True when the page shows live values.
		/// </summary>
		public bool IsDynamicPage
		{
			get { return myIsDynamicPage; }
		}

		public bool HasACompleteStory
		{
			get { return myStory != null && myStory.IsBodyComplete; }
		}

		public bool HasSomethingSelected
		{
			get { return HasACompleteStory && myBrowser.Document != null; }
		}

		/// <summary>
		/// The styles of the page body; the page is drawn again with them.
		/// </summary>
		public void SetBodyTheme(FpThemeRecord theme)
		{
			myTheme = theme;
			myBrowser.ScrollBarsEnabled = theme.ShowScrollbars;
			render();
		}

		public void SetStory(NewsStory story)
		{
			myStory = story;
			myMessage = null;
			if (story != null)
				myHeader.Text = story[StandardNewsFields.HEADLINE] + "   " + story[StandardNewsFields.TIME];
			render();
		}

		/// <summary>
		/// Shows a message in place of the page.
		/// </summary>
		public void SetMessage(string message)
		{
			myStory = null;
			myMessage = message;
			myHeader.Text = "";
			render();
		}

		/// <summary>
		/// Marks an update of the page by flashing the title line, when the theme asks for it.
		/// </summary>
		public void Flash()
		{
			if (myTheme == null || !myTheme.FlashOnUpdate)
				return;
			myFlashTicks = 6;
			myFlashTimer.Start();
		}

		/// <summary>
		/// The page text as shown, without markup.
		/// </summary>
		public string GetBodyText()
		{
			if (myBrowser.Document != null && myBrowser.Document.Body != null)
				return myBrowser.Document.Body.InnerText;
			// Before the browser has a document, the raw body is used with every tag stripped, so
			// "<b>12</b>" gives "12".
			string text = bodyText();
			return text != null ? Regex.Replace(text, "<[^>]*>", "") : "";
		}

		public void CopySelectionToClipboard()
		{
			if (myBrowser.Document != null)
				myBrowser.Document.ExecCommand("Copy", false, null);
		}

		public void AttachBrowser()
		{
			if (!Controls.Contains(myBrowser))
			{
				Controls.Add(myBrowser);
				// Brought to the front so it is docked after the header and fills the space below
				// it.
				myBrowser.BringToFront();
			}
		}

		public void DetachBrowser()
		{
			if (Controls.Contains(myBrowser))
				Controls.Remove(myBrowser);
		}

		public void DoPrint()
		{
			myBrowser.ShowPrintDialog();
		}

		public void DoPrintPreview()
		{
			myBrowser.ShowPrintPreviewDialog();
		}

		#region Rendering

		private string bodyText()
		{
			if (myStory == null)
				return null;
			NewsBody body = myStory.Body;
			// Only a kit that is a NewsFacet is asked for a missing body; otherwise there is no
			// text.
			if (body == null && myKit is NewsFacet)
				body = ((NewsFacet)myKit).GetNewsBodyFor(myStory);
			return body != null ? body.Text : null;
		}

		/// <summary>
		/// Builds the page HTML: the theme's styles around the converted body, whose live value
		/// placeholders become elements showing the values.
		/// </summary>
		private void render()
		{
			// Released first so the old links stop writing into the new document and the ids
			// restart at fpv0.
			releaseValueLinks();
			string body;
			if (myMessage != null)
				body = "<pre>" + WebUtility.HtmlEncode(myMessage) + "</pre>";
			else
			{
				string text = bodyText();
				body = text != null ? ourValueLinkSpan.Replace(FpParser.ConvertToHtmlBody(text), new MatchEvaluator(createValueLink)) : "";
			}
			string html = myTheme != null ? myTheme.GetHtml("") : "<html><body>\n</body></html>";
			// The body goes before the last closing body tag, matched in any letter case; HTML
			// without one gets the body appended.
			int bodyEnd = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
			myBrowser.DocumentText = bodyEnd >= 0 ? html.Insert(bodyEnd, body) : html + body;
			// The page counts as dynamic only when at least one placeholder became a working link.
			setDynamic(myValueLinks.Count > 0);
		}

		private string createValueLink(Match match)
		{
			string id = "fpv" + myValueLinks.Count;
			string[] args = WebUtility.HtmlDecode(match.Groups[2].Value).Split(',');
			string lenAlign = null;
			// A trailing length and alignment is split off only when another argument remains:
			// "ABC,LAST,8R" gives lenAlign "8R" with args ABC and LAST, but a lone "8" stays an
			// argument.
			if (args.Length > 1 && ourLenAlign.IsMatch(args[args.Length - 1].Trim()))
			{
				lenAlign = args[args.Length - 1].Trim();
				Array.Resize(ref args, args.Length - 1);
			}
			FpValueLink link;
			try
			{
				// DLink gets its arguments rejoined as one string, while FldLink uses the first
				// two. Too few arguments, or a constructor that throws, shows "?" and adds no
				// link.
				if (match.Groups[1].Value == "DLink")
					link = new FpValueLink(myKit, id, string.Join(",", args).Trim(), lenAlign);
				else if (args.Length >= 2)
					link = new FpValueLink(myKit, id, args[0].Trim(), args[1].Trim(), lenAlign);
				else
					return "<span>?</span>";
			}
			catch (Exception)
			{
				return "<span>?</span>";
			}
			link.ValueChanged += new FpValueLinkBase.ValueChangedHandler(OnValueChanged);
			myValueLinks.Add(link);
			return "<span id=\"" + id + "\">" + WebUtility.HtmlEncode(link.Value) + "</span>";
		}

		private void releaseValueLinks()
		{
			foreach (FpValueLink link in myValueLinks)
			{
				link.ValueChanged -= new FpValueLinkBase.ValueChangedHandler(OnValueChanged);
				link.Dispose();
			}
			myValueLinks.Clear();
		}

		private void setDynamic(bool isDynamic)
		{
			if (isDynamic == myIsDynamicPage)
				return;
			myIsDynamicPage = isDynamic;
			if (IsDynamicPageChanged != null)
				IsDynamicPageChanged(this, EventArgs.Empty);
		}

		private void OnValueChanged(FpValueLinkBase source)
		{
			HtmlDocument document = myBrowser.Document;
			HtmlElement element = document != null ? document.GetElementById(source.Id) : null;
			// Null before the document has loaded; that value change is then not shown.
			if (element != null)
				element.InnerText = source.Value;
		}

		#endregion

		#region Links, keys and menus

		/// <summary>
		/// Reads a page link: "123", "p123" or "SVC 123" (also "SVC:123", "SVC/123"). Returns false
		/// for anything else.
		/// </summary>
		internal static bool ParsePageLink(string link, out string service, out uint pageID)
		{
			service = "";
			pageID = 0;
			// A number too large for uint fails TryParse, so the link is rejected.
			Match match = ourPageLink.Match(link.Trim());
			if (!match.Success || !uint.TryParse(match.Groups[2].Value, out pageID))
				return false;
			service = match.Groups[1].Value;
			return true;
		}

		private void OnNavigating(object sender, WebBrowserNavigatingEventArgs e)
		{
			string url = e.Url.ToString();
			// about: addresses pass because DocumentText is loaded through about:blank; every
			// other navigation is cancelled here.
			if (url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
				return;
			e.Cancel = true;
			if (url.StartsWith(PAGE_LINK_PREFIX, StringComparison.OrdinalIgnoreCase))
			{
				string service;
				uint pageID;
				if (ParsePageLink(Uri.UnescapeDataString(url.Substring(PAGE_LINK_PREFIX.Length)), out service, out pageID) && LinkToPage != null)
					LinkToPage(pageID, service);
			}
			else if (LinkRequested != null)
				LinkRequested(url);
		}

		private void OnDocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			if (myBrowser.Document != null)
			{
				// Unhooked first so the handler is attached once, however often this event fires.
				myBrowser.Document.ContextMenuShowing -= new HtmlElementEventHandler(OnDocumentContextMenu);
				myBrowser.Document.ContextMenuShowing += new HtmlElementEventHandler(OnDocumentContextMenu);
			}
		}

		private void OnDocumentContextMenu(object sender, HtmlElementEventArgs e)
		{
			// Suppresses the browser's own menu; the screen mouse position is converted to browser
			// coordinates.
			e.ReturnValue = false;
			showContextMenu(myBrowser, myBrowser.PointToClient(Control.MousePosition));
		}

		private void OnHeaderMouseUp(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				showContextMenu(myHeader, e.Location);
		}

		private void showContextMenu(Control control, Point location)
		{
			if (PopupMenuItemsDelegate == null)
				return;
			MenuItem[] items = PopupMenuItemsDelegate();
			if (items != null && items.Length > 0)
				new ContextMenu(items).Show(control, location);
		}

		private void OnBrowserPreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			// Ctrl and Alt combinations pass through untouched.
			if (e.Control || e.Alt || AlNumPressed == null)
				return;
			Keys key = e.KeyCode;
			// The key ranges are contiguous, so the offset gives the character: Keys.C gives 'C'
			// and NumPad7 gives '7'. Shift is not read, so letters are always upper case.
			if (key >= Keys.A && key <= Keys.Z)
				AlNumPressed((char)('A' + (key - Keys.A)));
			else if (key >= Keys.D0 && key <= Keys.D9)
				AlNumPressed((char)('0' + (key - Keys.D0)));
			else if (key >= Keys.NumPad0 && key <= Keys.NumPad9)
				AlNumPressed((char)('0' + (key - Keys.NumPad0)));
		}

		private void OnFlashTick(object sender, EventArgs e)
		{
			Color fore = myHeader.ForeColor;
			myHeader.ForeColor = myHeader.BackColor;
			myHeader.BackColor = fore;
			// The last tick restores the control's own colours, whatever the swaps left.
			if (--myFlashTicks <= 0)
			{
				myFlashTimer.Stop();
				myHeader.ForeColor = ForeColor;
				myHeader.BackColor = BackColor;
			}
		}

		#endregion
	}
}
