/*
 * Shows one weather map in a form. The form draws the map's top image, an optional key image below
 * it and overlay images on top, plus a status strip that paints download progress or the first
 * line of an error. Map loading is deferred: name changes go through the undo buffer into InitMap,
 * which queues a name for a 500 ms timer (or for InitMapFlush at construction) to hand to
 * InitMapDirect. InitMapDirect swaps the map, key and overlay objects and rewires their events.
 * The map name, key visibility and hidden overlay names are the state that Serialize writes and
 * the stream constructor restores. The context menu and top-level menu are rebuilt from
 * GetAllMenuItems on every popup, and printing works from a cloned snapshot of the combined image.
 */
#region using...
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.WeatherMapSuite;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using LorleZo;
#endregion

namespace DalleZo.Avalanche.WeatherMaps
{
    /// <summary>
    /// Summary description for WeatherMapForm.
    /// </summary>
    public class WeatherMapForm : AvalancheFormBase, IToolbarSource, IPrintable
    {
        #region Controls

        private MyPictureBox myPictureBox;

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private Container components;

        #endregion Controls

        #region Construction

        /// <summary>
        /// Opens the named map at once. When the map reports a default image size, the client area
        /// is sized to it, with the key's default height added below. For example, a 600x400 map
        /// with a 600x50 key gives a 600x450 client area. A map whose default width or height is
        /// zero keeps the designer size of 292x266.
        /// </summary>
        public WeatherMapForm( FormTemplate template, Kit kit, string mapName )
        {
            InitializeComponent();

            this.Init( template, kit, mapName );

            Size s = myMap.DefaultImageSize;
            if( s.Width > 0 && s.Height > 0 )
            {
                if( myMapKey != null
                    && myMapKey.DefaultImageSize != Size.Empty )
                {
                    s.Height = s.Height + myMapKey.DefaultImageSize.Height;
                }
                this.ClientSize = s;
            }
        }

        /// <summary>
        /// Restores a form written by Serialize. The hidden overlay names are loaded before Init,
        /// so the first overlay pass already leaves them out. A missing ShowKey entry defaults to
        /// showing the key, and a missing HiddenOverlays entry defaults to none hidden.
        /// </summary>
        public WeatherMapForm( FormTemplate template, Kit kit, IFormatter formatter, Stream stream )
        {
            InitializeComponent();

            NamedValues nvs = (NamedValues)formatter.Deserialize( stream );
            string mapName = nvs.GetString( "Name" );
            myPictureBox.ShowBottomImage = nvs.SafeGetBoolean( "ShowKey", true );
            string[] hiddenOverlayNames = (string[])nvs.SafeGet( "HiddenOverlays", new string[] { } );

            myHiddenOverlayNames.Clear();
            myHiddenOverlayNames.AddRange( hiddenOverlayNames );

            this.Init( template, kit, mapName );
        }

        /// <summary>
        /// Writes the three values that the stream constructor reads back. The name comes from
        /// MapName, so a queued but not yet loaded name is the one saved; the hidden overlay names
        /// are copied into a plain array.
        /// </summary>
        public void Serialize( IFormatter formatter, Stream stream )
        {
            NamedValues nvs = new NamedValues( "WeatherMap" );

            nvs["Name"] = this.MapName;
            nvs["ShowKey"] = myPictureBox.ShowBottomImage;

            string[] hiddenOverlayNames = new string[myHiddenOverlayNames.Count];
            myHiddenOverlayNames.CopyTo( hiddenOverlayNames, 0 );
            nvs["HiddenOverlays"] = hiddenOverlayNames;

            formatter.Serialize( stream, nvs );
        }

        /// <summary>
        /// Deinit runs on both the Dispose path and the finalizer path, so timers, menus, toolbar
        /// and map objects are released either way. Designer components are disposed only when
        /// disposing is true.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                GC.SuppressFinalize( this );
            }

