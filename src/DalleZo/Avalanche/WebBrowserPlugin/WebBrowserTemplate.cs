/*
 * Describes the web browser windows to the host: their menu entry and icon, how a window is
 * created or restored from a stream, and the toolbar and items they use. NewForm passes the
 * override address when one is set and otherwise uses the constructor without an address. The only
 * template data is the static home page: SerializeTemplateData writes it, DeserializeTemplateData
 * reads it back, and any failure falls back to the blank page. Toolbar item names tie four places
 * together: DefinedToolbars, DefinedToolbarItemGroups, CreateToolbarItem and
 * CreateToolbarItemController.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using AvalancheResources;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Utility.Serialization;
using LorleZo;

namespace DalleZo.Avalanche.WebBrowserPlugin
{
	/// <summary>
	/// Template of the web browser windows. It is also the program's internal URL opener: a URL
	/// set through InitialUrlOverride is the page of the next window it creates. The home page is
	/// shared by all browser windows and saved with the template data.
	/// </summary>
	public class WebBrowserTemplate : FormTemplate, IUrlOpenerFormTemplate
	{
		private const string WEB_BROWSER_TOOLBAR = "Web Browser";

		/// <summary>
		/// These names are the keys shared with WebBrowserToolbarEx, so renaming a constant changes
		/// the key in every place that looks up the item.
		/// </summary>
		public const string URL_COMBO_BOX = "WebBrowserUrlComboBox";
		public const string GO_BUTTON = "WebBrowserGoButton";
		public const string STOP_BUTTON = "WebBrowserStopButton";
		public const string REFRESH_BUTTON = "WebBrowserRefreshButton";
		public const string HOME_BUTTON = "WebBrowserHomeButton";
		public const string FIND_BUTTON = "WebBrowserFindButton";
		public const string PRINT_BUTTON = "WebBrowserPrintButton";

		public const string DEFAULT_HOME_URL = "about:blank";

		private static string ourHomeURL = DEFAULT_HOME_URL;
		private static bool ourIsWebFormDisposing = false;
		/// <summary>
		/// Stored per template instance. NewForm passes it to each new window while it is not null,
		/// and nothing here clears it.
		/// </summary>
		private string myInitialUrlOverride = null;

		/// <summary>
		/// The page a browser window opens when it has no page of its own.
		/// </summary>
		public static string HomeURL
		{
			get { return ourHomeURL; }
			// Null or empty falls back to the blank page, so HomeURL never returns null or an
			// empty string.
			set { ourHomeURL = string.IsNullOrEmpty(value) ? DEFAULT_HOME_URL : value; }
		}

		/// <summary>
		/// Set while a browser window is being disposed, so that the pop-up windows its page asks
		/// for meanwhile are refused.
		/// </summary>
		public static bool IsWebFormDisposing
		{
			get { return ourIsWebFormDisposing; }
			set { ourIsWebFormDisposing = value; }
		}

		public string InitialUrlOverride
		{
			set { myInitialUrlOverride = value; }
		}

		public override string MenuItemText
		{
			get { return "Web Browser"; }
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get { return Shortcut.None; }
		}

		public override Icon Icon
		{
			get { return AvalancheIcons.PlugInIcons.WebBrowser; }
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			WebBrowserForm form = myInitialUrlOverride != null
				? new WebBrowserForm(kit, this, myInitialUrlOverride)
				: new WebBrowserForm(kit, this);
			form.Icon = Icon;
			return form;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			WebBrowserForm form = (WebBrowserForm)formatter.Deserialize(stream);
			// A restored form gets this template and the icon here, as a new form does in NewForm,
			// so both paths give equal windows.
			form.Template = this;
			form.Icon = Icon;
			return form;
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			formatter.Serialize(stream, form);
		}

		public override void SerializeTemplateData(IFormatter formatter, Stream stream)
		{
			HierarchicalWriteAdapter haw = new HierarchicalWriteAdapter(formatter, stream);
			// Only the home page is written, under the key "HomeURL"; DeserializeTemplateData
			// reads it back as the first value.
			haw.Serialize(HomeURL, "HomeURL");
			haw.Flush();
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			try
			{
				HierarchicalReadAdapter har = new HierarchicalReadAdapter(formatter, stream);
				// A null value goes through the setter and becomes the blank page. An unreadable
				// stream or a value that is not a string throws and lands in the catch, with the
				// same result.
				HomeURL = (string)har.Deserialize();
			}
			catch (Exception)
			{
				HomeURL = DEFAULT_HOME_URL;
			}
		}

		public override void ResetTemplateData()
		{
			HomeURL = DEFAULT_HOME_URL;
		}

		#region Toolbars

		public override ToolbarInfo[] DefinedToolbars()
		{
			// Back and forward come from CommonToolbarItemsDefiner. The item order here matches
			// the proxy order in WebBrowserToolbarEx.
			return new ToolbarInfo[]
			{
				new ToolbarInfo(WEB_BROWSER_TOOLBAR, true,
					new string[] { CommonToolbarItemsDefiner.GO_BACK_BUTTON, CommonToolbarItemsDefiner.GO_FORWARD_BUTTON,
						STOP_BUTTON, REFRESH_BUTTON, HOME_BUTTON, URL_COMBO_BOX, GO_BUTTON, FIND_BUTTON, PRINT_BUTTON })
			};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			// The group lists only this template's own items, so back and forward are not in it.
			return new ToolbarItemGroupInfo[]
			{
				new ToolbarItemGroupInfo(WEB_BROWSER_TOOLBAR, "Web browser toolbar items", true,
					new ToolbarItemInfo[]
					{
						new ToolbarItemInfo(STOP_BUTTON, "Stop", AvalancheImages.Stop),
						new ToolbarItemInfo(REFRESH_BUTTON, "Refresh", AvalancheImages.Refresh),
						new ToolbarItemInfo(HOME_BUTTON, "Home", AvalancheImages.Url),
						new ToolbarItemInfo(URL_COMBO_BOX, "Address", AvalancheImages.ToolbarEditor.TextComboBox),
						new ToolbarItemInfo(GO_BUTTON, "Go", AvalancheImages.Go),
						new ToolbarItemInfo(FIND_BUTTON, "Search", AvalancheImages.Search),
						new ToolbarItemInfo(PRINT_BUTTON, "Print", AvalancheImages.Print)
					})
			};
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch (name)
			{
				case URL_COMBO_BOX:
					// The address box is created 300 wide.
					return new ControlledToolbarItem(ToolbarBuilder.CreateTextComboBox(300));
				case GO_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Go, "Go", "Open the address", ToolbarItemDisplayStyle.ImageOnly);
				case STOP_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Stop, "Stop", "Stop", ToolbarItemDisplayStyle.ImageOnly);
				case REFRESH_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Refresh, "Refresh", "Refresh current page", ToolbarItemDisplayStyle.ImageOnly);
				case HOME_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Url, "Home", "Go to the home page", ToolbarItemDisplayStyle.ImageOnly);
				case FIND_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Search, "Search", "Search in current document", ToolbarItemDisplayStyle.ImageOnly);
				case PRINT_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheImages.Print, "Print", "Print current page", ToolbarItemDisplayStyle.ImageOnly);
			}
			// Names this template does not define get the empty item, and
			// CreateToolbarItemController returns null for them.
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			switch (name)
			{
				// Controller kinds must match the proxies: the address box gets a text combo
				// controller and the other items get button controllers.
				case URL_COMBO_BOX:
					return new ToolbarTextComboBoxController(name);
				case GO_BUTTON:
				case STOP_BUTTON:
				case REFRESH_BUTTON:
				case HOME_BUTTON:
				case FIND_BUTTON:
				case PRINT_BUTTON:
					return new ToolbarButtonController(name);
			}
			return null;
		}

		#endregion
	}
}
