/*
 * Lets the host create, save and restore weather map forms, describes the weather map toolbar
 * items, and offers startup options for picking a map when a form opens. The analytics kit is used
 * as an IWeatherMapFacet when it implements that interface. Its map list change event rebuilds the
 * startup options as a tree of categories holding map names. A new form's map comes from the last
 * startup option set, or else from DefaultMapName. That name is persisted with the template data,
 * and the "(Default)" text means the first map in the downloaded list.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility.Serialization;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Toolbars;
using DalleZo.Avalanche.WeatherMapSuite;

using AvalancheResources;
using LorleZo;

namespace DalleZo.Avalanche.WeatherMaps
{
	[ OrderAttribute( 200 ) ]
	public class WeatherMapTemplate : FormTemplate, IStartupOptionSource
	{
		/// <summary>
		/// Sentinel value of myDefaultMapName meaning no map was chosen. DefaultMapName then
		/// resolves to the first name in the facet's list.
		/// </summary>
		internal const string
			INITIAL_DEFAULT_MAP_NAME = "(Default)"
		;

		// Toolbar name and contents
		private const string
			WEATHER_MAP_TOOLBAR = "Weather Map"
		;

		/// <summary>
		/// These strings key the toolbar definition, the item group, and both factory switches
		/// below, so a renamed constant must still match across all of them.
		/// </summary>
		public const string
			WEATHER_MAPS_COMBO_BOX = "WeatherMapComboBox",
			AUTO_SIZE_BUTTON = "AutoSizeButton",
			ANIMATION_START_BUTTON = "AnimationStartButton",
			ANIMATION_STOP_BUTTON = "AnimationStopButton",
			ANIMATION_BUTTON = "AnimationButton",
			ANIMATION_NEXT_FRAME_BUTTON = "AnimationNextFrameButton",
			ANIMATION_PREV_FRAME_BUTTON = "AnimationPrevFrameButton"
		;

		public WeatherMapTemplate()
		{
			// Subscribes to the facet's map list event here. Dispose unsubscribes through
			// deinitKit, so the facet no longer calls into a disposed template.
			initKit( RecordAnalyticsManager.Instance.AnalyticsKit );
		}

		public override void Dispose()
		{
			deinitKit();
			base.Dispose();
		}

		/// <summary>
		/// A map option passed to SetStartupOption wins and stays in effect for every later form
		/// until it is replaced. Otherwise DefaultMapName is used. When that is null, a message is
		/// shown and null is returned: "try again" when a facet exists but its list has not
		/// arrived, and "not enabled" in every other case, including a missing facet or an empty
		/// downloaded list.
		/// </summary>
		public override AvalancheForm NewForm( Kit kit )
		{
			string  startupOptionText;
	
			if ( myCurrentStartupOption != null )
			{
				startupOptionText = myCurrentStartupOption.Text;
			}
			else
			{
				startupOptionText = DefaultMapName;

				if ( startupOptionText == null )
				{
					if ( myWeatherMapFacet != null && ! myWeatherMapFacet.IsMapListDownloaded )
					{
						MessageBox.Show( "Weather Map Info not received yet - Please try again later." );
						return null;
					}
					else
					{
						MessageBox.Show( "Weather Maps are not enabled" );
						return null;
					}
				}

			}

			WeatherMapForm		form = new WeatherMapForm(
				this,
				kit,
				startupOptionText
				);

			form.Icon = Icon;
			
			return form;
		}

		public override void SerializeForm(
			IFormatter	formatter,
			Stream		stream,
			AvalancheForm		form
			)
		{
			WeatherMapForm	weatherMapForm = form as WeatherMapForm;
			weatherMapForm.Serialize( formatter, stream );
		}

		/// <summary>
		/// The Kit is looked up in the formatter's context dictionary under typeof(Kit), so whoever
		/// builds the formatter must put it there.
		/// </summary>
		public override AvalancheForm DeserializeForm(
			IFormatter	formatter,
			Stream		stream
			)
		{
			IDictionary		context = (IDictionary)formatter.Context.Context;
			Kit				kit = (Kit)(context[ typeof( Kit ) ]);
			WeatherMapForm	weatherMapForm;

			weatherMapForm = new WeatherMapForm(	this, kit, formatter, stream );
			weatherMapForm.Icon = Icon;
			return weatherMapForm;
		}

		public override Icon Icon
		{
			get
			{
				return AvalancheIcons.PlugInIcons.WeatherMap;
			}
		}

		public override Shortcut MenuItemDefaultShortcut 
		{ 
			get
			{
				return Shortcut.CtrlM;
			} 
		}
			
		public override bool  		ShowInMenus			{	get { return EnablementsHandler.Instance.AllowWeatherMaps;		} }
		public override string		MenuItemText		{	get { return WEATHER_MAP_TOOLBAR;								} }
		public override string		ButtonText			{	get { return "Weather"; } }

		/// <summary>
		/// Only the default map name is persisted, and the sentinel text is written as it is.
		/// </summary>
		public override void SerializeTemplateData(
			IFormatter							formatter,
			Stream								stream
			)
		{
			NamedValues		data = new NamedValues( "WeatherMapTemplateData" );

			data[ "DefaultMap" ] = myDefaultMapName;

			formatter.Serialize( stream, data );
		}

		/// <summary>
		/// A missing record keeps the current name, and a null DefaultMap value falls back to the
		/// sentinel, so myDefaultMapName is never null after this runs.
		/// </summary>
		public override void DeserializeTemplateData(
			IFormatter							formatter,
			Stream								stream
			)
		{
			NamedValues		data = formatter.Deserialize( stream ) as NamedValues;

			if ( data != null )
			{
				//  If needed, we need to get the DefaultMap attribute in a version update
				myDefaultMapName = data.GetString("DefaultMap");
			}

			if ( myDefaultMapName == null )
			{
				myDefaultMapName = INITIAL_DEFAULT_MAP_NAME;
			}
		}

		public override bool DeserializeOnRedo{ get { return true; } }

		/// <summary>
		/// Compares case-insensitively through ToUpper, so "abc" matches "ABC". While the sentinel
		/// is stored, nothing counts as the default, not even the first map that DefaultMapName
		/// would return.
		/// </summary>
		public bool IsDefaultMapName( string mapName )
		{
			if ( myDefaultMapName == INITIAL_DEFAULT_MAP_NAME )
			{
				return false;
			}

			return mapName.ToUpper() == myDefaultMapName.ToUpper();
		}

		public string  DefaultMapName
		{
			// With the sentinel stored, this yields null when there is no facet, when the list is
			// not downloaded, or when the list is empty. Otherwise it yields the first map name. A
			// stored name is returned as it is.
			get	
			{ 
				if ( myDefaultMapName == INITIAL_DEFAULT_MAP_NAME )
				{
					if ( myWeatherMapFacet == null )
					{
						return null;
					}

					String[]  maps;
				
					if ( ! myWeatherMapFacet.IsMapListDownloaded )
					{
						return null;
					}
					
					maps = myWeatherMapFacet.GetWeatherMapNames( true ); 
				

					if ( maps.Length == 0 )
					{
						return null;
					}

					return maps[0];
				}

				return myDefaultMapName;
			}

			set
			{ 
				if ( myDefaultMapName == value )
				{
					return;
				}

				// Rebuilding the options lets the option whose text matches the new name become
				// the default startup option.
				myDefaultMapName = value; 

				recreateStartupOptions();
			}
		}


		#region Private methods

		private void initKit( Kit kit )
		{
			if ( myWeatherMapFacet == null )
			{
				myWeatherMapFacet = kit as IWeatherMapFacet;

				if ( myWeatherMapFacet != null )
				{
					myWeatherMapFacet.MapListChangedEvent += new WeatherMapFacetEventHandler( WeatherMapFacet_MapListChangedEvent );
				}
			}
		}

		private void deinitKit()
		{
			if ( myWeatherMapFacet != null )
			{
				myWeatherMapFacet.MapListChangedEvent -= new WeatherMapFacetEventHandler( WeatherMapFacet_MapListChangedEvent );
				myWeatherMapFacet = null;
			}
		}

		#endregion


		#region Event Handlers

		/// <summary>
		/// Rebuilds from scratch: one top-level option per category, each holding one option per
		/// map name in that category. The default option is the map whose text equals
		/// myDefaultMapName ignoring case, and if several categories list that name, the last one
		/// found wins. Listeners are notified even when there is no facet and the options stay
		/// null.
		/// </summary>
		private void recreateStartupOptions()
		{
			myStartupOptions = null;
			myDefaultStartupOption = null;
			
			if ( myWeatherMapFacet != null )
			{
				string[]  categories = myWeatherMapFacet.GetWeatherMapCategories( true );

				if ( categories != null )
				{
					myStartupOptions = new SimpleStartupOption[ categories.Length ];

					for ( int   i = 0; i < categories.Length; i++ )
					{
						string category = categories[i];
				
						myStartupOptions[ i ] = new SimpleStartupOption( category );

						string[] maps = myWeatherMapFacet.GetWeatherMapNamesFor( category, true );
				
						foreach( string mapName in maps )
						{
							IStartupOption		option;

							option = new SimpleStartupOption( mapName );
							myStartupOptions[i].Add( option );
					
							if ( option.Text.ToUpper() == myDefaultMapName.ToUpper() )
							{
								myDefaultStartupOption = option;
							}
						}
					}
				}
			}
		
			FireStartupOptionsChanged(); 
		}

		private void WeatherMapFacet_MapListChangedEvent(
			IWeatherMapFacet	source			
			)
		{
			recreateStartupOptions();
		}

		#endregion


		#region IStartupOptionSource implementation

		public IStartupOption GetDefaultStartupOption()
		{
			// Forces the one-time blocking map request first. The options are still null until a
			// map list change or a DefaultMapName change has rebuilt them.
			ActivateWeatherMaps();

			return myDefaultStartupOption;
		}

		public IStartupOption[] GetStartupOptions()
		{
			ActivateWeatherMaps();

			return myStartupOptions;
		}

		public event EventHandler		StartupOptionsChangedEvent;

		private void FireStartupOptionsChanged()
		{
			// Handlers receive null instead of EventArgs.Empty and must not read the argument.
			if ( StartupOptionsChangedEvent != null )
			{
				StartupOptionsChangedEvent( this, null );
			}
		}

		public void		SetStartupOption( IStartupOption startupOption )
		{
			myCurrentStartupOption = startupOption;
		}

		#endregion


		#region IToolbarProvider implementation

		public override ToolbarInfo[]	DefinedToolbars()
		{
			// The default toolbar holds only the map combo box and the auto-size button. The
			// animation buttons are available only through the item group below.
			return	new ToolbarInfo[]
			{
				new ToolbarInfo( WEATHER_MAP_TOOLBAR, true,
				WEATHER_MAPS_COMBO_BOX,
				AUTO_SIZE_BUTTON
				)
			};
		}

		public override ToolbarItemGroupInfo[]	DefinedToolbarItemGroups()
		{
			return new ToolbarItemGroupInfo[]
			{
				new ToolbarItemGroupInfo( WEATHER_MAP_TOOLBAR, "Weather map toolbar items", true,
				// ToolbarItems
				new ToolbarItemInfo(
				WEATHER_MAPS_COMBO_BOX,
				"Weather maps",
				AvalancheImages.ToolbarEditor.TextComboBox
				),
				new ToolbarItemInfo(
				AUTO_SIZE_BUTTON,
				"Auto size",
				AvalancheImages.ToolbarEditor.Button
				),
				new ToolbarItemInfo(
				ANIMATION_BUTTON,
				"Animation",
				AvalancheImages.ToolbarEditor.Button
				),
				new ToolbarItemInfo(
				ANIMATION_NEXT_FRAME_BUTTON,
				"Next Frame",
				AvalancheImages.ToolbarEditor.Button
				),
				new ToolbarItemInfo(
				ANIMATION_PREV_FRAME_BUTTON,
				"Prev Frame",
				AvalancheImages.ToolbarEditor.Button
				)
				// End of ToolbarItems
				)
			};
		}

		public override ControlledToolbarItem   CreateToolbarItem( string name )
		{
			switch ( name )
			{
				case WEATHER_MAPS_COMBO_BOX :
				{
					ToolbarTextComboBox		ctrl = ToolbarBuilder.CreateTextComboBox();

					// A drop-down list forbids typed text, so only listed maps can be chosen. Up
					// to 30 entries show before the list scrolls.
					ctrl.DropDownStyle = ComboBoxStyle.DropDownList;
					ctrl.MaxDropDownItems = 30;

					return new ControlledToolbarItem( ctrl );
				}

				// Buttons
				case AUTO_SIZE_BUTTON :
					return ToolbarBuilder.CreateControlledPushButton( null,
						"Auto Size",
						"Resize window to match map size",
						ToolbarItemDisplayStyle.ImageAndText );

				case ANIMATION_BUTTON :
					return ToolbarBuilder.CreateControlledCheckButton(
						AvalancheImages.WeatherMapsToolbar.AnimationPlay,
						"Animation",
						"Toggle Map Animation",
						ToolbarItemDisplayStyle.ImageOnly );
				case ANIMATION_NEXT_FRAME_BUTTON :
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheImages.WeatherMapsToolbar.AnimationNext,
						"Next Frame",
						"Show next frame of the animated map",
						ToolbarItemDisplayStyle.ImageOnly );
				case ANIMATION_PREV_FRAME_BUTTON :
					return ToolbarBuilder.CreateControlledPushButton(
						AvalancheImages.WeatherMapsToolbar.AnimationPrev,
						"Prev Frame",
						"Show previous frame of the animated map",
						ToolbarItemDisplayStyle.ImageOnly );
			}

			// Any other name gets EMPTY here, while CreateToolbarItemController returns null for
			// the same name.
			return ControlledToolbarItem.EMPTY;
		}

		public override IToolbarItemController   CreateToolbarItemController( string name )
		{
			switch ( name )
			{
				case WEATHER_MAPS_COMBO_BOX :
					return new ToolbarTextComboBoxController( name );

					// Buttons
				case AUTO_SIZE_BUTTON :
				case ANIMATION_BUTTON :
				case ANIMATION_NEXT_FRAME_BUTTON :
				case ANIMATION_PREV_FRAME_BUTTON :
					return new ToolbarButtonController( name );
			}

			return null;
		}

		#endregion

		private void ActivateWeatherMaps()
		{
			// The flag is set before the blocking call, so the request is made at most once per
			// template, and only once a facet exists.
			if ( ! myWeatherMapsActivated )
			{
				if ( myWeatherMapFacet != null )
				{
					myWeatherMapsActivated = true;

					// Call any method which blocks until the fake weather map 
					// download is complete 

					myWeatherMapFacet.GetWeatherMapNamesFor( "x", true );
				}
			}
		}

		#region Instance variables

		private IWeatherMapFacet		myWeatherMapFacet;
		private SimpleStartupOption[]	myStartupOptions;
		/// <summary>
		/// myStartupOptions and myDefaultStartupOption are always replaced together by
		/// recreateStartupOptions, while myCurrentStartupOption is set only by SetStartupOption.
		/// </summary>
		private IStartupOption			myDefaultStartupOption;
		private string					myDefaultMapName = INITIAL_DEFAULT_MAP_NAME;
		private IStartupOption			myCurrentStartupOption;
		private bool					myWeatherMapsActivated;
		#endregion
	}
}
