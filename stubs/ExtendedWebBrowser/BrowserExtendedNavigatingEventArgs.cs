// Stand-in for the ExtendedWebBrowser library's BrowserExtendedNavigatingEventArgs: a navigation
// or new window about to start, which the handler may cancel or send to another browser.
using System;
using System.ComponentModel;

namespace ExtendedWebBrowser
{
	public class BrowserExtendedNavigatingEventArgs: CancelEventArgs
	{
		private readonly Uri myUrl;
		private object myAutomationObject;

		public BrowserExtendedNavigatingEventArgs(Uri url)
		{
			myUrl = url;
		}

		/// <summary>
		/// The address to be opened; null when a new window's address is not known.
		/// </summary>
		public Uri Url
		{
			get { return myUrl; }
		}

		/// <summary>
		/// For a new window: the Application of the browser that is to show it.
		/// </summary>
		public object AutomationObject
		{
			get { return myAutomationObject; }
			set { myAutomationObject = value; }
		}
	}
}
