/*
 * Supplies the form template for DJNewsPlusForm windows, plus a toolbar helper that those forms
 * can use. The template has no menu entry. It builds new forms and restores saved ones, giving
 * each its Template and Icon. It also declares a browser toolbar of back, forward, stop, refresh
 * and search buttons, and builds the items and controllers for the last three.
 * CreateNewFormFromType keeps the requested news type in an instance field only while the factory
 * call runs, and NewForm passes whatever that field holds to the form. DJNewsPlusToolbarEx binds
 * proxies to the same button names and forwards each click to the owning form's matching Do
 * method.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using AvalancheResources;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility.Serialization;
using SHDocVw;
using LorleZo;


using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Toolbars;
using System.Security;

namespace Avalanche.Application.News
{
	/// <summary>
	/// Makes NumericUpDown's protected ValidateEditText callable from outside, so a caller can
	/// force the typed text to be parsed into Value before reading it.
	/// </summary>
	public class ImprovedUpDownCtrl : NumericUpDown
	{
		public void DoValidate()
		{
			ValidateEditText();
		}
	}

	public class DJNewsPlusTemplate : FormTemplate
	{
		#region Constant for toolbars' name
		private const string DJ_NEWS_BROWSER_TOOLBAR = "Dow Jones News Plus";

		/// <summary>
		/// These three names must match across the toolbar definition, the item group,
		/// CreateToolbarItem, CreateToolbarItemController and the proxies in DJNewsPlusToolbarEx.
		/// </summary>
		public const string DJNEWSPLUS_STOP_BUTTON = "DJNewsPlusStopButton";
		public const string DJNEWSPLUS_REFRESH_BUTTON = "DJNewsPlusRefreshButton";
		public const string DJNEWSPLUS_FIND_BUTTON = "DJNewsPlusSearchButton";
		#endregion
		/// <summary>
		/// Set only for the duration of CreateNewFormFromType and otherwise EDJNTNone.
		/// </summary>
		private EDJNewsType myNewFormType;

		[NonSerialized]
		internal static bool myIsWebFormDisposing = false;

		/// <summary>
		/// Shared template instance.
		/// </summary>
		public static readonly DJNewsPlusTemplate Instance = new DJNewsPlusTemplate();

		[Serializable]
		private class DummyFormAction : AvalancheFormFactory.FormAction
		{
			public void Do(AvalancheForm form)
			{
			}
		}

		public override string MenuItemText
		{
			get
			{
				return null;
			}
		}

		public override bool ShowInMenus
		{
			get
			{
				return false;
			}
		}

		public override Icon Icon
		{
			get
			{
				return AvalancheIcons.PlugInIcons.News;
			}
		}

		public override Shortcut MenuItemDefaultShortcut
		{
			get
			{
				return Shortcut.None;
			}
		}

		public override AvalancheForm NewForm(Kit kit)
		{
			// Reads myNewFormType at the moment of the call, so the news type depends on being
			// inside CreateNewFormFromType.
			DJNewsPlusForm newForm = new DJNewsPlusForm(kit, this, myNewFormType);
			newForm.Icon = Icon;
			return newForm;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			DJNewsPlusForm form = (DJNewsPlusForm) formatter.Deserialize(stream);
			// The deserialized form gets its template and icon from this instance.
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
			HierarchicalWriteAdapter newHierarStream = new HierarchicalWriteAdapter(formatter, stream);

			// Writes the adapter's frame with no template-specific data.
			newHierarStream.Flush();
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			HierarchicalReadAdapter newHierarStream = new HierarchicalReadAdapter(formatter, stream);
		}

		public override bool DeserializeOnRedo
		{
			get
			{
				return true;
			}
		}

		public void CreateNewFormFromType(EDJNewsType newsType)
		{
			myNewFormType = newsType;
			// The factory resolves this template through Moniker, so NewForm runs with the type
			// set above.
			AvalancheFormFactory.Instance.Create( Moniker, new DummyFormAction(), "Create New DJ News Form" );
			// Reset so a later creation that does not come through this method gets EDJNTNone.
			myNewFormType = EDJNewsType.EDJNTNone;
		}

		/// <summary>
		/// Static flag shared by every form in the process; reads and writes go straight to
		/// myIsWebFormDisposing.
		/// </summary>
		public static bool IsWebFormDisposing
		{
			get { return DJNewsPlusTemplate.myIsWebFormDisposing; }
			set { DJNewsPlusTemplate.myIsWebFormDisposing = value; }
		}
		#region Toolbars
		public override ToolbarInfo[] DefinedToolbars()
		{
			// One toolbar of five items. The back and forward names are plain strings, so they are
			// not handled by CreateToolbarItem or CreateToolbarItemController below.
			return new ToolbarInfo[] 
			{
				new ToolbarInfo(
				DJ_NEWS_BROWSER_TOOLBAR,
				true,
				new string[] {  "GoBackButton", 
								"GoForwardButton", 
								DJNEWSPLUS_STOP_BUTTON, 
								DJNEWSPLUS_REFRESH_BUTTON, 
								DJNEWSPLUS_FIND_BUTTON }
				)
			};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[] 
			{
				new ToolbarItemGroupInfo(
				"Cash Grain Quotes",
				"Cash Grain Quotes toolbar items",
				true,
				new ToolbarItemInfo[] 
				{
					new ToolbarItemInfo(DJNEWSPLUS_STOP_BUTTON,     "Stop", AvalancheImages.Stop),
					new ToolbarItemInfo(DJNEWSPLUS_REFRESH_BUTTON,  "Refresh", AvalancheImages.Refresh),
					new ToolbarItemInfo(DJNEWSPLUS_FIND_BUTTON,     "Search", AvalancheImages.Search)
					
				}
				)
			};
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch(name)
			{
				case DJNEWSPLUS_STOP_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheImages.Stop,
						"Stop", "Stop",
						ToolbarItemDisplayStyle.ImageOnly);

				case DJNEWSPLUS_REFRESH_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheImages.Refresh, 
						"Refresh", "Refresh current page",
						ToolbarItemDisplayStyle.ImageOnly);

				case DJNEWSPLUS_FIND_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheImages.Search,
						"Search", "Search in current document",
						ToolbarItemDisplayStyle.ImageOnly);
			}
			// Any other name, including GoBackButton and GoForwardButton, gets the EMPTY
			// placeholder.
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			switch (name)
			{
				case DJNEWSPLUS_STOP_BUTTON:
				case DJNEWSPLUS_REFRESH_BUTTON:
				case DJNEWSPLUS_FIND_BUTTON:
					// The controller is keyed by the same name as the item, so each button gets
					// its own controller.
					return new ToolbarButtonController(name);
			}
			// Names outside the three buttons get no controller.
			return null;
		}

		#endregion
	}

	/// <summary>
	/// Holds one proxy per toolbar button and routes clicks to the owning form.
	/// </summary>
	public class DJNewsPlusToolbarEx
	{
		public ToolbarButtonProxy btnGoBack;
		public ToolbarButtonProxy btnGoForward;
		private ToolbarButtonProxy btnStop;
		private ToolbarButtonProxy btnRefresh;
		private ToolbarButtonProxy btnFind;

		#region SHAutoComplete
		[Flags]
		internal enum SHAutoCompleteMode:uint
		{
			SHACF_DEFAULT               = 0x00000000,      // Currently (SHACF_FILESYSTEM | SHACF_URLALL)
			SHACF_FILESYSTEM            = 0x00000001,      // This includes the File System as well as the rest of the shell (Desktop\My Computer\Control Panel\)
			SHACF_URLHISTORY            = 0x00000002,      // URLs in the User's History
			SHACF_URLMRU                = 0x00000004,      // URLs in the User's Recently Used list.
			SHACF_USETAB                = 0x00000008,      // Use the tab to move thru the autocomplete possibilities instead of to the next dialog/window control.
			SHACF_FILESYS_ONLY          = 0x00000010,		// This includes the File System

			SHACF_AUTOSUGGEST_FORCE_ON  = 0x10000000,		// Ignore the registry default and force the feature on.
			SHACF_AUTOSUGGEST_FORCE_OFF = 0x20000000,		// Ignore the registry default and force the feature off.
			SHACF_AUTOAPPEND_FORCE_ON   = 0x40000000,		// Ignore the registry default and force the feature on. (Also know as AutoComplete in the Internet Explorer Options.)
			SHACF_AUTOAPPEND_FORCE_OFF  = 0x80000000,		// Ignore the registry default and force the feature off. (Also know as AutoComplete in the Internet Explorer Options.)
			SHACF_URLALL				= (SHACF_URLHISTORY | SHACF_URLMRU),
		}

		/// <summary>
		/// Native autocomplete entry point; the flags are marshaled as a 32-bit unsigned value.
		/// </summary>
		[DllImport("shlwapi.dll", EntryPoint = "SHAutoComplete", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
		internal extern static int SHAutoComplete(IntPtr hWndEdit, [MarshalAs(UnmanagedType.U4)] SHAutoCompleteMode dwFlags);
		#endregion SHAutoComplete
		DJNewsPlusForm myOwner = null;

		public DJNewsPlusToolbarEx(DJNewsPlusForm owner)
		{
			// The owner must be non-null before any button is clicked, because every handler calls
			// into it.
			myOwner = owner;
			btnGoBack = new ToolbarButtonProxy("GoBackButton");
			btnGoForward = new ToolbarButtonProxy("GoForwardButton");
			btnStop = new ToolbarButtonProxy(DJNewsPlusTemplate.DJNEWSPLUS_STOP_BUTTON);
			btnRefresh = new ToolbarButtonProxy(DJNewsPlusTemplate.DJNEWSPLUS_REFRESH_BUTTON);
			btnFind = new ToolbarButtonProxy(DJNewsPlusTemplate.DJNEWSPLUS_FIND_BUTTON);

			// Proxy order is back, forward, stop, refresh, find; Proxies exposes this same array.
			this.myProxies = new IToolbarItemProxy[] {btnGoBack, btnGoForward, btnStop, btnRefresh, btnFind};

			btnGoBack.Click += new EventHandler(this.OnBack);
			btnGoForward.Click += new EventHandler(this.OnForward);

			btnStop.Click += new EventHandler(this.OnStop);
			btnRefresh.Click += new EventHandler(this.OnRefresh);
			btnFind.Click += new EventHandler(this.OnSearch);
		}

		IToolbarItemProxy[] myProxies;
		internal IToolbarItemProxy[] Proxies
		{
			get
			{
				return myProxies;
			}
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

		private void OnSearch(object sender, EventArgs e)
		{
			myOwner.DoFind();
		}
	}
}
