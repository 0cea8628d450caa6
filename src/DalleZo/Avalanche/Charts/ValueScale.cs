/*
 * Draws and manages the vertical value axis for a layer group: it decides which value range is
 * shown, picks a label step, paints the labels, and maps values to pixel rows and back. The range
 * comes from a fixed user range, a range frozen per rendering context, a cached value, or a fresh
 * scan of its layers' visible data, and CorrectRange widens empty or degenerate ranges before use.
 * GetValueScaleRenderingContext resolves that range into a context that ComputeDisplayedPrices,
 * ValueToY and YToValue all read, with separate linear, logarithmic and mixed-sign logarithmic
 * routines. Changes to type, range, autoscale, format definitions or group data drop the cached
 * range and repaint. The autoscale, log and fixed-range settings are saved to and read from a
 * versioned XML element.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Diagnostics;
using System.Drawing;
using System.Xml; 

using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.Expressions;


namespace DalleZo.Avalanche.Charts
{
    /// <summary>
    /// Both constructors register a lowest-priority fallback format definition in myPriorityNodes,
    /// so GetFormatDef finds a top object before any layer contributes one; Save and the XmlReader
    /// constructor form the Saveable round trip.
    /// </summary>
    public class ValueScale : ChartingComponent, Saveable
    {
        /// <summary>
        /// Save and the XmlReader constructor must use the same element name for a saved scale to
        /// read back.
        /// </summary>
        public static readonly string XmlElementName = "ValueScale";

        // -- ------------------,
        // Inner classes.

        // FormatDefinitionNode
        // ==== ============== ==

        private struct FormatDefinitionNode
        {
            /// <summary>
            /// Pairs a live format definition with the priority it was added under.
            /// </summary>
            public readonly LiveFormatDef FormatDef;
            public readonly int Priority;

            public FormatDefinitionNode(LiveFormatDef def, int priority)
            {
                FormatDef = def;
                Priority = priority;
            }
        } 

        // RadixProducer
        // === ======== ==

        private struct RadixProducer
        {
            /// <summary>
            /// Hands out the multipliers that grow a label step from one minimum price move toward
            /// round values: first up to two format-specific factors (myRet1, then myRet2), counted
            /// by myRetCount, and after those the value 10 on every call. myRetPos is the index of
            /// the next factor to return.
            /// </summary>
            private int myRet1;
            private int myRet2;
            private int myRetCount;
            private int myRetPos;
            
            /// <summary>
            /// Decimal formats: the first factor is the smallest power of ten from 10 up to 10^7
            /// that is a multiple of MinimumMove, divided by it; MinimumMove 25 gives 100/25 = 4,
            /// so four steps of 25 moves make a whole power of ten. If no such power exists,
            /// myRetCount stays 0 and only tens are produced.
            /// </summary>
            public RadixProducer( FormatDefinition formatDef )
            {
                myRet1 = 1;
                myRet2 = 1;
                myRetCount = 0;
                myRetPos = 0;
                
                // A minimum move of zero or less is treated as 1, which also keeps the modulo
                // tests below from dividing by zero.
                int min = formatDef.MinimumMove;
                if( min <= 0 )
                    min = 1;
                
                if( formatDef.IsDecimal )
                {
                    int mult = 1;
                    for( int i = 0; i < 7; ++i )
                    {
                        mult *= 10;
                        if( mult % min == 0 )
                        {
                            myRet1 = mult / min;
                            myRetCount = 1;
                            return;
                        }
                    }
                    
                    return;
                }
                
                // Fractional formats use the denominators themselves as factors, secondary first;
                // PrimaryDenominator 32 with SecondaryDenominator 2 yields 2, then 32, then tens.
                if( formatDef.SecondaryDenominator != 1 )
                {
                    myRet1 = formatDef.SecondaryDenominator;
                    myRet2 = formatDef.PrimaryDenominator;
                    myRetCount = 2;
                }
                else
                {
                    myRet1 = formatDef.PrimaryDenominator;
                    myRetCount = 1;
                }
                
                // With a minimum move above one, the first factor is divided by it when it divides
                // evenly. Otherwise two factors are merged into their product and scaled by powers
                // of ten, up to seven tries, until the minimum move divides it; if none does, the
                // product is kept as the single factor.
                if( min != 1 )
                {
                    if( myRet1 % min == 0 )
                    {
                        myRet1 /= min;
                        return;
                    }
                    
                    if( myRetCount == 2 )
                    {
                        myRet1 *= myRet2;
                        myRetCount = 1;
                        int mult = myRet1;
                        for( int i = 0; i < 7; ++i )
                        {
                            if( mult % min == 0 )
                            {
                                myRet1 = mult / min;
                                return;
                            }
                            mult *= 10;
                        }
                    }
                }
            }
            
            /// <summary>
            /// Each call advances myRetPos, so the sequence is consumed once; because the struct
            /// lives in a local of each step computation, every computation starts again from the
            /// first factor.
            /// </summary>
            public int GetNext()
            {
                int res = myRetPos++;
                
                if( res >= myRetCount )
                    return 10;
                
                switch( res )
                {
                    case 0:
                        return myRet1;
                    case 1:
                        return myRet2;
                    default:
                        // Not reached while myRetCount is at most 2, since positions at or past
                        // myRetCount return 10 above.
                        Debug.Assert( false );
                        return 10;
                }
            }
        }
        
        // -- ------------------,
        // Ctor.
        // ---- 

        public ValueScale( ComponentHost host, LayerGroup layerGroup, ChartColors chartColors ) 
        : base( host, chartColors ) 
        {
            Param.Check( layerGroup != null );
            
            // Starts in autoscale with a linear type; the 1..100 fixed range only matters once
            // SetRange turns autoscale off.
            myRange          = new DoubleRange( 1, 100 );
            myAutoscale      = true;
            myIsScaleLocked  = false;
            myType           = ValueScaleType.Linear;
            ConnectToLayerGroup( layerGroup );
            
            // The local reference to the fallback definition is released right after registration;
            // OnDisposed later unsubscribes and decrements every definition still held in
            // myPriorityNodes.
            LiveFormatDef def = new SimpleLiveFormatDef( FormatDefinition.Create( 2, 1, 1 ), StatusCode.Ok );
            AddFormatDefinition( def, VisualObjectPriority.Lowest );
            def.DecrementRefCount();
            
            // Bind is paired with Unbind in OnDisposed; the ListensTo attribute on
            // OnPriorityNodesChanged names the myPriorityNodes field and its TopObjectChanged
            // event.
            EventBinder.Bind( this, typeof( ValueScale ) );
            
            TabStop          = true;
        }

        /// <summary>
        /// Builds a scale from a saved element without a layer group: myLayerGroup stays null until
        /// ConnectToOutsideWorld or ConnectToLayerGroup is called, so Type, SetRange, SetAutoscale,
        /// Render and the lock methods must wait for that call.
        /// </summary>
        public ValueScale( ChartColors chartColors, RenderingContext renderingContext, XmlReader reader, IdToObjectMap sharedObjects ) 
        : base( renderingContext.CreateNewComponentHost(), chartColors ) 
        {
            Param.NotNull( chartColors, renderingContext, reader, sharedObjects );
            
            LiveFormatDef def = new SimpleLiveFormatDef( FormatDefinition.Create( 2, 1, 1 ), StatusCode.Ok );
            AddFormatDefinition( def, VisualObjectPriority.Lowest );
            def.DecrementRefCount();
            
            using( XmlReadBlock block = new XmlReadBlock( reader, XmlElementName ) )
            {
                // Versions 1 through CurVer are accepted; elements are read in the order Save
                // writes them: AutoScale, Log from version 3, then Min, Max and, from version 2,
                // ScaleLocked, the last three only for a fixed range.
                int version = int.Parse( block.GetAttribute("Version"), CultureInfo.InvariantCulture );
                Param.Check( 1 <= version && version <= CurVer, "Cannot read this version of the document" );
                
                myAutoscale = XmlUtils.ReadBoolElement( reader, "AutoScale" );
                
                if( version <= 2 )
                {
                    myType = ValueScaleType.Linear;
                }
                else
                {
                    bool isLog = XmlUtils.ReadBoolElement( reader, "Log" );
                    myType = isLog ? ValueScaleType.Logarithmic : ValueScaleType.Linear;
                }

                if( !myAutoscale )
                {
                    double min = XmlUtils.ReadDoubleElement( reader, "Min" );
                    double max = XmlUtils.ReadDoubleElement( reader, "Max" );
                    myRange = new DoubleRange( min, max );

                    if( version >= 2 )
                        myIsScaleLocked = XmlUtils.ReadBoolElement( reader, "ScaleLocked" );
                    else
                        myIsScaleLocked = false;
                }
            }

            // A fixed range survives loading only when it was locked; an unlocked one turns back
            // into autoscale, and myRange keeps the values read but autoscale takes precedence
            // over it.
            if( !myIsScaleLocked )
                myAutoscale = true;
            
            EventBinder.Bind( this, typeof( ValueScale ) );
            
            TabStop = true;
        }
        
        /// <summary>
        /// Always writes the current version with the Log flag, so a reloaded file takes the
        /// version 3 path; Min, Max and ScaleLocked appear only for a fixed range, matching the
        /// reader.
        /// </summary>
        public void Save( XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager )
        {
            using( XmlWriteBlock block = new XmlWriteBlock( writer, XmlElementName ) )
            {
                writer.WriteAttributeString( "Version", CurVer.ToString( CultureInfo.InvariantCulture ) );
                XmlUtils.WriteBoolElement( writer, "AutoScale", myAutoscale );
                XmlUtils.WriteBoolElement( writer, "Log", myType == ValueScaleType.Logarithmic );
                if( !myAutoscale )
                {
                    XmlUtils.WriteDoubleElement( writer, "Min", myRange.From );
                    XmlUtils.WriteDoubleElement( writer, "Max", myRange.To );
                    XmlUtils.WriteBoolElement( writer, "ScaleLocked", myIsScaleLocked );
                }
            }
        }

        public ValueScaleType Type
        {
            get
            {
                return myType;
            }
            set
            {
                // Setting the same type is a no-op; a change repaints, tells the layer group its
                // data changed, and drops the cached range because CorrectRange defaults and step
                // choice depend on the type. Needs a connected layer group.
                if( myType == value )
                    return;

                myType = value;
                Invalidate();
                myLayerGroup.OnDataChanged();
                myCachedRangeIsValid = false;
            }
        }

        public bool IsLinear
        {
            get
            {
                return myType == ValueScaleType.Linear;
            }
        }

        public bool IsLogarithmic
        {
            get
            {
                return myType == ValueScaleType.Logarithmic;
            }
        }
        
        // -- ------------------,
        // Connection to the outside world.
        // ---- 

        public void DisconnectFromLayerGroup()
        {
            // Requires a connected group; removal works with fresh delegate instances because
            // delegates compare equal by target and method. OnDisposed checks for null before
            // calling.
            myLayerGroup.SizeChanged -= new EventHandler( OnLayerGroupSizeChanged );
            myLayerGroup.LayerGroupDataChanged -= new VoidFunction( OnLayerGroupDataChanged );
            myLayerGroup = null;
        }
        
        public void DisconnectFromOutsideWorld()
        {
            // Detaches group events, then drops the colors; the reverse of ConnectToOutsideWorld.
            DisconnectFromLayerGroup();
            ChartColors = null;
        }

        public void ConnectToLayerGroup( LayerGroup layerGroup )
        {
            // Stores and subscribes without detaching from any group stored before, so
            // DisconnectFromLayerGroup comes first when moving the scale to another group.
            myLayerGroup = layerGroup;
            myLayerGroup.SizeChanged += new EventHandler( OnLayerGroupSizeChanged );
            myLayerGroup.LayerGroupDataChanged += new VoidFunction( OnLayerGroupDataChanged );
        }

        private void OnLayerGroupDataChanged()
        {
            // New data may change the autoscaled range, so the cached one is dropped before
            // repainting.
            myCachedRangeIsValid = false;
            Invalidate();
        }

        public override void OnSizeChanged( EventArgs args )
        {
            base.OnSizeChanged( args );
            // Label rows depend on the client height, so a resize repaints after the base
            // handling.
            Invalidate();
        }
        
        // -- ------------------,
        // Event handling.
        // ---- 

        public event ValueScaleGenerationModificationRequestedHandler ValueScaleGenerationModificationRequested;
        
        public void OnValueScaleGenerationModificationRequested()
        {
            // Raises the event with this scale as argument only when there is a subscriber.
            if( ValueScaleGenerationModificationRequested != null )
                ValueScaleGenerationModificationRequested( this );
        }
        
        // -- ------------------,
        // Other overrides.
        // ---- 

        public void ConnectToOutsideWorld( LayerGroup layerGroup, ChartColors chartColors )
        {
            // Pairs with DisconnectFromOutsideWorld; required after the XML constructor before the
            // scale is used with a group.
            ConnectToLayerGroup( layerGroup );
            ChartColors = chartColors;
        }

        public override bool NeedsSelectionRectangle
        {
            get
            {
                // The selection rectangle shows only while the group's selection manager has this
                // scale selected, which OnGotFocus arranges.
                return myLayerGroup.SelectionManager.SelectedObject == this;
            }
        }
        
        public override bool NeedsFocusRectangle
        {
            get
            {
                return false;
            }
        }

        // -- ------------------,
        // Event handling.
        // ---- 

        public void OnLayerGroupSizeChanged( object sender, EventArgs args )
        {
            // Group resizes change the margins and heights used by the pixel mapping, so the scale
            // repaints.
            Invalidate();
        }
        
        public override void OnDisposed()
        {
            // Dispose order: detach from the group if still connected, unbind attribute listeners,
            // release every registered format definition, then dispose the base; myAmIDisposed is
            // set last and makes later format definition and ornament calls return early.
            if( myLayerGroup != null )
                DisconnectFromLayerGroup();

            EventBinder.Unbind( this, typeof( ValueScale ) );
            foreach( LiveFormatDef formatDef in myPriorityNodes.GetContainedObjects() )
            {
                formatDef.FormatDefChanged -= new FormatDefChanged( OnFormatDefChangedEvent );
                formatDef.DecrementRefCount();
            }
            myPriorityNodes.Clear();
            
            base.OnDisposed();
            
            myAmIDisposed = true;
        }
        
        public int GetOptimalWidth( Graphics g )
        {
            // Width of a sample label string in the current font plus two pixels of margin.
            SizeF size = g.MeasureString( "555555'55", Font );
            int val = size.ToSize().Width;
            return val + 2;
        }
        
        public void LockScale( Graphics g, RenderingContext context )
        {
            // Locking applies only in autoscale: it freezes the corrected visible data range for
            // this rendering context, and GetValueScaleRenderingContext prefers that entry over
            // the cache and over fresh data. RangeSet reports it as a fixed range.
            if( !myAutoscale )
                return;
            
            DoubleRange range = CorrectRange( GetVisibleDataRange( g, context ), myType );
            myScalingLocks[ context ] = range;
            
            if( RangeSet != null )
                RangeSet( false, range.From, range.To );

            myLayerGroup.OnDataChanged();
        }
        
        public void UnlockScale( RenderingContext context )
        {
            // No-op unless autoscaling with a lock stored for this context; after removal RangeSet
            // reports autoscale again.
            if( !myAutoscale )
                return;
            
            if( !myScalingLocks.Contains( context ) )
                return;
            
            myScalingLocks.Remove( context );
            myLayerGroup.OnDataChanged();
            
            if( RangeSet != null )
                RangeSet( true, double.NaN, double.NaN );
        }
        
        public ValueScaleRenderingContext GetValueScaleRenderingContext( Graphics g, RenderingContext context )
        {
            float topMargin, bottomMargin;

            // Range precedence: the fixed myRange when autoscale is off, otherwise a per-context
            // lock, then the cached range, then a fresh scan of visible data; the Hashtable
            // indexer yields null for a context with no lock.
            myLayerGroup.GetMargins( g, context, out topMargin, out bottomMargin );
            
            DoubleRange range;
            if( myAutoscale )
            {
                if( myScalingLocks[ context ] != null )
                    range = (DoubleRange)myScalingLocks[ context ];
                else if( myCachedRangeIsValid )
                    range = myCachedRange;
                else
                    range = GetVisibleDataRange( g, context );
            }
            else
            {
                range = myRange;
            }

            // Whatever its source, the corrected range is cached; the cache is one value shared by
            // all rendering contexts and is dropped only by data, type, range or format changes.
            range = CorrectRange( range, myType );
            Size clientSize = context.GetClientSize( this );
            
            myCachedRangeIsValid = true;
            myCachedRange = range;
            
            return new ValueScaleRenderingContext( context, clientSize, topMargin, bottomMargin, range.From, range.To );
        }
        
        /// <summary>
        /// Makes a range drawable. An undefined lower end gives a default of 0..100 linear or
        /// 1..100 logarithmic. Equal ends widen by ten percent each way: 50..50 becomes 45..55,
        /// -50..-50 becomes -55..-45, and 0..0 becomes -50..50.
        /// </summary>
        private static DoubleRange CorrectRange( DoubleRange range, ValueScaleType type )
        {
            if( Value.IsUndefined( range.From ) )
            {
                switch( type )
                {
                case ValueScaleType.Linear:
                    return new DoubleRange( 0, 100 );
                case ValueScaleType.Logarithmic:
                    return new DoubleRange( 1, 100 );
                default:
                    Debug.Assert( false );
                    break;
                }
            }
            
            if( range.From == range.To )
            {
                if( range.From > 0 )
                    range = new DoubleRange( range.From * 0.9, range.To * 1.1 );
                else if( range.From < 0 )
                    range = new DoubleRange( range.From * 1.1, range.To * 0.9 );
                else
                    range = new DoubleRange( -50, 50 );
            }
            
            // The two values are too close.
            if( Math.Abs( range.From - range.To ) < 1e-05 )
            {
                // Ends closer than 1e-5 are spread to a width of exactly 1e-5 around their middle:
                // 2.000001..2.000003 has middle 2.000002 and becomes 1.999997..2.000007.
                double middle = ( range.From + range.To ) / 2;
                range = new DoubleRange( middle - 5e-06, middle + 5e-06 );
            }
            
            return range;
        }

        public ValueScalePos GetPos( RenderingContext context )
        {
            // A scale whose left edge lies left of the group's left edge counts as left of it; any
            // other placement, including equal X, counts as right.
            Rectangle myRect    = context.GetAbsolutePosition( this );
            Rectangle groupRect = context.GetAbsolutePosition( myLayerGroup );
            
            if( myRect.X < groupRect.X )
                return ValueScalePos.LeftOfLayerGroup;
            else
                return ValueScalePos.RightOfLayerGroup;
        }
        
        /// <summary>
        /// Painting order is background, lock icon, labels, ornaments, then the active tool's hook,
        /// so later items draw over earlier ones.
        /// </summary>
        public override void Render( Graphics g, RenderingContext context )
        {
            // Paint background.
            ChartColors.BackgroundPainter.PaintBackground( g, this, context );
            
            // Get contexts.
            ValueScaleRenderingContext localContext   = GetValueScaleRenderingContext( g, context );
            ValueScalePos              distanceToGroup = GetPos( context );
            
            // Left-side scales put the lock icon at x=2; right-side scales right-align it three
            // pixels from their right edge.
            if( myIsScaleLocked )
            {
                if( distanceToGroup == ValueScalePos.LeftOfLayerGroup )
                    g.DrawImageUnscaled( ourLockIcon, 2, 2 );
                else
                    g.DrawImageUnscaled( ourLockIcon, localContext.ClientSize.Width - 3 - ourLockIcon.Width, 2 );
            }
            
            // Get range.
            ValueScaleRange   range = ComputeDisplayedPrices( g, localContext );
            
            // Get constants.
            float        height     = g.MeasureString( "H", Font ).ToSize().Height;
            // Labels are formatted with the top-priority definition; the far-aligned StringFormat
            // is used only for left-side scales so their labels end two pixels before the right
            // edge, while right-side labels start at x=3.
            FormatDefinition format     = GetFormatDef();
            StringFormat stringFormat = new StringFormat();
            stringFormat.Alignment = StringAlignment.Far;
            
            // Only the scale of the group's top layer draws in the full foreground color; other
            // scales use a foreground/background mix, and forced black-and-white output overrides
            // both.
            bool isTopValueScale = myLayerGroup.TopLayer.ValueScale == this;
            Color color = context.IsForcedBW ? Color.Black : (
                          isTopValueScale ? ChartColors.Foreground : MixColors.Mix( ChartColors.Foreground, ChartColors.Background, 60 )                    );
            // NaN before the first label, so the first distance test below compares against NaN,
            // is false, and the first label is never skipped.
            float yOfPreviousValue = float.NaN;
            
            // Render lines and formatted values.
            using( Brush brush = new SolidBrush( color ) )
            for( double val = range.From; val < range.To; val += range.Step )
            {
                // Labels run from range.From up to but excluding range.To in range.Step
                // increments; each is centered on its row by moving up half the measured text
                // height.
                float y = ValueToY( val, localContext );
                
                // On logarithmic scales equal value steps crowd together toward the top, so a
                // label closer than one font height to the previous one is skipped.
                if( IsLogarithmic && yOfPreviousValue != float.NaN && 
                    Math.Abs( y - yOfPreviousValue ) < Font.Height )
                    continue;
                
                // A failure formatting or drawing one value is swallowed so the remaining labels
                // still paint.
                try
                {
                    if( distanceToGroup == ValueScalePos.RightOfLayerGroup )
                        g.DrawString( format.Format( val ), Font, brush, 3, y - height / 2 );
                    else
                        g.DrawString( format.Format( val ), Font, brush, localContext.ClientSize.Width - 2, y - height / 2, stringFormat );
                }
                catch( Exception ) {}
                
                // Set only for labels that were not skipped, so the spacing test measures from the
                // last label kept.
                yOfPreviousValue = y;
            }

            // Draw ornaments.
            foreach( Layer l in myLayerGroup.Layers )
            if( l.ValueScale == this )
            foreach( VisualObject visObj in l.VisualObjects )
            foreach( OwnerAndOrnamentPair pair in myOrnaments )
            if( pair.Owner == visObj )
            {
                // Ornaments draw in layer and visual object order, and only those whose owner
                // belongs to a layer on this scale; a failing ornament is skipped without stopping
                // the rest.
                try
                {
                    pair.Ornament.Render( this, g, context, localContext );
                }
                catch( Exception ) {}
            }
            
            // The active tool paints last, over labels and ornaments, with the same local context
            // used for the value mapping.
            if( myLayerGroup.ChartContext.ActiveTool() != null )
                myLayerGroup.ChartContext.ActiveTool().PaintHook( this, g, context, localContext );
        }

        public void UpdateWithDependants()
        {
            Update();
            myLayerGroup.Update();
        }
        
        // -- ------------------,
        // Interaction with client.
        // ---- 

        public IList Layers
        {
            get
            {
                // Returns the live list, not a copy; changes go through AddLayer and RemoveLayer,
                // which reject nulls and duplicates.
                return myLayers;
            }
        }

        internal void AddLayer( Layer l )
        {
            Param.Check( l != null );
            // A layer may be added once; removing one that is not present fails the check in
            // RemoveLayer.
            Param.Check( !myLayers.Contains( l ) );
            myLayers.Add( l );
        }

        internal void RemoveLayer( Layer l )
        {
            Param.Check( l != null );
            Param.Check( myLayers.Contains( l ) );
            myLayers.Remove( l );
        }

        public FormatDefinition GetFormatDef()
        {
            // The definition with the highest priority in myPriorityNodes drives label text and
            // step size; FormatDef below is the same lookup as a property.
            LiveFormatDef def = (LiveFormatDef)myPriorityNodes.TopObject;
            return def.FormatDef;
        }

        public FormatDefinition FormatDef
        {
            get
            {
                LiveFormatDef def = (LiveFormatDef)myPriorityNodes.TopObject;
                return def.FormatDef;
            }
        }

        internal void AddFormatDefinition( LiveFormatDef def, VisualObjectPriority priority )
        {
            // After disposal registrations are ignored. Each registration subscribes to the
            // definition's change event; RemoveFormatDefinition needs the same definition and
            // priority to undo it.
            if( myAmIDisposed )
                return;
            myPriorityNodes.Add( def, priority );
            def.FormatDefChanged += new FormatDefChanged( OnFormatDefChangedEvent );
        }

        internal void RemoveFormatDefinition( LiveFormatDef def, VisualObjectPriority priority )
        {
            if( myAmIDisposed )
                return;
            def.FormatDefChanged -= new FormatDefChanged( OnFormatDefChangedEvent );
            myPriorityNodes.Remove( def, priority );
        }
        
        [ListensTo( "myPriorityNodes", "TopObjectChanged" )]
        public void OnPriorityNodesChanged()
        {
            // A new top definition changes label text and step, so the scale repaints.
            Invalidate();
        }

        public override void OnGotFocus( EventArgs e )
        {
            base.OnGotFocus( e );
            // Taking focus selects this scale in the layer group, which turns on its selection
            // rectangle.
            myLayerGroup.SelectionManager.SelectedObject = this;
        }
        
        // MessageBoard callback.
        
        public void OnFormatDefChangedEvent( LiveFormatDef d )
        {
            try
            { // To shield agains errors caused by unsynchornized evaluation.
                // Changes from definitions that are not on top do not affect labels and are
                // ignored; myLayerGroup may be null here when the scale was read from XML and not
                // yet connected.
                if( d != myPriorityNodes.TopObject )
                    return;
                
                Invalidate();
                if( myLayerGroup != null )
                    myLayerGroup.OnDataChanged();
                myCachedRangeIsValid = false;
            }
            catch( Exception ) {}
        }
        
        // -- ------------------,
        // Algorithmic hearth.
        // ---- 

        private ValueScaleRange ComputeDisplayedPrices( int fontHeight, int topMargin, int bottomMargin, double min, double max, int windowHeight, FormatDefinition formatDef )
        {
            // Any type other than logarithmic, including unknown values, gets the linear step
            // computation.
            ValueScaleType type = myType;
            switch( type )
            {
                case ValueScaleType.Logarithmic:
                    return ComputeDisplayedPricesLog( fontHeight, topMargin, bottomMargin, min, max, windowHeight, formatDef );
                case ValueScaleType.Linear:
                default:
                    return ComputeDisplayedPricesLin( fontHeight, topMargin, bottomMargin, min, max, windowHeight, formatDef );
            }
        }
        
        /// <summary>
        /// Chooses the label step for a logarithmic scale whose ends share a sign. Starting from
        /// one minimum price move, the step grows by RadixProducer factors until the pixel gap
        /// between top and top minus step, measured on the log scale, reaches a font height and the
        /// step is at least minPixInc.
        /// </summary>
        private ValueScaleRange ComputeDisplayedPricesLog( int fontHeight, int topMargin, int bottomMargin, double min, double max, int windowHeight, FormatDefinition formatDef )
        {
            int height         = windowHeight - topMargin - bottomMargin;

            // One pixel or less of usable height yields 0..0 with step 1, for which Render draws
            // no labels.
            if( height <= 1 )
                return new ValueScaleRange( 0, 0, 1 );

            // A range that touches or crosses zero cannot sit on one log axis and goes to the
            // split mode.
            if( min * max <= 0 )
                return ComputeDisplayedPricesLogMixedMode( fontHeight, topMargin, bottomMargin, min, max, windowHeight, formatDef );

            // For an all-negative range the magnitudes are used, so bottom and top are positive
            // for the logarithms below.
            double bottom = max > 0 ? min : -max;
            double top    = max > 0 ? max : -min;
            double delta  = top - bottom;
            
            // Compute the step to simplify computations. 
            double minStep   = ( formatDef.IsDecimal ? Math.Pow(10, formatDef.NumDecimals) : formatDef.PrimaryDenominator * formatDef.SecondaryDenominator ) / formatDef.MinimumMove;
            RadixProducer rad       = new RadixProducer( formatDef );
            // minStep is the number of minimum moves per unit, so step starts at one minimum move:
            // two decimals with MinimumMove 1 give 100 and a step of 0.01; denominators 32 and 1
            // with MinimumMove 1 give a step of 1/32.
            double step      = 1 / minStep;
            
            // height / fontHeight is integer division, the count of whole label slots; minPixInc
            // is the step needed to spread delta over that many slots.
            double minPixInc = delta / (height / fontHeight);
            
            // Increase the step.
            if( (height - 1) * (Math.Log(top) - Math.Log( top - step )) / (Math.Log(top) - Math.Log(bottom)) < fontHeight
                || step < minPixInc )
            {
                // Set when the last applied factor was even; only then is a 2.5 multiple tried in
                // the final tens decision.
                bool endsWithExactly5 = false;
                
                // Compute new step.
                for( ; ; )
                {
                    // The loop ends through the fit checks below or when step times the next
                    // factor would exceed delta; otherwise the factor is applied in full and the
                    // search continues.
                    int mult   = rad.GetNext();
                    // When the next factor alone would give enough space, a smaller multiple is
                    // looked for: for a 10 it tries 2, then 2.5, then 5 before taking 10; for
                    // other factors it applies their twos one at a time, stops at the first that
                    // fits, and otherwise applies the remaining odd part.
                    if( (height - 1) * (Math.Log(top) - Math.Log( top - step * mult )) / (Math.Log(top) - Math.Log(bottom)) >= fontHeight
                        && step >= minPixInc )
                    {
                        if( mult == 10 )
                        {
                            // Not enough space for 1 at any fractional place.
                            if( (height - 1) * (Math.Log(top) - Math.Log( top - step * 2 )) / (Math.Log(top) - Math.Log(bottom)) >= fontHeight )
                            {
                                step *= 2;
                                break;
                            }
                            
                            // Not enough space for two.
                            if( endsWithExactly5 &&
                                (height - 1) * (Math.Log(top) - Math.Log( top - step * 2.5 )) / (Math.Log(top) - Math.Log(bottom)) >= fontHeight )
                            {
                                step *= 2.5;
                                break;
                            }
                            
                            if( (height - 1) * (Math.Log(top) - Math.Log( top - step * 5 )) / (Math.Log(top) - Math.Log(bottom)) >= fontHeight )
                            {
                                step *= 5;
                                break;
                            }
                            
                            step *= 10;
                            break;
                        }

                        int rem      = mult;
                        bool exitNow = false;
                        while( ( rem & 1 ) == 0 )
                        {
                            step *= 2;
                            rem >>= 1;
                            if( (height - 1) * (Math.Log(top) - Math.Log( top - step )) / (Math.Log(top) - Math.Log(bottom)) >= fontHeight )
                            {
                                // Enough space for the power, exit with this step.
                                exitNow = true;
                                break;
                            }
                        }

                        if( exitNow )
                            break;

                        step *= rem;
                        break;
                    }

                    // The step would exceed the whole range.
                    if( step * mult > delta )
                        break;

                    step *= mult;
                    endsWithExactly5 = ( mult & 1 ) == 0;
                }
            }
            
            // Goodbye to our hopes to guarantee font.Height distance.

            // Translate the range.
            double newMin = min - Math.IEEERemainder( min, step );
            // IEEERemainder rounds to the nearest multiple rather than down: with step 1, min 3.7
            // gives newMin 4, and max 12.2 gives 12 plus one step, newMax 13.
            double newMax = max + step - Math.IEEERemainder( max, step );
            
            // Cannot have positive small remainder, because an upper bound excludes it.
            if( newMin < min && newMin * min <= 0 )
                newMin += step;

            // A rounded end that lands on zero or the opposite sign cannot be shown on a log
            // scale, so it moves one step back toward the data; the lower end only when it fell
            // below min, the upper end only when it rose above max.
            if( newMax > max && newMax * max <= 0 )
                newMax -= step;
            
            // While the step is more than a fiftieth of the top label, further labels are appended
            // above newMax as long as they keep max's sign and ValueToYLog maps them to a
            // non-negative row.
            while( step > newMax / 50 )
            {
                double toRender = newMax + step;
                
                // Stop adding if we cross the zero line.
                if( toRender * max <= 0 )
                    break;

                // Value toRender is not renderrable, because beyond the visible range.
                float remainderHeight = ValueToYLog( toRender, min, max, windowHeight, topMargin, bottomMargin );
                if( remainderHeight < 0 )
                    break;
                
                newMax = toRender;
            }
            
            return new ValueScaleRange( newMin, newMax, step );
        }
        
        /// <summary>
        /// Picks a step for a logarithmic range that reaches or crosses zero. The height is split
        /// at a zero line: rows above show positives from max down to zeroVal, rows below show
        /// negatives from -zeroVal down to min, and values between sit on the line.
        /// ValueToYLogMixedMode and YToValueLogMixedMode repeat the same split, so the three must
        /// stay consistent.
        /// </summary>
        private ValueScaleRange ComputeDisplayedPricesLogMixedMode( int fontHeight, int topMargin, int bottomMargin, double min, double max, int windowHeight, FormatDefinition formatDef )
        {
            // Algorithm.
            // 
            // Mathematically:
            // positive distances:   ( posRange / pixHeigth ) * ln( max / val ) = ( posRange.Step / fontHeight )
            // negative distances:   ( -negRange / pixHeigth ) * ln( val / min ) = ( -negRange.Step / fontHeight )
            // 
            // positive:    ln( max / val ) = ( posRange.Step / fontHeight ) / ( posRange / pixHeigth ) = posRange.Step * pixHeigth / ( posRange * fontHeight )
            //              max / val = exp ( posRange.Step * pixHeigth / ( posRange * fontHeight ) )
            //              val = max / exp ( posRange.Step * pixHeigth / ( posRange * fontHeight ) )
            //
            // negative:    ln( val / min ) = ( negRange.Step / fontHeight ) / ( negRange / pixHeigth ) = negRange.Step * pixHeigth / ( negRange * fontHeight )
            //              val / min = exp ( negRange.Step * pixHeigth / ( negRange * fontHeight ) )
            //              val = min * exp( negRange.Step * pixHeigth / ( negRange * fontHeight ) )            
            
            int height         = windowHeight - topMargin - bottomMargin;
            // Fewer than five usable rows gives the empty 0..0 range.
            if( height < 5 )
                return new ValueScaleRange( 0, 0, 1 );
            
            // Find the level of zero line. -1 == at the bottom, 0 == first pixel after.
            double lineF = ( ( height - 2 ) * max - min ) / ( max - min );
            int    line  = (int)System.Math.Round( lineF );
            if( line < 2 )
                line = 2;
            
            // Compute correct max for later computations.
            int numNeg    = height - line - 1;
            int numPos    = line - 1;
            int numLast   = numNeg - 1;
            // zeroVal is the magnitude where the two log segments meet; in the example it comes
            // out near 57 and is then capped at a tenth of max (30) and a tenth of -min (10),
            // giving 10, so each side spans at least a factor of ten.
            double zeroVal    = Math.Exp( ( numPos * Math.Log(-min) - numLast * Math.Log(max) ) / ( line - numNeg ) );
            
            // A NaN result falls back to max before the caps apply.
            if( double.IsNaN( zeroVal ) )
                zeroVal = max;
            // The scale has to fit on screen.
            if( zeroVal > max / 10 )
                zeroVal = max / 10;
            if( zeroVal > -min / 10 )
                zeroVal = -min / 10;
            
            // Compute the correct range.
            double step;
            // The step comes from the larger side: the positive part from zeroVal to max with the
            // negative rows and a font height taken off the bottom, or else the negative part from
            // min to -zeroVal with the positive rows and a font height taken off the top; that
            // part has one sign, so ComputeDisplayedPricesLog handles it normally.
            if( max > -min )
            {
                ValueScaleRange better = ComputeDisplayedPricesLog( fontHeight, topMargin, bottomMargin + fontHeight, zeroVal, max, windowHeight - numNeg - 1, formatDef );
                step = better.Step;
            }
            else
            {
                ValueScaleRange better = ComputeDisplayedPricesLog( fontHeight, topMargin + fontHeight, bottomMargin, min, -zeroVal, windowHeight - line - 1, formatDef );
                step = better.Step;
            }
            
            // Translate the range.
            double newMin = min - Math.IEEERemainder( min, step );
            // The same rounding and upward extension as in ComputeDisplayedPricesLog follow,
            // applied to the full mixed range.
            double newMax = max + step - Math.IEEERemainder( max, step );
            
            // Cannot have positive small remainder, because an upper bound excludes it.
            if( newMin < min && newMin * min <= 0 )
                newMin += step;

            if( newMax > max && newMax * max <= 0 )
                newMax -= step;
            
            while( step > newMax / 50 )
            {
                double toRender = newMax + step;
                
                // Stop adding if we cross the zero line.
                if( toRender * max <= 0 )
                    break;

                // Value toRender is not renderrable, because beyond the visible range.
                float remainderHeight = ValueToYLog( toRender, min, max, windowHeight, topMargin, bottomMargin );
                if( remainderHeight < 0 )
                    break;
                
                newMax = toRender;
            }
            
            return new ValueScaleRange( newMin, newMax, step );
        }
        
        /// <summary>
        /// Linear step choice: the same factor search as the logarithmic version, but the pixel gap
        /// of a step is simply step * height / delta and there is no stop at the whole span.
        /// </summary>
        private ValueScaleRange ComputeDisplayedPricesLin( int fontHeight, int topMargin, int bottomMargin, double min, double max, int windowHeight, FormatDefinition formatDef )
        {
            int height         = windowHeight - topMargin - bottomMargin;
            
            if( height <= 1 )
                return new ValueScaleRange( 0, 0, 1 );
            
            double delta  = max - min;
            double minStep   = ( formatDef.IsDecimal ? Math.Pow(10, formatDef.NumDecimals) : formatDef.PrimaryDenominator * formatDef.SecondaryDenominator ) / formatDef.MinimumMove;

            // Compute the step to simplify computations. 
            RadixProducer rad    = new RadixProducer( formatDef );
            double  step   = 1 / minStep;
            
            // Quick exit if minimum possible distance is already satisfying.
            if( (double)step * height / delta < fontHeight )
            {
                // Example: height 200, font 13, range 0..10, two decimals with MinimumMove 1. Step
                // 0.01 gives 0.2 pixels; factor 10 gives 2 pixels and is applied; the next 10
                // would give 20, so 2 (4 px), 2.5 (5 px) and 5 (10 px) are tried and fail, and the
                // step ends at 1, or 20 pixels per label.
                bool endsWithExactly5 = false;
                
                // Compute new step.
                for( ; ; )
                {
                    int mult = rad.GetNext();
                    if( (double)step * mult * height / delta >= fontHeight )
                    {
                        if( mult == 10 )
                        {
                            // Not enough space for 1 at any fractional place.
                            if( (double)step * 2 * height / delta >= fontHeight )
                            {
                                step *= 2;
                                break;
                            }
                            
                            // Not enough space for two.
                            if( endsWithExactly5 && (double)step * 2.5 * height / delta >= fontHeight )
                            {
                                step *= 2.5;
                                break;
                            }
                            
                            if( (double)step * 5 * height / delta >= fontHeight )
                            {
                                step *= 5;
                                break;
                            }
                            
                            step *= 10;
                            break;
                        }
                        
                        int rem      = mult;
                        bool exitNow = false;
                        // Same factor-of-two refinement as in the logarithmic search.
                        while( ( rem & 1 ) == 0 )
                        {
                            step *= 2;
                            rem >>= 1;
                            if( (double)step * height / delta >= fontHeight )
                            {
                                // Enough space for the power, exit with this step.
                                exitNow = true;
                                break;
                            }
                        }

                        // Not enough space for the power, continue with this step.
                        if( exitNow )
                            break;

                        step *= rem;
                        break;
                    }

                    // Not enough space for twice the step, so continue exploring.
                    step *= mult;
                    endsWithExactly5 = ( mult & 1 ) == 0;
                }
            }
            
            // Goodbye to our hopes to guarantee font.Height distance.
            
            // Compute the range.
            double lowerBound = min - bottomMargin * delta / height;
            // Both bounds extend past min and max by the value span the margins cover, so labels
            // reach into the margins; min 0, max 10, height 200 and margins of 20 extend to -1 and
            // 11.
            double upperBound = max +  topMargin * delta / height;
            
            // Find a rounded lower bound.
            double newMin     = lowerBound - Math.IEEERemainder( lowerBound, step );
            // Both ends snap to the nearest multiple of step; newMax adds one step, and since
            // Render stops before newMax the highest label is that nearest multiple.
            double newMax     = upperBound + step - Math.IEEERemainder( upperBound, step );

            if( newMax <= upperBound )
                newMax += step;
            
            return new ValueScaleRange( newMin, newMax, step );
        }
        
        public ValueScaleRange ComputeDisplayedPrices( Graphics g, ValueScaleRenderingContext context )
        {
            // Font height in whole pixels at the target's vertical DPI; margins are truncated to
            // whole pixels the same way before the step search.
            int fontHeight = (int)Font.GetHeight( g.DpiY );
            return ComputeDisplayedPrices( fontHeight, (int)context.TopMargin, (int)context.BottomMargin, context.MinValue, context.MaxValue,
                                           context.ClientSize.Height, GetFormatDef() );
        }

        /// <summary>
        /// Maps a value to a pixel row for the current type; YToValue is its inverse, and a round
        /// trip lines up only when both get the same context.
        /// </summary>
        public float ValueToY( double val, ValueScaleRenderingContext context )
        {
            Param.Check( context != null );
            
            switch( myType )
            {
                case ValueScaleType.Linear:
                    return ValueToYLin( val, context );
                case ValueScaleType.Logarithmic:
                    return ValueToYLog( val, context );
                default:
                    Debug.Assert( false );
                    return -1;
            }
        }

        private float ValueToYLin( double val, ValueScaleRenderingContext context )
        {
            if( Value.IsUndefined( val ) )
                return float.NaN;

            // One row is taken off so MaxValue lands on TopMargin and MinValue on the last row
            // above the bottom margin. Example: client height 120, margins 10 and 10, range
            // 0..100: height 99, value 25 maps to 10 + 99*75/100 = 84.25, rounded to 84.
            float height = context.ClientSize.Height - context.TopMargin - context.BottomMargin - 1;
            
            // No usable rows gives -1.
            if( height <= 0 )
                return -1;
            
            return (float)Math.Round( context.TopMargin + height * ( context.MaxValue - val ) / 
                                                     ( context.MaxValue - context.MinValue ) );
        }
        
        private float ValueToYLog( double val, double minValue, double maxValue, int height, float topMargin, float bottomMargin )
        {
            if( Value.IsUndefined( val ) )
                return float.NaN;
            
            // A range that touches or crosses zero uses the split mixed-mode mapping.
            if( maxValue * minValue <= 0 )
                return ValueToYLogMixedMode( val, minValue, maxValue, height, topMargin, bottomMargin );
            
            // Example: client height 121, margins 10 and 10, range 1..100: clientHeight 100, and
            // value 10 lies half way in log terms, giving row 60.
            float clientHeight = height - topMargin - bottomMargin - 1;
            
            if( clientHeight <= 0 )
                return -1;

            try
            {
                // Positive values use the log of the value; otherwise magnitudes are used, which
                // keeps an all-negative range ordered with MaxValue, the smallest magnitude, at
                // the top.
                if( val > 0 )
                    return (float)Math.Round( topMargin + clientHeight * 
                                      ( Math.Log( maxValue ) - Math.Log( val ) ) / 
                                        ( Math.Log( maxValue ) - Math.Log( minValue ) ) );
                else
                    return (float)Math.Round( topMargin + clientHeight * 
                                        ( Math.Log( -maxValue ) - Math.Log( -val ) ) / 
                                          ( Math.Log( -maxValue ) - Math.Log( -minValue ) ) );
            }
            catch( Exception )
            {
                // Any exception maps the value to row 0.
                return 0;
            }
        }
        
        private float ValueToYLog( double val, ValueScaleRenderingContext context )
        {
            return ValueToYLog( val, context.MinValue, context.MaxValue, context.ClientSize.Height, context.TopMargin, context.BottomMargin );
        }
        
        /// <summary>
        /// Uses the same zero-line split as ComputeDisplayedPricesLogMixedMode: values above
        /// zeroVal spread over row offsets 0..numPos from TopMargin, values below -zeroVal over
        /// line..line+numLast, and everything between lands on numPos. In the 102-row example, 300
        /// is offset 0, 10 is 74, -10 is 75 and -100 is 100.
        /// </summary>
        private float ValueToYLogMixedMode( double val, double minValue, double maxValue, int height, float topMargin, float bottomMargin )
        {
            float clientHeight = height - topMargin - bottomMargin;
            
            // Fewer than five rows gives -1.
            if( clientHeight < 5 )
                return -1;

            // Find the level of zero line. -1 == at the bottom, 0 == first pixel after.
            double lineF = ( ( clientHeight - 2 ) * maxValue - minValue ) / ( maxValue - minValue );
            int    line  = (int)System.Math.Round( lineF );
            if( line < 2f )
                line = 2;
            
            // Compute correct max for later computations.
            float numNeg    = clientHeight - line - 1;
            float numPos    = line - 1;
            float numLast   = numNeg - 1;
            double zeroVal    = Math.Exp( ( numPos * Math.Log(-minValue) - numLast * Math.Log(maxValue) ) / ( line - numNeg ) );
            
            if( double.IsNaN( zeroVal ) )
                zeroVal = maxValue;
            // The scale has to fit on the screen.
            if( zeroVal > maxValue / 10 )
                zeroVal = maxValue / 10;
            if( zeroVal > -minValue / 10 )
                zeroVal = -minValue / 10;

            if( val > zeroVal )
                return (float)Math.Round( topMargin + numPos *
                                                  Math.Log( maxValue / val ) / 
                                                  Math.Log( maxValue / zeroVal ) );
            else if( val < -zeroVal )
                return (float)Math.Round( topMargin + line + numLast *
                                                  Math.Log( -zeroVal / val ) / 
                                                  Math.Log( -zeroVal / minValue ) );
            else
                return (float)topMargin + numPos;
        }
        
        private float ValueToYLogMixedMode( double val, ValueScaleRenderingContext context )
        {
            return ValueToYLogMixedMode( val, context.MinValue, context.MaxValue, context.ClientSize.Height, context.TopMargin, context.BottomMargin );
        }
        
        /// <summary>
        /// Converts a pixel row back to a value; results match only up to the rounding ValueToY
        /// applies.
        /// </summary>
        public double YToValue( float y, ValueScaleRenderingContext context )
        {
            switch( myType )
            {
                case ValueScaleType.Linear:
                    return YToValueLin( y, context );
                case ValueScaleType.Logarithmic:
                    return YToValueLog( y, context );
                default:
                    Debug.Assert( false );
                    return double.NaN;
            }
        }

        private double YToValueLin( float y, ValueScaleRenderingContext context )
        {
            Param.Check( context != null );
            
            float height = context.ClientSize.Height - context.TopMargin - context.BottomMargin;

            // Fewer than two rows give NaN, since height - 1 would be zero or negative.
            if( height < 2 )
                return double.NaN;
            
            // Inverse of ValueToYLin over the same height - 1 span: in its example row 84 gives
            // 100 - 74*100/99 = 25.25, not 25, because ValueToYLin rounded.
            return context.MaxValue - ( ( y - context.TopMargin ) * ( context.MaxValue - context.MinValue ) / ( height - 1 ) );
        }

        private double YToValueLog( float y, ValueScaleRenderingContext context )
        {
            Param.Check( context != null );
            
            if( context.MaxValue * context.MinValue <= 0 )
                return YToValueLogMixedMode( y, context );
            
            float height = context.ClientSize.Height - context.TopMargin - context.BottomMargin;

            if( height < 2 )
                return double.NaN;
            
            // Inverse of ValueToYLog for one-sign ranges: with client height 121, margins 10 and
            // range 1..100, row 60 gives 100 / e^(50*ln 100/100) = 10.
            return context.MaxValue / Math.Exp( ( y - context.TopMargin ) * Math.Log( context.MaxValue / context.MinValue ) / ( height - 1 ) );
        }
        
        /// <summary>
        /// Inverts ValueToYLogMixedMode with the same zero-line split: offsets up to numPos from
        /// TopMargin give positive values, offsets past numPos+1 give negatives, and anything in
        /// between gives 0.
        /// </summary>
        private double YToValueLogMixedMode( float y, ValueScaleRenderingContext context )
        {
            float height = context.ClientSize.Height - context.TopMargin - context.BottomMargin;
            
            if( height < 5 )
                return double.NaN;

            // Find the level of zero line. -1 == at the bottom, 0 == first pixel after.
            double lineF = ( ( height - 2 ) * context.MaxValue - context.MinValue ) / ( context.MaxValue - context.MinValue );
            int    line  = (int)System.Math.Round( lineF );
            if( line < 2f )
                line = 2;
            
            // Compute correct max for later computations.
            float numNeg    = height - line - 1;
            float numPos    = line - 1;
            float numLast   = numNeg - 1;
            double zeroVal    = Math.Exp( ( numPos * Math.Log(-context.MinValue) - numLast * Math.Log(context.MaxValue) ) / ( line - numNeg ) );
            
            if( double.IsNaN( zeroVal ) )
                zeroVal = context.MaxValue;
            // The scale has to fit on the screen.
            if( zeroVal > context.MaxValue / 10 )
                zeroVal = context.MaxValue / 10;
            if( zeroVal > -context.MinValue / 10 )
                zeroVal = -context.MinValue / 10;

            if( y <= context.TopMargin + numPos )
            {
                return context.MaxValue / Math.Exp( ( y - context.TopMargin ) * Math.Log( context.MaxValue / zeroVal ) / numPos );
            }
            else if( y > context.TopMargin + numPos + 1 )
            {
                // Example from the 102-row split: offset 100 gives -10 / e^(25*ln 0.1/25) = -100.
                return -zeroVal / Math.Exp( ( y - context.TopMargin - line ) * Math.Log( -zeroVal / context.MinValue ) / numLast );
            }
            else
            {
                return 0;
            }
        }
        
        // -- ------------------,
        // Data type.
        // ---- 

        public bool IsLocked
        {
            get
            {
                return myIsScaleLocked;
            }
            set
            {
                // Locking applies to a fixed range only, so setting it during autoscale fails the
                // check; only an actual change repaints.
                Param.Check( !myAutoscale, "Cannot lock scale during autoscale" );
                if( myIsScaleLocked != value )
                {
                    myIsScaleLocked = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Requires defined ends with min &lt;= max; the range is corrected first, so SetRange(5,
        /// 5) stores 4.5..5.5. A call matching the current fixed range does nothing; otherwise
        /// autoscale turns off, the lock flag is kept, the cache is dropped and RangeSet reports
        /// the new fixed range.
        /// </summary>
        public void SetRange( double min, double max )
        {
            Param.Check( Value.IsDefined( min ) && Value.IsDefined( max ) && min <= max );
            DoubleRange correctRange = CorrectRange( new DoubleRange( min, max ), myType );
            
            if( !myAutoscale && myRange.From == correctRange.From && myRange.To == correctRange.To )
                return;
            
            myAutoscale = false;
            myRange     = correctRange;
            
            Invalidate();
            myLayerGroup.OnDataChanged();
            myCachedRangeIsValid = false;
            
            if( RangeSet != null )
                RangeSet( false, correctRange.From, correctRange.To );
        }
        
        /// <summary>
        /// Raised with true and NaN ends when autoscale resumes (SetAutoscale, UnlockScale), and
        /// with false and the ends when a fixed or per-context locked range is set.
        /// </summary>
        public event ValueScaleRangeSet RangeSet;
        
        public void SetAutoscale()
        {
            // Turning autoscale back on also clears the lock flag. Per-context entries in
            // myScalingLocks are left alone, so a context frozen by LockScale keeps its range.
            if( myAutoscale )
                return;
            
            myAutoscale     = true;
            myIsScaleLocked = false;
            
            Invalidate();
            myLayerGroup.OnDataChanged();
            myCachedRangeIsValid = false;
            
            if( RangeSet != null )
                RangeSet( true, double.NaN, double.NaN );
        }

        /// <summary>
        /// Merges each layer's visible range with Value.Min and Value.Max, starting from NaN at
        /// both ends; with no layers the NaN range goes straight to CorrectRange.
        /// </summary>
        public DoubleRange GetVisibleDataRange( Graphics g, RenderingContext context )
        {
            DoubleRange range = new DoubleRange( double.NaN, double.NaN );

            foreach( Layer l in myLayers )
            {
                DoubleRange layerRange = l.GetVisibleDataRange( g, context );

                range.From = Value.Min( range.From, layerRange.From );
                range.To   = Value.Max( range.To,   layerRange.To );
            }
            
            return CorrectRange( range, myType );
        }

        /// <summary>
        /// Read-only: SetRange and SetAutoscale switch between fixed and automatic ranges.
        /// </summary>
        public bool Autoscale
        {
            get
            {
                return myAutoscale;
            }
        }

        public void AddOrnament( ValueScaleOrnament ornament, VisualObject owner )
        {
            // Ignored after disposal. An ornament may be registered only once whatever its owner,
            // and Render draws it only while its owner is a visual object of a layer on this
            // scale.
            if( myAmIDisposed )
                return;
            
            Param.NotNull( ornament, owner );
            foreach( OwnerAndOrnamentPair pair in myOrnaments )
                Param.Check( pair.Ornament != ornament );
            
            Param.Check( !myOrnaments.Contains( ornament ) );
            myOrnaments.Add( new OwnerAndOrnamentPair( ornament, owner ) );
            
            Invalidate();
        }
        
        public void RemoveOrnament( ValueScaleOrnament ornament, VisualObject owner )
        {
            if( myAmIDisposed )
                return;
            
            Param.NotNull( ornament, owner );
            
            // Removes the first entry matching both ornament and owner; a pair that is not
            // registered fails the check instead of being ignored.
            for( int i = 0; i < myOrnaments.Count; ++i )
            {
                OwnerAndOrnamentPair pair = (OwnerAndOrnamentPair)( myOrnaments[i] );
                
                if( pair.Ornament == ornament && pair.Owner == owner )
                {
                    myOrnaments.RemoveAt( i );
                    Invalidate();
                    return;
                }
            }
            
            Param.Check( false, "Matching value scale ornament not found" );
        }
        
        public LayerGroup LayerGroup
        {
            get
            {
                return myLayerGroup;
            }
        }
        
        // Local class.
        
        private class OwnerAndOrnamentPair
        {
            /// <summary>
            /// Owner is compared by reference with each visual object during Render.
            /// </summary>
            public ValueScaleOrnament Ornament;
            public VisualObject Owner;
            
            public OwnerAndOrnamentPair( ValueScaleOrnament ornament, VisualObject owner )
            {
                Ornament = ornament;
                Owner    = owner;
            }
        }

        // -- ------------------,
        // Member variables.
        // ---- 

        // Containing fields.

        private LayerGroup                   myLayerGroup;

        // Solidly owned fields.

        private PriorityNodes               myPriorityNodes = new PriorityNodes();
        /// <summary>
        /// Ranges frozen by LockScale, keyed by rendering context.
        /// </summary>
        private Hashtable                 myScalingLocks  = new Hashtable();
        /// <summary>
        /// OwnerAndOrnamentPair entries in insertion order.
        /// </summary>
        private ArrayList                 myOrnaments     = new ArrayList();
        /// <summary>
        /// Layers that plot against this scale; their visible data drives autoscale.
        /// </summary>
        private ArrayList                 myLayers        = new ArrayList();

        // Scalable-by-users fields.

        private DoubleRange                 myRange;
        /// <summary>
        /// Last corrected range from GetValueScaleRenderingContext, used only while
        /// myCachedRangeIsValid is true.
        /// </summary>
        private DoubleRange                 myCachedRange;
        
        // Dependent variables.
        
        private bool                      myAutoscale;
        /// <summary>
        /// Changeable only while autoscale is off; shown as the lock icon and required for a fixed
        /// range to survive reloading.
        /// </summary>
        private bool                      myIsScaleLocked;
        private bool                      myCachedRangeIsValid;
        /// <summary>
        /// Selects the linear or logarithmic step and mapping routines.
        /// </summary>
        private ValueScaleType             myType;
        
        // Internal state.
        
        private bool                      myAmIDisposed;
        
        // Image data.
        
        private static Bitmap             ourAutoscaleIcon    = new Bitmap( typeof( ValueScale ), "Autoscale.png" );
        /// <summary>
        /// Loaded once for the class; white pixels become transparent so the icon shows over the
        /// painted background.
        /// </summary>
        private static Bitmap             ourLockIcon         = LoadLockBitmap();

        // -- ------------------,
        // Private methods.
        // ---- 

        private static Bitmap LoadLockBitmap()
        {
            // Loads the bitmap from a resource embedded next to this type.
            Bitmap res = new Bitmap( typeof( ValueScale ), "Lock.bmp" );
            res.MakeTransparent( Color.White );
            return res;
        }
        
        // -- ------------------,
        // Static data.
        // ---- 
        private const int      CurVer   = 3;
    }
}
