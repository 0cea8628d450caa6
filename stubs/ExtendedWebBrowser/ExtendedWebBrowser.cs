// Stand-in for the ExtendedWebBrowser library's ExtendedWebBrowser control, built over the
// WinForms WebBrowser: navigation and new-window events the handler may cancel or redirect,
// favourites kept as Internet shortcut files, and the browser object handed to new windows.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace ExtendedWebBrowser
{
	public class ExtendedWebBrowser: WebBrowser
	{
		public delegate void WebBrowserNavigateErrorEventHandler(object sender, WebBrowserNavigateErrorEventArgs e);

		/// <summary>
		/// A failed navigation. The WinForms browser reports none, so this is never raised here.
		/// </summary>
		public class WebBrowserNavigateErrorEventArgs: EventArgs
		{
		}

		/// <summary>A navigation is about to start.</summary>
		public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNavigate;
		/// <summary>The page asks for a new window.</summary>
		public event EventHandler<BrowserExtendedNavigatingEventArgs> StartNewWindow;
		public event WebBrowserNavigateErrorEventHandler NavigateError;

		/// <summary>
		/// The object a new window's handler hands back as AutomationObject: this browser.
		/// </summary>
		public object Application
		{
			get { return this; }
		}

		protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
		{
			base.OnNavigating(e);
			if (StartNavigate != null && !e.Cancel)
			{
				BrowserExtendedNavigatingEventArgs args = new BrowserExtendedNavigatingEventArgs(e.Url);
				StartNavigate(this, args);
				e.Cancel = args.Cancel;
			}
		}

		/// <summary>
		/// Raises StartNewWindow with the link under focus. A handler that cancels stops the
		/// window; one that sets AutomationObject to another of these browsers has the link opened
		/// there instead of in a new window.
		/// </summary>
		protected override void OnNewWindow(CancelEventArgs e)
		{
			base.OnNewWindow(e);
			if (StartNewWindow == null || e.Cancel)
				return;
			Uri url = null;
			HtmlElement active = Document != null ? Document.ActiveElement : null;
			string href = active != null ? active.GetAttribute("href") : null;
			if (!String.IsNullOrEmpty(href))
				Uri.TryCreate(href, UriKind.Absolute, out url);
			BrowserExtendedNavigatingEventArgs args = new BrowserExtendedNavigatingEventArgs(url);
			StartNewWindow(this, args);
			if (args.Cancel)
			{
				e.Cancel = true;
				return;
			}
			ExtendedWebBrowser target = args.AutomationObject as ExtendedWebBrowser;
			if (target != null && url != null)
			{
				e.Cancel = true;
				target.Navigate(url);
			}
		}

		/// <summary>
		/// Saves url as an Internet shortcut named title in the user's Favorites folder.
		/// </summary>
		public void AddFavorite(string url, string title)
		{
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
			if (String.IsNullOrEmpty(folder))
				folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Favorites");
			Directory.CreateDirectory(folder);
			string name = title;
			foreach (char c in Path.GetInvalidFileNameChars())
				name = name.Replace(c, '_');
			File.WriteAllText(Path.Combine(folder, name + ".url"), "[InternetShortcut]\r\nURL=" + url + "\r\n");
		}

		/// <summary>
		/// The browser's organise-favourites dialog belongs to the operating system's browser and
		/// is not rebuilt; the shortcut files can be arranged in the Favorites folder.
		/// </summary>
		public void OrganizeFavorites()
		{
		}

		/// <summary>
		/// The browser's own find dialog is not available through the WinForms browser; nothing
		/// opens.
		/// </summary>
		public void InvokeFindDialog()
		{
		}
	}
}
