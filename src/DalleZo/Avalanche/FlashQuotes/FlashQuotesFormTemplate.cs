/*
 * Plugs the flash quotes window into the host: it supplies the View menu entry on F8, the toolbar
 * definitions, the toolbar items and their controllers, and the forms themselves. CanCreateForm
 * wraps the kit in a dynamic proxy, lets the user choose instruments and keeps the finished form
 * in myNextForm. NewForm must follow that call, and it hands the form out once. DeserializeForm
 * rebuilds a form from a stream with the same proxy wrapping. Each form built either way is
 * tracked through its Disposed and ParentChanged events in myCreatedForm and myExistingForm.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

using LorleZo;

using DalleZo.Utility;
using DalleZo.Avalanche.InstrumentSuite;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.ProxyKitSupport;
using DalleZo.Avalanche.SymbolChoice;
using DalleZo.Avalanche.Toolbars;
using ResKeeper = AvalancheResources.AvalancheIcons.PlugInIcons;
using ResPics = AvalancheResources.AvalancheImages.QuotesToolbar;
using ResBUPics = AvalancheResources.AvalancheImages.ToolbarEditor;

namespace DalleZo.Avalanche.FlashQuotes
{
    [Order(30, 2)]
	public class FlashQuotesFormTemplate : FormTemplate, MenuGenerator
	{
		public FlashQuotesFormTemplate()
		{
		}

		public override string MenuItemText { get { return FLASH_QUOTES_TOOLBAR;} }
		public override bool ShowInMenus { get { return true; } }
		public override Icon Icon { get { return ResKeeper.FlashQuotes; } }
		public override Shortcut MenuItemDefaultShortcut { get { return Shortcut.F8; } }
		/// <summary>
		/// A new array is built on each read, and the item takes the handler field as it is at that
		/// moment, so MainWindowActionHandler has to be set before the menu is built.
		/// </summary>
		public MenuItem[] MainMenuItems
		{
			get 
			{
				return new MenuItem[] 
					{ 
						new MenuItem("&View", new MenuItem[] 
							{
								new MenuItem(FLASH_QUOTES_TOOLBAR, myMainWindowActionHandler, Shortcut.F8),
							}),
					};
			}
		}
		public MenuGenActionType ActionType { get { return MenuGenActionType.MainMenu_Window; } }
		public EventHandler MainWindowActionHandler
		{
			get { return myMainWindowActionHandler; }
			set { Param.NotNull(value); myMainWindowActionHandler = value; }
		}
		/// <summary>
		/// Passes the click on to the handler the host set, and does nothing while none is set.
		/// </summary>
		private void OnViewFlashQuotes(object sender, EventArgs e)
		{
			if (MainWindowActionHandler != null)
				MainWindowActionHandler(sender, e);
		}

		public override FormTemplate.ESingletonType SingletonType
		{
			get { return FormTemplate.ESingletonType.Multiple; }
		}
		
		/// <summary>
		/// Only kits that are an InstrumentSearchFacet can host the form; any other kit gets a
		/// message box and false. The form works through its own ProxyKit. That proxy is disposed
		/// on every path that returns false or throws, and otherwise it is handed to the form by
		/// AssignLocalKit.
		/// </summary>
		public override bool CanCreateForm(DalleZo.Avalanche.KitSupport.Kit kit)
		{
			if (!(kit is InstrumentSearchFacet))
			{
				MessageBox.Show("Current kit does not support flash quotes");
				return false;
			}
			ProxyKit proxyKit = new ProxyKit(kit);
			Kit kitProxy = proxyKit.GetDynamicProxy();
			Form activeForm = Form.ActiveForm;
			InstrumentInfoDownloader instrumentInfoDownloader = 
				InstrumentInfoDownloader.ChooseAndGet(kitProxy, "", activeForm);
			if (instrumentInfoDownloader == null)
			{
				proxyKit.Dispose();
				return false;
			}
			FlashQuotesForm form;
			try
			{
				form = new FlashQuotesForm(kitProxy, instrumentInfoDownloader);
			}
			catch
			{
				proxyKit.Dispose();
				throw;
			}
			form.AssignLocalKit(kitProxy);

			form.Template = this;
			SubscribeToFormEvents(form);
			form.Icon = Icon;

			// Kept for the NewForm call that follows a true result.
			myNextForm = form;
			return true;
		}
		
		public override bool DeserializeOnRedo { get { return true; } }
		/// <summary>
		/// The kit argument is not used: the form comes from the last CanCreateForm call, and the
		/// field is cleared so that a second call without a new CanCreateForm returns null.
		/// </summary>
		public override AvalancheForm NewForm(Kit kit)
		{
			FlashQuotesForm form = myNextForm;
			myNextForm = null;
			return form;
		}
		/// <summary>
		/// The formatter's context must hold an IDictionary that maps typeof(Kit) to the kit, or
		/// the casts throw. No instrument choice is asked for here, because the form is built from
		/// the formatter and stream.
		/// </summary>
		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			IDictionary dictionary = (IDictionary) formatter.Context.Context;
			Kit paramKit = (Kit) dictionary[typeof(Kit)];

			ProxyKit proxyKit = new ProxyKit(paramKit);
			Kit kitProxy = proxyKit.GetDynamicProxy();
			FlashQuotesForm form;
			try
			{
				form = new FlashQuotesForm(kitProxy, formatter, stream);
			}
			catch
			{
				proxyKit.Dispose();
				throw;
			}
			form.AssignLocalKit(kitProxy);

			form.Template = this;
			SubscribeToFormEvents(form);
			form.Icon = Icon;

			return form;
		}

		/// <summary>
		/// Each call replaces myCreatedForm, so only the latest form is waiting for a parent change
		/// to become myExistingForm.
		/// </summary>
		private void SubscribeToFormEvents(FlashQuotesForm form)
		{
			myCreatedForm = form;
			form.Disposed += new EventHandler(OnFormDisposed);
			form.ParentChanged += new EventHandler(OnFormParentChanged);
		}
		private void OnFormDisposed(object source, EventArgs e)
		{
			// safe to be called if myExistingForm is null
			myExistingForm = null;
		}
		/// <summary>
		/// Moves the form waiting in myCreatedForm into myExistingForm and clears the wait.
		/// </summary>
		private void OnFormParentChanged(object source, EventArgs e)
		{
			myExistingForm = myCreatedForm;
			myCreatedForm = null;
		}
		
		/// <summary>
		/// A form of any other type is skipped, and nothing is written to the stream.
		/// </summary>
		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			FlashQuotesForm flashQuotesForm = form as FlashQuotesForm;
			if (flashQuotesForm != null)
			{
				flashQuotesForm.Serialize(formatter, stream);
			}
		}

		public override ToolbarInfo[] DefinedToolbars()
		{
			return
				new ToolbarInfo[]
				{
					new ToolbarInfo(FLASH_QUOTES_TOOLBAR, true, new String[] { NEW_ROOT_BUTTON, "BestFitButton", COLUMN_SET_COMBO_BOX }),
				};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return            
				new ToolbarItemGroupInfo[]
				{
					new ToolbarItemGroupInfo(FLASH_QUOTES_TOOLBAR, "Flash quotes toolbar items", true,
						new ToolbarItemInfo[] 
						{ 
							new ToolbarItemInfo(NEW_ROOT_BUTTON, "New root", ResPics.InsertSymbol),
							new ToolbarItemInfo(COLUMN_SET_COMBO_BOX, "Column set", ResBUPics.TextComboBox),
						})
				};
		}
		
		/// <summary>
		/// Names are matched against the constants below, which FlashQuotesToolbar repeats as
		/// string literals for its proxies; any other name gets ControlledToolbarItem.EMPTY.
		/// </summary>
		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch (name)
			{
                case NEW_ROOT_BUTTON:
                    return ToolbarBuilder.CreateControlledPushButton(
                        ResPics.InsertSymbol, "Insert Symbol", "Specify new Symbol",
                        ToolbarItemDisplayStyle.ImageAndText);

				case COLUMN_SET_COMBO_BOX:
					ToolbarTextComboBox result = ToolbarBuilder.CreateTextComboBox(150);
					// DropDownList lets the user pick a listed column set name but not type one,
					// and Sorted keeps the names in alphabetical order.
					result.DropDownStyle = ComboBoxStyle.DropDownList;
					result.ComboBox.Sorted = true;
					return new ControlledToolbarItem(result);
			}
			return ControlledToolbarItem.EMPTY;
		}
		
		/// <summary>
		/// An unknown name gets a null controller, and each known name gets a controller created
		/// with that name.
		/// </summary>
		public override IToolbarItemController CreateToolbarItemController(string name)
		{
			switch (name)
			{
                case NEW_ROOT_BUTTON:
                    return new ToolbarButtonController(name);
				case COLUMN_SET_COMBO_BOX:
					return new ToolbarTextComboBoxController(name);
			}
			return null;
		}

		private EventHandler        myMainWindowActionHandler;
        /// <summary>
        /// Form built by CanCreateForm and not yet taken by NewForm.
        /// </summary>
        private FlashQuotesForm     myNextForm;
        /// <summary>
        /// Last tracked form that has been given a parent; cleared when any subscribed form is
        /// disposed.
        /// </summary>
        private FlashQuotesForm     myExistingForm;
        private FlashQuotesForm     myCreatedForm;

		/// <summary>
		/// Must match the name FlashQuotesToolbar gives its ToolbarTextComboBoxProxy.
		/// </summary>
		public const string COLUMN_SET_COMBO_BOX = "FlashQuotesColumnSetComboBox";
		// ftoolbar names
		private const string FLASH_QUOTES_TOOLBAR = "Flash Quotes";
		public const string NEW_ROOT_BUTTON = "NewRootButton";

		public static readonly FlashQuotesFormTemplate Instance = new FlashQuotesFormTemplate();
	}
}
