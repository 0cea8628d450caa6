/*
 * Creates the nine browser toolbar proxies and routes each of their events to a method of the
 * owning WebBrowserForm. The proxies are listed in the same order as the toolbar that
 * WebBrowserTemplate defines. The handlers keep no state of their own; only the address box keeps
 * the list of addresses opened through it.
 */
using System;
using DalleZo.Avalanche.Toolbars;
using LorleZo;

namespace DalleZo.Avalanche.WebBrowserPlugin.Toolbar
{
	/// <summary>
	/// Binds the web browser toolbar items to one browser window and forwards each action to it.
	/// The address box shows the window's page; Enter or Go opens what was typed.
	/// </summary>
	public class WebBrowserToolbarEx
	{
		public ToolbarTextComboBoxProxy edtURL;
		public ToolbarButtonProxy btnGoBack;
		public ToolbarButtonProxy btnGoForward;
		private ToolbarButtonProxy btnGo;
		private ToolbarButtonProxy btnStop;
		private ToolbarButtonProxy btnRefresh;
		private ToolbarButtonProxy btnHome;
		private ToolbarButtonProxy btnFind;
		private ToolbarButtonProxy btnPrint;
		private IToolbarItemProxy[] myProxies;
		private WebBrowserForm myOwner;

		public WebBrowserToolbarEx(WebBrowserForm owner)
		{
			myOwner = owner;
			btnGoBack = new ToolbarButtonProxy(CommonToolbarItemsDefiner.GO_BACK_BUTTON);
			btnGoForward = new ToolbarButtonProxy(CommonToolbarItemsDefiner.GO_FORWARD_BUTTON);
			btnStop = new ToolbarButtonProxy(WebBrowserTemplate.STOP_BUTTON);
			btnRefresh = new ToolbarButtonProxy(WebBrowserTemplate.REFRESH_BUTTON);
			btnHome = new ToolbarButtonProxy(WebBrowserTemplate.HOME_BUTTON);
			edtURL = new ToolbarTextComboBoxProxy(WebBrowserTemplate.URL_COMBO_BOX);
			btnGo = new ToolbarButtonProxy(WebBrowserTemplate.GO_BUTTON);
			btnFind = new ToolbarButtonProxy(WebBrowserTemplate.FIND_BUTTON);
			btnPrint = new ToolbarButtonProxy(WebBrowserTemplate.PRINT_BUTTON);
			myProxies = new IToolbarItemProxy[] { btnGoBack, btnGoForward, btnStop, btnRefresh, btnHome, edtURL, btnGo, btnFind, btnPrint };

			btnGoBack.Click += new EventHandler(OnBack);
			btnGoForward.Click += new EventHandler(OnForward);
			btnStop.Click += new EventHandler(OnStop);
			btnRefresh.Click += new EventHandler(OnRefresh);
			btnHome.Click += new EventHandler(OnHome);
			btnGo.Click += new EventHandler(OnGo);
			// Enter in the address box and the Go button share OnGo, so both open the trimmed text
			// the same way.
			edtURL.EnterKeyPressed += new EventHandler(OnGo);
			edtURL.SelectionChangeCommitted += new EventHandler(OnUrlSelected);
			btnFind.Click += new EventHandler(OnFind);
			btnPrint.Click += new EventHandler(OnPrint);
		}

		public IToolbarItemProxy[] Proxies
		{
			get { return myProxies; }
		}

		private void OnBack(object sender, EventArgs e)
		{
			myOwner.DoBack();
		}

		private void OnForward(object sender, EventArgs e)
		{
			myOwner.DoForward();
		}

		private void OnStop(object sender, EventArgs e)
		{
			myOwner.DoStop();
		}

		private void OnRefresh(object sender, EventArgs e)
		{
			myOwner.DoRefresh();
		}

		private void OnHome(object sender, EventArgs e)
		{
			// HomeURL is read at click time, so a changed home page applies at once to every open
			// window.
			myOwner.DoNavigate(WebBrowserTemplate.HomeURL);
		}

		/// <summary>
		/// Opens the typed address and keeps it in the box's history.
		/// </summary>
		private void OnGo(object sender, EventArgs e)
		{
			// Blank or space-only text does nothing.
			string url = edtURL.Text.Trim();
			if (url.Length == 0)
				return;
			// An address is added only when the list has no exact match, and new ones go to the
			// top. An address already in the list is opened without being moved.
			if (edtURL.FindStringExact(url) < 0)
				edtURL.Items_Insert(0, url);
			myOwner.DoNavigate(url);
		}

		private void OnUrlSelected(object sender, EventArgs e)
		{
			// Choosing from the list opens the chosen item itself, not the typed text.
			if (edtURL.SelectedItem != null)
				myOwner.DoNavigate(edtURL.SelectedItem.ToString());
		}

		private void OnFind(object sender, EventArgs e)
		{
			myOwner.DoFind();
		}

		private void OnPrint(object sender, EventArgs e)
		{
			myOwner.DoPrint();
		}
	}
}