            this.Deinit();

            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
            }

            base.Dispose( disposing );
        }

        /// <summary>
        /// Template and kit are cast with as, so a kit without the weather map facet leaves the
        /// facet null, and InitMapDirect then loads nothing. InitMap only queues the name;
        /// InitMapFlush runs the queued load synchronously, so the map, key and overlays are in
        /// place before the paint handlers, context menu and toolbar are attached.
        /// </summary>
        private void Init( FormTemplate template, Kit kit, string mapName )
        {
            myTemplate = template as WeatherMapTemplate;
            myWeatherMapFacet = kit as IWeatherMapFacet;

            this.InitMap( mapName );
            this.InitMapFlush();

            myPictureBox.Paint += new PaintEventHandler( myPictureBox_Paint );
            myPictureBox.AnimationChanged += new EventHandler( myPictureBox_AnimationChanged );
            myPictureBox.ContextMenu = GetContextMenu();
            myPictureBox.Select(); // avoid tab-switch at startup

            myToolbar = new WeatherMapToolbar( this );
        }

        /// <summary>
        /// Stops the load timer first so that no queued load runs during teardown. Then it drops
        /// the menu, handlers and toolbar, and finally releases the map objects through DeinitMap.
        /// </summary>
        private void Deinit()
        {
            this.StopInitMapTimer();

            if( myTopLevelMenuItem != null )
            {
                myTopLevelMenuItem.Dispose();
            }

            myPictureBox.Paint -= new PaintEventHandler( myPictureBox_Paint );
            myPictureBox.AnimationChanged -= new EventHandler( myPictureBox_AnimationChanged );

            if( myToolbar != null )
            {
                myToolbar.Dispose();
                myToolbar = null;
            }

            DeinitMap();
        }

        #endregion Construction

        #region Attributes

        private IWeatherMapFacet myWeatherMapFacet;
        private IWeatherMap myMap;
        private IWeatherMapKey myMapKey;
        private IWeatherMapOverlayCollection myMapOverlays;
        private WeatherMapToolbar myToolbar;
        private ContextMenu myContextMenu;

        /// <summary>
        /// myToolbar is created in Init and set to null in Deinit, so proxies are only available
        /// while the form is initialized.
        /// </summary>
        public override IToolbarItemProxy[] GetToolbarItemProxies()
        {
            return myToolbar.Proxies;
        }

        /// <summary>
        /// Each subscribe and unsubscribe pair builds matching delegates, so removal works by
        /// delegate equality on the same target and method. DeinitMap unsubscribes each object
        /// before disposing it.
        /// </summary>
        private void subscribeToMapEvents( IWeatherMap map )
        {
            map.ImageChangedEvent += new WmImageHolderEventHandler( myMap_ImageChangedEvent );
            map.StatusChangedEvent += new StatusChanged( myMap_StatusChangedEvent );
        }

        private void unsubscribeFromMapEvents( IWeatherMap map )
        {
            map.ImageChangedEvent -= new WmImageHolderEventHandler( myMap_ImageChangedEvent );
            map.StatusChangedEvent -= new StatusChanged( myMap_StatusChangedEvent );
        }

        private void subscribeToMapKeyEvents( IWeatherMapKey key )
        {
            key.ImageChangedEvent += new WmImageHolderEventHandler( myMapKey_ImageChangedEvent );
            key.StatusChangedEvent += new StatusChanged( myMapKey_StatusChangedEvent );
        }

        private void unsubscribeFromMapKeyEvents( IWeatherMapKey key )
        {
            key.ImageChangedEvent -= new WmImageHolderEventHandler( myMapKey_ImageChangedEvent );
            key.StatusChangedEvent -= new StatusChanged( myMapKey_StatusChangedEvent );
        }

        private void subscribeToMapOverlaysEvents( IWeatherMapOverlayCollection overlays )
        {
            overlays.Changed += new WmOverlayCollectionEventHandler( myMapOverlays_Changed );
        }

        private void unsubscribeFromMapOverlaysEvents( IWeatherMapOverlayCollection overlays )
        {
            overlays.Changed -= new WmOverlayCollectionEventHandler( myMapOverlays_Changed );
        }

        #endregion Attributes

        #region InitMap

        /// <summary>
        /// Name queued for loading, or null when nothing is pending. MapName also reports this
        /// value while a change is still queued.
        /// </summary>
        private string myNextToInitMapName;
        /// <summary>
        /// Last name handed to InitMapDirect, used to skip reloading the same name; this comparison
        /// is case-sensitive.
        /// </summary>
        private string myLastInitializedMapName;
        /// <summary>
        /// Re-entrancy guard, so a tick that arrives while a load is running returns without doing
        /// anything.
        /// </summary>
        private bool myInInitMapDirect;
        private CommonTimer myInitMapTimer;

        /// <summary>
        /// Only records the name; the latest call before a tick wins. For example, quick undo and
        /// redo before the next tick load only the final name.
        /// </summary>
        private void InitMap( string mapName )
        {
            myNextToInitMapName = mapName;
            this.StartInitMapTimer();
        }

        /// <summary>
        /// Creates a repeating 500 ms timer only if none is running. The tick handler stops and
        /// disposes the timer once it finds nothing queued.
        /// </summary>
        private void StartInitMapTimer()
        {
            if( myInitMapTimer == null )
            {
                myInitMapTimer = new CommonTimer( 500 );
                myInitMapTimer.Circular = true;
                myInitMapTimer.Tick += new EventHandler( OnInitMapTimer_Tick );
                myInitMapTimer.Start();
            }
        }

        private void StopInitMapTimer()
        {
            if( myInitMapTimer != null )
            {
                myInitMapTimer.Stop();
                myInitMapTimer.Tick -= new EventHandler( OnInitMapTimer_Tick );
                myInitMapTimer.Dispose();
                myInitMapTimer = null;
            }
        }

        /// <summary>
        /// Load step shared by the timer and InitMapFlush. It returns at once while a load is
        /// running, stops the timer when nothing is queued, and otherwise loads the queued name
        /// unless it equals the last loaded one. The finally block clears the queue and the guard
        /// even if InitMapDirect throws. In that case the last loaded name is not updated, so the
        /// same name can be loaded later.
        /// </summary>
        private void OnInitMapTimer_Tick( object src, EventArgs ea )
        {
            if( myInInitMapDirect )
            {
                return;
            }
            if( myNextToInitMapName == null )
            {
                StopInitMapTimer();
                return;
            }

            myInInitMapDirect = true;
            try
            {
                if( myNextToInitMapName != myLastInitializedMapName )
                {
                    InitMapDirect( myNextToInitMapName );
                }
                myLastInitializedMapName = myNextToInitMapName;
            }
            finally
            {
                myNextToInitMapName = null;
                myInInitMapDirect = false;
            }
        }

        /// <summary>
        /// Runs a load step now, with null arguments, instead of waiting for the timer. The timer
        /// still running from InitMap then stops on its next tick because the queue is empty.
        /// </summary>
        private void InitMapFlush()
        {
            OnInitMapTimer_Tick( null, null );
        }

        /// <summary>
        /// Fetches the new map, its key and its overlay collection before the old ones are
        /// disposed, then subscribes to them and pushes their images to the picture box. The key
        /// and overlays may be null and are then treated as absent. It ends by restarting download
        /// progress polling for the new map.
        /// </summary>
        private void InitMapDirect( string mapName )
        {
            if( myWeatherMapFacet != null )
            {
                IWeatherMap newMap = myWeatherMapFacet.GetWeatherMapFor( mapName );
                IWeatherMapKey newMapKey = newMap.GetKey();
                IWeatherMapOverlayCollection newMapOverlays = newMap.GetOverlays();

                DeinitMap();

                myMap = newMap;
                myMapKey = newMapKey;
                myMapOverlays = newMapOverlays;

                subscribeToMapEvents( myMap );
                if( myMapKey != null )
                {
                    subscribeToMapKeyEvents( myMapKey );
                }
                if( myMapOverlays != null )
                {
                    subscribeToMapOverlaysEvents( myMapOverlays );
                }

                myPictureBox.TopImage = myMap.Image;
                myPictureBox.BottomImage = ( myMapKey != null ) ? myMapKey.Image : null;
                // When there is no overlay collection, both arrays stay null, so the else branch
                // clears the picture box overlays.
                Image[] overlayImgs;
                int[] skipTopPixels;
                overlayImgs = myMapOverlays != null ? myMapOverlays.Images : null;
                skipTopPixels = myMapOverlays != null ? myMapOverlays.SkipTopPixels : null;
                // Overlays named in myHiddenOverlayNames are left out here, as after a toggle or an
                // overlay change.
                if( myMapOverlays != null )
                {
                    SetOverlayImages();
                }
                else
                {
                    myPictureBox.SetTopOverlays( overlayImgs, skipTopPixels );
                }

                // ImageChangedEvent is raised only after the top, bottom and overlay images are
                // all set.
                this.FireImageChanged();

                // Reattaches the cached context menu, which DeinitMap detached a few steps
                // earlier.
                myPictureBox.ContextMenu = GetContextMenu();
                this.Caption = "Weather Map : " + myMap.Name;

                this.InitDownloadProgressTimer();
            }
        }

        /// <summary>
        /// Clears the picture box and notifies listeners before releasing the old objects; then,
        /// for the map, key and overlays, it unsubscribes, disposes and nulls each one.
        /// InitMapDirect calls this between fetching and installing the new map, so the caption and
        /// context menu are reset there and restored right afterwards.
        /// </summary>
        private void DeinitMap()
        {
            this.Caption = "Weather Map";

            myPictureBox.TopImage = null;
            myPictureBox.BottomImage = null;
            myPictureBox.SetTopOverlays( null, null );

            this.FireImageChanged();

            myPictureBox.ContextMenu = null;

            if( myMap != null )
            {
                unsubscribeFromMapEvents( myMap );
                myMap.Dispose();
                myMap = null;
            }

            if( myMapKey != null )
            {
                unsubscribeFromMapKeyEvents( myMapKey );
                myMapKey.Dispose();
                myMapKey = null;
            }

            if( myMapOverlays != null )
            {
                unsubscribeFromMapOverlaysEvents( myMapOverlays );
                myMapOverlays.Dispose();
                myMapOverlays = null;
            }
        }

        #endregion InitMap

        #region InitializeComponent

        private void InitializeComponent()
        {
            myPictureBox = new MyPictureBox();
            this.SuspendLayout();
            // 
            // myPictureBox
            // 
            myPictureBox.Dock = DockStyle.Fill;
            myPictureBox.Location = new Point( 0, 0 );
            myPictureBox.Name = "myPictureBox";
            myPictureBox.Size = new Size( 292, 266 );
            myPictureBox.TabIndex = 0;
            // 
            // WeatherMapForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size( 5, 13 );
            this.ClientSize = new System.Drawing.Size( 292, 266 );
            this.Controls.Add( myPictureBox );
            this.Name = "WeatherMapForm";
            this.StartPosition = FormStartPosition.WindowsDefaultLocation;
            this.Text = "WeatherMapForm";
            this.ResumeLayout( false );
        }

        #endregion InitializeComponent

        #region Controller Properties

        #region MapName, MapChangedEvent

        /// <summary>
        /// The queued name takes priority, so the new name is reported right after the setter runs,
        /// before the timer loads the map. The getter returns null when nothing is loaded or
        /// queued.
        /// </summary>
        public string MapName
        {
            get
            {
                if( myNextToInitMapName != null )
                {
                    return myNextToInitMapName;
                }

                return myMap != null
                    ? myMap.Name
                    : null;
            }
            // Names are compared ignoring case, so "alps" and "ALPS" count as the same map and
            // setting one over the other does nothing. Otherwise the change runs as an undoable
            // ChangeMapAction, which only queues the load, so MapChangedEvent fires before the new
            // map is actually loaded.
            set
            {
                if( this.MapName.ToUpper() == value.ToUpper() )
                {
                    return;
                }

                UndoBuffer.Get.Execute( new ChangeMapAction( this, myMap.Name, value ) );
                this.OnMapChangedEvent();
            }
        }

        public event EventHandler MapChangedEvent;

        protected virtual void OnMapChangedEvent()
        {
            if( MapChangedEvent != null )
            {
                MapChangedEvent( this, null );
            }
        }

        #endregion MapName, MapChangedEvent

        #region AnimationChangedEvent

        public event EventHandler AnimationChangedEvent;

        protected virtual void FireAnimationChanged()
        {
            if( this.AnimationChangedEvent != null )
            {
                this.AnimationChangedEvent( this, null );
            }
        }

        #endregion AnimationChangedEvent

        internal IWeatherMapFacet UnderlyingFacet
        {
            get { return myWeatherMapFacet; }
        }

        /// <summary>
        /// Builds a flat list of every map name returned for the argument true. Each item opens its
        /// map on click and is checked when it matches MapName ignoring case.
        /// </summary>
        private MenuItem[] GetMapNameMenuItems()
        {
            ArrayList mis = new ArrayList();
            string[] mapNames = myWeatherMapFacet.GetWeatherMapNames( true );
            if( mapNames != null )
            {
                MenuItem mi;
                foreach( string mapName in mapNames )
                {
                    mi = new MenuItem( mapName );
                    mi.Click += new EventHandler( MapNameMenuItem_Click );
                    mi.Checked = ( mapName.ToUpper() == this.MapName.ToUpper() );
                    mis.Add( mi );
                }
            }
            return ( MenuItem[] )mis.ToArray( typeof( MenuItem ) );
        }

        /// <summary>
        /// Builds one item per category, with that category's maps as children checked the same way
        /// as in the flat list. A category without maps stays in the list but is disabled.
        /// </summary>
        private MenuItem[] GetMapNameByCategoryMenuItems()
        {
            ArrayList mis = new ArrayList();
            string[] categoryNames = myWeatherMapFacet.GetWeatherMapCategories( false );
            if( categoryNames != null )
            {
                MenuItem mi;
                string[] mapNames;
                MenuItem childMi;
                foreach( string categoryName in categoryNames )
                {
                    mi = new MenuItem( categoryName );
                    mapNames = myWeatherMapFacet.GetWeatherMapNamesFor( categoryName, true );
                    if( mapNames != null )
                    {
                        foreach( string mapName in mapNames )
                        {
                            childMi = new MenuItem( mapName );
                            childMi.Click += new EventHandler( MapNameMenuItem_Click );
                            childMi.Checked = ( mapName.ToUpper() == this.MapName.ToUpper() );
                            mi.MenuItems.Add( childMi );
                        }
                    }
                    mi.Enabled = mi.MenuItems.Count > 0;
                    mis.Add( mi );
                }
            }
            return ( MenuItem[] )mis.ToArray( typeof( MenuItem ) );
        }

        /// <summary>
        /// Builds the whole menu afresh each time one pops up, so enable and check states follow
        /// the current map. Copy and Email need a map image, and Set as Default Map is checked and
        /// disabled when the map already is the default. Auto Size follows CanFitWindowToMap, and
        /// the Overlays submenu appears only when at least one overlay can be toggled. The
        /// Animation item is hidden when the picture box can't animate.
        /// </summary>
        private MenuItem[] GetAllMenuItems()
        {
            ArrayList mis = new ArrayList();
            MenuItem mi;

            mi = new MenuItem( "Copy Map to Clipboard" );
            mi.Click += new EventHandler( CopyToClipboard_Click );
            mi.Enabled = myMap.Image != null;
            mis.Add( mi );

            mi = new MenuItem( "Email Map..." );
            mi.Click += new EventHandler( SendEmail_Click );
            mi.Enabled = myMap.Image != null;
            mis.Add( mi );

            mis.Add( new MenuItem( "-" ) );

            mis.AddRange( GetMapNameByCategoryMenuItems() );

            mis.Add( new MenuItem( "-" ) );

            mi = new MenuItem( "Set as Default Map" );
            mi.Click += new EventHandler( SetDefaultMap_Click );
            mi.Checked = this.WmTemplate.IsDefaultMapName( myMap.Name );
            mi.Enabled = !mi.Checked;
            mis.Add( mi );

            mis.Add( new MenuItem( "-" ) );

            MenuItem fitWindowMi = new MenuItem( "Auto Size" );
            fitWindowMi.Click += new EventHandler( FitWindow_Click );
            fitWindowMi.Enabled = CanFitWindowToMap;
            mis.Add( fitWindowMi );

            mis.Add( new MenuItem( "-" ) );

            MenuItem showKeyMi = new MenuItem( "Show Key" );
            showKeyMi.Click += new EventHandler( ShowKey_Click );
            showKeyMi.Checked = myPictureBox.ShowBottomImage;
            mis.Add( showKeyMi );

            MenuItem[] overlayMenuItems = getOverlayVisibilityMenuItems();
            if( overlayMenuItems != null && overlayMenuItems.Length > 0 )
            {
                MenuItem overlaysMi = new MenuItem( "Overlays", overlayMenuItems );
                mis.Add( overlaysMi );
            }

            mis.Add( getAnimationMenuItem() );

            MenuItem[] res = ( MenuItem[] )mis.ToArray( typeof( MenuItem ) );

            return res;
        }

        /// <summary>
        /// Created once with a placeholder item; ContextMenu_Popup swaps in GetAllMenuItems on
        /// every popup. The Disposed handler clears the cache, so the next call builds a new menu.
        /// </summary>
        private ContextMenu GetContextMenu()
        {
            if( myContextMenu == null )
            {
                myContextMenu = new ContextMenu( new MenuItem[]{ new MenuItem( "Dummy" )}
                );
                myContextMenu.Popup +=
                    new EventHandler( ContextMenu_Popup );
                myContextMenu.Disposed +=
                    new EventHandler( ContextMenu_Disposed );
            }
            return myContextMenu;
        }

        private MenuItem myTopLevelMenuItem;


        /// <summary>
        /// Returns null when the template says the form is not shown in menus. The item is built
        /// once with a placeholder child so that it opens as a submenu, and TopLevelMenuItem_Popup
        /// fills it with the same items as the context menu.
        /// </summary>
        public override MenuItem[] TopLevelMenuItems
        {
            get
            {
                if( !this.WmTemplate.ShowInMenus )
                {
                    return null;
                }

                if( myTopLevelMenuItem == null )
                {
                    myTopLevelMenuItem = new MenuItem( "Weather &Map" );
                    myTopLevelMenuItem.MenuItems.Add( "Dummy" );
                    myTopLevelMenuItem.Popup += new EventHandler( TopLevelMenuItem_Popup );
                    myTopLevelMenuItem.Disposed += new EventHandler( TopLevelMenuItem_Disposed );
                }

                return new MenuItem[] { myTopLevelMenuItem };
            }
        }

        /// <summary>
        /// Uses the item text as the map name and goes through MapName, so the change is undoable
        /// and clicking the current map does nothing.
        /// </summary>
        private void MapNameMenuItem_Click( object sender, EventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            string mapName = mi.Text;
            this.MapName = mapName;
        }

        /// <summary>
        /// Refreshes only the top image; the key and the overlays have their own change handlers.
        /// </summary>
        private void myMap_ImageChangedEvent( IWmImageHolder source )
        {
            myPictureBox.TopImage = myMap.Image;
            this.FireImageChanged();
        }

        #endregion Controller Properties

        #region ImageChangedEvent

        public event EventHandler ImageChangedEvent;

        private void FireImageChanged()
        {
            if( ImageChangedEvent != null )
            {
                ImageChangedEvent( this, null );
            }
        }

        #endregion ImageChangedEvent

        #region myMap Repaint on Status Change

        /// <summary>
        /// Repaints only the status strip and restarts progress polling. A change into Downloading
        /// therefore starts the timer, and a change out of it lets the timer stop on its next tick.
        /// </summary>
        private void myMap_StatusChangedEvent( StatusSource source )
        {
            myPictureBox.Invalidate( this.CalcFullStatusRect() );
            this.InitDownloadProgressTimer();
        }

        #endregion myMap Repaint on Status Change

        #region myMapKey

        private void myMapKey_ImageChangedEvent( IWmImageHolder source )
        {
            myPictureBox.BottomImage =
                ( myMapKey != null ) ? myMapKey.Image : null;
            this.FireImageChanged();
        }

        private void myMapKey_StatusChangedEvent( StatusSource source )
        {
            myPictureBox.Invalidate( this.CalcFullStatusRect() );
            this.InitDownloadProgressTimer();
        }

        #endregion myMapKey

        #region Overlays

        /// <summary>
        /// Names, Images and SkipTopPixels are parallel arrays read at the same index. Only entries
        /// whose name is not hidden are kept, in their original order. For names A, B and C with B
        /// hidden, the result holds the images and skip values of A and C.
        /// </summary>
        private void getVisibleOverlayImages( out Image[] imgs, out int[] skipTopPixels )
        {
            string[] overlayNames = myMapOverlays.Names;
            Image[] overlayImgs = myMapOverlays.Images;
            int[] skipPixels = myMapOverlays.SkipTopPixels;
            ArrayList imgsAL = new ArrayList();
            ArrayList skipAL = new ArrayList();
            for( int i = 0 ; i < overlayNames.Length ; i++ )
            {
                if( isOverlayVisible( overlayNames[i] ) )
                {
                    imgsAL.Add( overlayImgs[i] );
                    skipAL.Add( skipPixels[i] );
                }
            }
            imgs = (Image[])
                imgsAL.ToArray( typeof( Image ) );
            skipTopPixels = (int[])
                skipAL.ToArray( typeof( int ) );
        }

        /// <summary>
        /// Hidden overlays are kept by name, not by index, so they carry over to another map that
        /// has overlays of the same name. These names are also what Serialize saves.
        /// </summary>
        private StringCollection myHiddenOverlayNames = new StringCollection();

        #endregion Overlays

        #region extraMenuItemOnContextMenu

        /// <summary>
        /// Adds one checkable item for each overlay that IsMandatory, read in parallel with Names,
        /// marks as optional, so mandatory overlays never appear in the menu. The result is empty
        /// when there is no overlay collection, which drops the Overlays submenu.
        /// </summary>
        private MenuItem[] getOverlayVisibilityMenuItems()
        {
            ArrayList res = new ArrayList();
            if( myMapOverlays != null )
            {
                string[] allOverlayNames = myMapOverlays.Names;
                bool[] isMandatory = myMapOverlays.IsMandatory;

                for( int i = 0 ; i < allOverlayNames.Length ; i++ )
                {
                    if( !isMandatory[i] )
                    {
                        MenuItem mi = new MenuItem( allOverlayNames[i] );
                        mi.Click += new EventHandler( OnMenuItemToggleOverlayVisibility_Click );
                        mi.Checked = isOverlayVisible( allOverlayNames[i] );
                        res.Add( mi );
                    }
                }
            }
            return ( MenuItem[] )res.ToArray( typeof( MenuItem ) );
        }

        /// <summary>
        /// The item is still built when animation isn't possible, but it is then hidden and has no
        /// children.
        /// </summary>
        private MenuItem getAnimationMenuItem()
        {
            MenuItem mi = new MenuItem( "Animation", getAnimationMenuItems() );
            mi.Visible = myPictureBox.CanAnimate;

            return mi;
        }

        /// <summary>
        /// Start and Stop are shown one at a time, depending on whether the animation is running.
        /// Next Frame and Previous Frame are always visible once this point is reached, because
        /// CanAnimate was checked above.
        /// </summary>
        private MenuItem[] getAnimationMenuItems()
        {
            if( !myPictureBox.CanAnimate )
            {
                return new MenuItem[0];
            }

            MenuItem miStart = new MenuItem( "Start", new EventHandler( OnAnimationMenuItem ) );
            miStart.Visible = !myPictureBox.Animate;
            MenuItem miStop = new MenuItem( "Stop", new EventHandler( OnAnimationMenuItem ) );
            miStop.Visible = myPictureBox.Animate;
            MenuItem miNext = new MenuItem( "Next Frame", new EventHandler( OnAnimationMenuItem ) );
            miNext.Visible = myPictureBox.CanAnimate;
            MenuItem miPrev = new MenuItem( "Previous Frame", new EventHandler( OnAnimationMenuItem ) );
            miPrev.Visible = myPictureBox.CanAnimate;
            return new MenuItem[] { 
                miStart,
                miStop,
                miNext,
                miPrev
            };
        }

        /// <summary>
        /// Dispatches on the item text, so these strings must match the captions set in
        /// getAnimationMenuItems.
        /// </summary>
        private void OnAnimationMenuItem( object sender, EventArgs ea )
        {
            MenuItem mi = sender as MenuItem;

            string txt = mi.Text;
            if( txt == "Start" )
            {
                this.Animate = true;
            }
            else if( txt == "Stop" )
            {
                this.Animate = false;
            }
            else if( txt == "Next Frame" )
            {
                this.NextAnimationFrame();
            }
            else if( txt == "Previous Frame" )
            {
                this.PrevAnimationFrame();
            }
        }

        #endregion extraMenuItemOnContextMenu

        #region myMapOverlays

        /// <summary>
        /// Reapplies the hidden-name filter whenever the overlay collection reports a change.
        /// </summary>
        private void myMapOverlays_Changed( IWeatherMapOverlayCollection source )
        {
            SetOverlayImages();
        }

        /// <summary>
        /// Single place that pushes filtered overlays to the picture box. It is used after
        /// collection changes, menu toggles and each map load.
        /// </summary>
        private void SetOverlayImages()
        {
            Image[] visibleImgs;
            int[] skipTopPixels;
            getVisibleOverlayImages( out visibleImgs, out skipTopPixels );
            myPictureBox.SetTopOverlays( visibleImgs, skipTopPixels );
        }

        #endregion myMapOverlays

        #region Operations

        /// <summary>
        /// Depends on the picture box holding an image, not on whether myMap is set.
        /// </summary>
        public bool HasMap
        {
            get { return myPictureBox.HasImage; }
        }

        /// <summary>
        /// Checks for an image and reads the combined image inside the picture box locker scope;
        /// returns null when there is no image.
        /// </summary>
        public Image MapImage
        {
            get
            {
                using( myPictureBox.GetLocker() )
                {
                    if( !this.HasMap )
                    {
                        return null;
                    }
                    else
                    {
                        return myPictureBox.CombinedImage;
                    }
                }
            }
        }

        /// <summary>
        /// Runs an undoable FitWindowAction inside the picture box locker scope. The action's
        /// constructor reads CanFitWindowToMap and the image size while that scope is held.
        /// </summary>
        public void FitWindow()
        {
            using( myPictureBox.GetLocker() )
            {
                UndoBuffer.Get.Execute( new FitWindowAction( this ) );
            }
        }

        public bool CanAnimate
        {
            get { return myPictureBox.CanAnimate; }
        }

        /// <summary>
        /// The setter updates the picture box and then raises AnimationChangedEvent.
        /// </summary>
        public bool Animate
        {
            get
            {
                return myPictureBox.Animate;
            }
            set
            {
                myPictureBox.Animate = value;
                this.FireAnimationChanged();
            }
        }

        /// <summary>
        /// Advances one frame and raises AnimationChangedEvent; PrevAnimationFrame below does the
        /// same backwards.
        /// </summary>
        public void NextAnimationFrame()
        {
            myPictureBox.GoToNextFrame( true );
            this.FireAnimationChanged();
        }

        public void PrevAnimationFrame()
        {
            myPictureBox.GoToPrevFrame( true );
            this.FireAnimationChanged();
        }

        #endregion Operations

        #region FitWindow-stuff

        /// <summary>
        /// The window counts as fitted when the client size equals the size of MapImage, the
        /// picture box's combined image; without an image it is never fitted.
        /// </summary>
        internal bool IsWindowFittedToMap
        {
            get
            {
                using( myPictureBox.GetLocker() )
                {
                    if( !this.HasMap )
                    {
                        return false;
                    }
                    else
                    {
                        return this.ClientSize.Equals( this.MapImage.Size );
                    }
                }
            }
        }

        /// <summary>
        /// Auto Size is offered only for a window in the normal state, not minimized or maximized,
        /// that has an image and is not already fitted.
        /// </summary>
        internal bool CanFitWindowToMap
        {
            get
            {
                return
                    this.HasMap
                    && this.WindowState == FormWindowState.Normal
                    && !this.IsWindowFittedToMap;
            }
        }

        #endregion FitWindow-stuff


        #region PaintStatusText

        /// <summary>
        /// The status strip is a full-width band at the bottom of the picture box, four pixels
        /// taller than the font. For a 292x266 client and a font height of 13, the result is (0,
        /// 249, 292, 17).
        /// </summary>
        private Rectangle CalcFullStatusRect()
        {
            Size s = myPictureBox.ClientSize;
            int height = this.Font.Height + 4;
            int width = s.Width;
            int left = 0;
            int top = s.Height - height;
            return new Rectangle( left, top, width, height );
        }

        /// <summary>
        /// Places the measured text right-aligned in the strip with 2 pixel horizontal margins,
        /// centered vertically. The background spans the full strip height and the text width plus
        /// both margins. Trace: a 70x13 text in the strip (0,249,292,17) gives v=2, text at
        /// (220,251,70,13) and background at (218,249,74,17), which ends at the strip's right edge.
        /// </summary>
        private void CalcStatusRects( Graphics g, string text, out Rectangle bgRect, out Rectangle textRect )
        {
            Rectangle full = this.CalcFullStatusRect();

            SizeF measureF = g.MeasureString( text, this.Font );
            Size measureSize = Size.Ceiling( measureF );
            int h = 2;
            int v = ( full.Height - measureSize.Height ) / 2;
            int right = full.Right - measureSize.Width - h;
            int top = full.Top + v;
            textRect = new Rectangle( right, top, measureSize.Width, measureSize.Height );

            int b_left = right - h;
            int b_top = full.Top;
            int b_w = measureSize.Width + 2 * h;
            int b_h = full.Height;
            bgRect = new Rectangle( b_left, b_top, b_w, b_h );
        }

        /// <summary>
        /// Draws a black band behind the text box. Errors use white text on red; other hints use
        /// black text on yellow.
        /// </summary>
        private void DrawStatusHint( Graphics g, string text, bool isError )
        {
            Rectangle bgRect, textRect;
            this.CalcStatusRects( g, text, out bgRect, out textRect );

            Brush bgBrush = Brushes.Black;
            Brush fg = isError ? Brushes.White : Brushes.Black;
            Brush errBg = isError ? Brushes.Red : Brushes.Yellow;
            g.FillRectangle( bgBrush, bgRect );
            g.FillRectangle( errBg, textRect );
            g.DrawString( text, this.Font, fg, textRect );
        }

        /// <summary>
        /// percent is a fraction, not a 0 to 100 value. The right part gets the remainder, so both
        /// widths always add up to the total; for example, width 70 at 0.4 gives 28 and 42.
        /// </summary>
        private void SplitRects( Rectangle rTot, double percent, out Rectangle rLeft, out Rectangle rRight )
        {
            int wLeft = ( int )Math.Round( rTot.Width * percent );
            int wRight = rTot.Width - wLeft;
            rLeft = new Rectangle( rTot.Left, rTot.Top, wLeft, rTot.Height );
            rRight = new Rectangle( rLeft.Right, rTot.Top, wRight, rTot.Height );
        }

        /// <summary>
        /// Fills the done part light blue and the rest yellow, then centers the rounded percentage
        /// over both; 0.254 shows as "25%".
        /// </summary>
        private void DrawDownloadProgress( Graphics g, Rectangle r, double percent )
        {
            Rectangle rLeft, rRight;
            this.SplitRects( r, percent, out rLeft, out rRight );
            string t = ( ( int )Math.Round( percent * 100 ) ).ToString() + "%";

            g.FillRectangle( Brushes.LightBlue, rLeft );
            g.FillRectangle( Brushes.Yellow, rRight );
            StringFormat sf = new StringFormat();
            sf.LineAlignment = StringAlignment.Center;
            sf.Alignment = StringAlignment.Center;
            g.DrawString( t, this.Font, Brushes.Black, r, sf );
        }

        /// <summary>
        /// Without progress numbers, it shows the plain Downloading hint. With them, it sizes the
        /// box by measuring the word "Downloading", so the bar takes the same place and width as
        /// the hint, and fills it by current over total: 300 of 1200 gives 0.25.
        /// </summary>
        private void DrawDownloadProgress( Graphics g )
        {
            int total, current;
            bool hasProgress =
                myMap.GetDownloadingProgress( out total, out current );

            if( !hasProgress )
            {
                this.DrawStatusHint( g, "Downloading", false );
                return;
            }

            double percent = current / ( double )total;

            Rectangle bgRect, textRect;
            this.CalcStatusRects( g, "Downloading", out bgRect, out textRect );

            g.FillRectangle( Brushes.Black, bgRect );
            this.DrawDownloadProgress( g, textRect, percent );
        }

        /// <summary>
        /// Paints over the picture box's own drawing: progress while downloading, the error text on
        /// error, and nothing for any other status.
        /// </summary>
        private void myPictureBox_Paint( object sender, PaintEventArgs e )
        {
            switch( myMap.StatusCode )
            {
                case StatusCode.Downloading: this.DrawDownloadProgress( e.Graphics ); break;
                case StatusCode.Error:
                    {
                        string text = myMap.StatusDescription.ToString();
                        // Only the text before the first newline is drawn, because the strip is
                        // one line high.
                        int lineEnd = text.IndexOf( "\n" );
                        if( lineEnd >= 0 )
                        {
                            text = text.Substring( 0, lineEnd );
                        }
                        this.DrawStatusHint( e.Graphics, text, true );
                        break;
                    }
                default: break;
            }
        }

        /// <summary>
        /// Reads the current count and remembers it, so each call reports whether it moved since
        /// the previous call; the total is ignored.
        /// </summary>
        private bool isDownloadProgressChanged()
        {
            int total, current;
            myMap.GetDownloadingProgress( out total, out current );
            bool res = ( myLastDownloadProgressValue != current );
            myLastDownloadProgressValue = current;
            return res;
        }

        /// <summary>
        /// Creates the 100 ms polling timer once and restarts it on every call. Resetting the last
        /// value to -1 makes the first reading count as a change for any non-negative count.
        /// </summary>
        private void InitDownloadProgressTimer()
        {
            if( myDownloadProgressTimer == null )
            {
                myDownloadProgressTimer = new CommonTimer( 100, new EventHandler( OnDownloadProgressTimer ) );
            }
            myLastDownloadProgressValue = -1;
            myDownloadProgressTimer.Start();
        }

        /// <summary>
        /// While the map is downloading, the strip is repainted only when the count has moved.
        /// Otherwise the timer stops itself until InitDownloadProgressTimer runs again on a status
        /// change or map load.
        /// </summary>
        private void OnDownloadProgressTimer( object sender, EventArgs e )
        {
            if( myMap != null && myMap.StatusCode == StatusCode.Downloading )
            {
                if( isDownloadProgressChanged() )
                {
                    myPictureBox.Invalidate( this.CalcFullStatusRect() );
                }
            }
            else
            {
                myDownloadProgressTimer.Stop();
            }

        }

        private int myLastDownloadProgressValue = -1;
        private CommonTimer myDownloadProgressTimer;

        #endregion PaintStatusText

        #region File - Copy to Clipboard / Email

        /// <summary>
        /// Copies the map's own image, without key or overlays. A ClipboardException is caught and
        /// shown in the data exchange error dialog instead of propagating.
        /// </summary>
        private void CopyMapToClipboard()
        {
            try
            {
                ClipboardWrapper.SetDataObject( myMap.Image, true );
            }
            catch( ClipboardException )
            {
                DataExchangeExceptionDialog.Execute( this );
            }
        }

        #endregion File - Copy to Clipboard / Email


        #region ContextMenu

        private void CopyToClipboard_Click( object sender, EventArgs e )
        {
            this.CopyMapToClipboard();
        }

        /// <summary>
        /// Replaces every item with a fresh GetAllMenuItems list, including the placeholder on the
        /// first popup.
        /// </summary>
        private void ContextMenu_Popup( object sender, EventArgs e )
        {
            ContextMenu cm = sender as ContextMenu;
            if( cm != null )
            {
                MenuUtilities.ReplaceMenuItems( cm, GetAllMenuItems() );
            }
        }

        /// <summary>
        /// Clears the cache, so GetContextMenu builds a new menu after this one is disposed.
        /// </summary>
        private void ContextMenu_Disposed( object sender, EventArgs e )
        {
            myContextMenu = null;
        }

        #endregion ContextMenu

        #region TopLevelMenuItem


        /// <summary>
        /// Fills the top-level menu with the same freshly built items as the context menu on each
        /// popup.
        /// </summary>
        private void TopLevelMenuItem_Popup( object sender, EventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            if( mi != null )
            {
                MenuUtilities.ReplaceMenuItems( mi, GetAllMenuItems() );
            }
        }

        /// <summary>
        /// Clears the cache, so TopLevelMenuItems builds a new item after this one is disposed.
        /// </summary>
        private void TopLevelMenuItem_Disposed( object sender, EventArgs e )
        {
            myTopLevelMenuItem = null;
        }

        #endregion TopLevelMenuItem


        #region Email

        /// <summary>
        /// Hands the form, the "WeatherMap" label and the current map name to the email helper.
        /// </summary>
        private void SendEmail_Click( object sender, EventArgs e )
        {
            EmailImage.TakeSnapshotAndShowEmailWindow( this, "WeatherMap", this.myMap.Name, null );
        }

        #endregion Email

        #region Templates

        /// <summary>
        /// Null when the template is not a WeatherMapTemplate.
        /// </summary>
        private WeatherMapTemplate WmTemplate
        {
            get { return myTemplate as WeatherMapTemplate; }
        }

        /// <summary>
        /// Stores the current map as the template's default. Nothing happens without a template or
        /// a loaded map.
        /// </summary>
        private void SetDefaultMap_Click( object sender, EventArgs e )
        {
            if( this.WmTemplate != null && this.myMap != null )
            {
                this.WmTemplate.DefaultMapName = this.myMap.Name;
            }
        }

        private void FitWindow_Click( object sender, EventArgs e )
        {
            this.FitWindow();
        }

        /// <summary>
        /// Toggling the key changes the combined image, so ImageChangedEvent is raised.
        /// </summary>
        private void ShowKey_Click( object sender, EventArgs e )
        {
            myPictureBox.ShowBottomImage = !myPictureBox.ShowBottomImage;
            FireImageChanged();
        }

        #endregion Templates

        #region IPrintable Members

        /// <summary>
        /// Checks only the map's own image, not the combined image that CreateSnapshot clones.
        /// </summary>
        public bool HasDataToPrint( WSPrintFlags wsPrintFlags )
        {
            return
                myMap.Image != null;
        }

        /// <summary>
        /// Clones the combined image so that printing works on a copy which later map updates don't
        /// touch. No snapshot is made when there is no combined image.
        /// </summary>
        public void CreateSnapshot( WSPrintFlags wsPrintFlags )
        {
            if( myPictureBox.CombinedImage != null )
            {
                myPrintImage = myPictureBox.CombinedImage.Clone() as Image;
            }
        }

        /// <summary>
        /// Disposes and forgets the clone; does nothing when no snapshot exists.
        /// </summary>
        public void DropSnapshot()
        {
            if( myPrintImage != null )
            {
                myPrintImage.Dispose();
                myPrintImage = null;
            }
        }

        /// <summary>
        /// Cancels the job when CreateSnapshot made no snapshot, so PrintPage only runs with an
        /// image.
        /// </summary>
        public void BeginPrint( WSPrintEventArgs e )
        {
            if( myPrintImage == null )
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Draws the snapshot unscaled at the top-left corner of the margin bounds, always as a
        /// single page.
        /// </summary>
        public void PrintPage( WSPrintPageEventArgs e )
        {
            e.Graphics.DrawImage( myPrintImage, e.MarginBounds.Location );
            e.HasMorePages = false;
        }

        /// <summary>
        /// Nothing to do here; the snapshot is released by DropSnapshot.
        /// </summary>
        public void EndPrint( WSPrintEventArgs e )
        {
        }

        #endregion IPrintable Members

        /// <summary>
        /// Clone owned by this form from CreateSnapshot until DropSnapshot disposes it.
        /// </summary>
        private Image myPrintImage;

        #region OverlayMenu

        /// <summary>
        /// Returns the names of all overlays, mandatory ones included, or an empty array when there
        /// is no overlay collection.
        /// </summary>
        private string[] getAvailableOverlays()
        {
            if( myMapOverlays == null )
            {
                return new string[0];
            }
            else
            {
                return myMapOverlays.Names;
            }
        }

        private bool isOverlayVisible( string overlayName )
        {
            return !myHiddenOverlayNames.Contains( overlayName );
        }

        /// <summary>
        /// Keeps the hidden list free of duplicates: a name is added only if absent and removed
        /// only if present.
        /// </summary>
        private void setOverlayVisibility( string overlayName, bool visible )
        {
            if( visible && myHiddenOverlayNames.Contains( overlayName ) )
            {
                myHiddenOverlayNames.Remove( overlayName );
            }
            else if( !visible && !myHiddenOverlayNames.Contains( overlayName ) )
            {
                myHiddenOverlayNames.Add( overlayName );
            }
        }

        /// <summary>
        /// Empties the hidden list; the picture box changes only when SetOverlayImages runs next.
        /// </summary>
        private void showAllOverlays()
        {
            myHiddenOverlayNames.Clear();
        }

        /// <summary>
        /// The item text is the overlay name. Its visibility is flipped and the filtered overlays
        /// are pushed at once.
        /// </summary>
        private void OnMenuItemToggleOverlayVisibility_Click( object sender, EventArgs e )
        {
            MenuItem mi = sender as MenuItem;
            string overlayName = mi.Text;
            setOverlayVisibility( overlayName, !isOverlayVisible( overlayName ) );
            SetOverlayImages();
        }
        #endregion


        /// <summary>
        /// Forwards the picture box's animation change to the form's AnimationChangedEvent.
        /// </summary>
        private void myPictureBox_AnimationChanged( object sender, EventArgs e )
        {
            this.FireAnimationChanged();
        }


        /// <summary>
        /// Undoable map change that keeps the form by reference only and both map names by value.
        /// Both directions only queue a load through InitMap, so the map appears on the next timer
        /// tick, and each direction returns this same object.
        /// </summary>
        [Serializable]
        private class ChangeMapAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly]
            private WeatherMapForm myForm;
            private string myPrevMap;
            private string myNextMap;

            public ChangeMapAction( WeatherMapForm form, string prevMap, string nextMap )
            {
                myForm = form;
                myPrevMap = prevMap;
                myNextMap = nextMap;
            }

            #region UserAction Members

            public string GetActionName()
            {
                return "Change Weather Map";
            }

            public UndoAction PerformUserAction()
            {
                myForm.InitMap( myNextMap );
                return this;
            }

            public UserAction PerformUndoAction()
            {
                myForm.InitMap( myPrevMap );
                return this;
            }

            #endregion
        }

        /// <summary>
        /// Records the current client size at construction and, when fitting is possible then, the
        /// image size as the target. PerformUserAction returns null instead of itself when fitting
        /// was not possible, and undo restores the recorded earlier size.
        /// </summary>
        [Serializable]
        private class FitWindowAction : UserAction, UndoAction
        {
            [SerializeReferenceOnly]
            private WeatherMapForm myForm;
            private bool myCanPerform;
            private Size myPrevClientSize;
            private Size myNextClientSize;

            public FitWindowAction( WeatherMapForm form )
            {
                myForm = form;
                myPrevClientSize = form.ClientSize;

                myCanPerform = myForm.CanFitWindowToMap;
                myNextClientSize = myCanPerform
                    ? myForm.MapImage.Size
                    : Size.Empty;
            }

            #region UserAction Members

            public string GetActionName()
            {
                return "Fit Window to Map";
            }

            public UndoAction PerformUserAction()
            {
                if( myCanPerform )
                {
                    myForm.ClientSize = myNextClientSize;
                    return this;
                }
                else
                {
                    return null;
                }
            }

            public UserAction PerformUndoAction()
            {
                myForm.ClientSize = myPrevClientSize;
                return this;
            }

            #endregion
        }
    }
}
