/*
 * Describes a news browser form type to the host: fixed menu settings that keep it out of menus,
 * creation of FRNewsForm instances, form serialization through the given formatter and one toolbar
 * with its buttons. CreateNewFormFromType stores the requested news type in a field, asks the form
 * factory to create a form with this template's moniker and then sets the field to EFRNTNone.
 * NewForm reads that field, so a form built during that Create call gets the requested type.
 * Toolbar items and their controllers are made by button name, and unknown names get an empty item
 * or null.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.Serialization;

using LorleZo;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace Avalanche.Application.News
{
	/// <summary>
	/// Summary description for FRNewsTemplate.
	/// </summary>
	public class FRNewsTemplate : FormTemplate
	{
		/// <summary>
		/// Shared instance.
		/// </summary>
		public static readonly FRNewsTemplate Instance = new FRNewsTemplate();

		/// <summary>
		/// Used as both the toolbar name and the toolbar item group name.
		/// </summary>
		private const string FR_NEWS_BROWSER_TOOLBAR = "C&E News";

		public const string FRNEWS_STOP_BUTTON			= "FRNewsStopButton";
		public const string FRNEWS_REFRESH_BUTTON		= "FRNewsRefreshButton";
		public const string FRNEWS_FIND_BUTTON			= "FRNewsSearchButton";

		/// <summary>
		/// Static, so a single flag is shared by all instances; it is read and written through
		/// IsWebFormDisposing.
		/// </summary>
		[NonSerialized] internal static bool myIsWebFormDisposing = false;
		private EFRNewsType myNewFormType;

		public override string MenuItemText { get { return null; } }
		public override bool ShowInMenus { get { return false; } }
		public override Icon Icon { get { return AvalancheResources.AvalancheIcons.PlugInIcons.News; } }
		public override Shortcut MenuItemDefaultShortcut { get { return Shortcut.None; } }

		public override AvalancheForm NewForm(DalleZo.Avalanche.KitSupport.Kit kit)
		{
			// Passes the pending type set by CreateNewFormFromType.
			FRNewsForm theform = new FRNewsForm(kit, this, myNewFormType);
			theform.Icon = Icon;
			return theform;
		}

		public override AvalancheForm DeserializeForm(IFormatter formatter, Stream stream)
		{
			FRNewsForm theform;
			// The cast throws if the stream holds another form type; the template and icon are set
			// again on the result.
			theform = (FRNewsForm) formatter.Deserialize(stream);
			theform.Template = this;
			theform.Icon = Icon;

			return theform;
		}

		public override void SerializeForm(IFormatter formatter, Stream stream, AvalancheForm form)
		{
			formatter.Serialize(stream, form);
		}

		public override void SerializeTemplateData(IFormatter formatter, Stream stream)
		{
			// Writes no template data; only the adapter is flushed.
			HierarchicalWriteAdapter helper = new HierarchicalWriteAdapter(formatter, stream);
			helper.Flush();
		}

		public override void DeserializeTemplateData(IFormatter formatter, Stream stream)
		{
			// Reads nothing back, matching SerializeTemplateData.
			HierarchicalReadAdapter helper = new HierarchicalReadAdapter(formatter, stream);
		}

		public override bool DeserializeOnRedo { get { return true; }}

        public void CreateNewFormFromType(EFRNewsType newsType)
		{
		    myNewFormType = newsType;

			// DummyFormAction does nothing with the created form; the type reaches it only through
			// myNewFormType.
			AvalancheFormFactory.Instance.Create(Moniker, new DummyFormAction(), "Create New C&E News Form");

			// Resetting afterwards keeps later NewForm calls from reusing this type.
			myNewFormType = EFRNewsType.EFRNTNone;
			
		}

		[Serializable]
		private class DummyFormAction : AvalancheFormFactory.FormAction 
		{ 
			public void Do(AvalancheForm form) { } 
		}

		public static bool IsWebFormDisposing
		{
			get { return myIsWebFormDisposing; }
			set { myIsWebFormDisposing = value; }
		}

		public override ToolbarInfo[] DefinedToolbars()
		{
			// The two history buttons are listed by name only; this template creates items and
			// controllers just for the three FRNEWS buttons.
			return new ToolbarInfo[]
				{
					new ToolbarInfo(FR_NEWS_BROWSER_TOOLBAR,
					true,
					new string[] { "GoBackButton",
									"GoForwardButton",
									FRNEWS_STOP_BUTTON,
									FRNEWS_REFRESH_BUTTON,
									FRNEWS_FIND_BUTTON }),
				};
		}

		public override ToolbarItemGroupInfo[] DefinedToolbarItemGroups()
		{
			return new[]
				{
					new ToolbarItemGroupInfo(FR_NEWS_BROWSER_TOOLBAR,					
					"C&E News toolbar items",
					true,
					new[]
						{
							new ToolbarItemInfo(FRNEWS_STOP_BUTTON, "Stop", AvalancheResources.AvalancheImages.Stop),
							new ToolbarItemInfo(FRNEWS_REFRESH_BUTTON, "Refresh", AvalancheResources.AvalancheImages.Refresh),
							new ToolbarItemInfo(FRNEWS_FIND_BUTTON, "Search", AvalancheResources.AvalancheImages.Search),
						}),
				};
		}

		public override ControlledToolbarItem CreateToolbarItem(string name)
		{
			switch (name)
			{
				case FRNEWS_STOP_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheResources.AvalancheImages.Stop, "Stop", "Stop", LorleZo.ToolbarItemDisplayStyle.ImageInOverflow);
				case FRNEWS_REFRESH_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheResources.AvalancheImages.Refresh, "Refresh", "Refresh current page", LorleZo.ToolbarItemDisplayStyle.ImageInOverflow);
				case FRNEWS_FIND_BUTTON:
					return ToolbarBuilder.CreateControlledPushButton(AvalancheResources.AvalancheImages.Search, "Search", "Search in current document", LorleZo.ToolbarItemDisplayStyle.ImageInOverflow);
			}
			// Names not listed here get the empty item.
			return ControlledToolbarItem.EMPTY;
		}

		public override LorleZo.IToolbarItemController CreateToolbarItemController(string name)
		{
			switch (name)
			{
				case FRNEWS_STOP_BUTTON: 
				case FRNEWS_REFRESH_BUTTON: 
				case FRNEWS_FIND_BUTTON: 
					// All three buttons share one controller type that is keyed by the button
					// name.
					return new LorleZo.ToolbarButtonController(name);
			}
			return null;
		}
	}
}
