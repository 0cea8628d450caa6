/*
 * Draws nine lines fanning out from one anchor point at set angles, and defines undoable actions
 * that change either one fan's lines or the shared defaults that new fans start from. The fan
 * object owns the anchor and nine LineItem objects. Each line is fed by a nested data source that
 * reads the anchor back from its owner and works out screen end points from the fan's angle array.
 * The visibility array decides which lines are added to a layer, returned as visual objects,
 * listed as DOM sub-objects and reported in data-point info, and SetFanLineVisible keeps the layer
 * in step with it. The static default arrays are read by ApplyDefault, swapped whole by
 * DefaultFixedGannFanPropertiesAction and written or read by the settings serializers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
    #region Code

    [Serializable]
    public class FixedGannFanObject : LayerObjectWithOneControlPoint2,
        LayerObjectWithOneControlPoint, Annotation, ControlPoints2, ControlPoints,
        ObjectWithAPropertiesDialog, DomObjectContainer, DataPointInfoProvider,
        GannFannCommon, LayerObject, IDisposable, DomObject, Saveable,
        ManipulableObject
    {
        /// <summary>
        /// Default angles in degrees, one for each line and indexed like myFanLines, from steepest
        /// at index 0 down to 7.5 at index 8, with 45 at index 4.
        /// </summary>
        internal static float[] ourGannAngles
            = { 82.5f, 75, 71.25f, 63.75f, 45, 26.25f, 18.75f, 15, 7.5f };
        /// <summary>
        /// Default visibility for each line; ApplyDefault clones this array into each new fan.
        /// </summary>
        internal static bool[] ourVisibleFanLines
            = { true, true, true, true, true, true, true, true, true };
        /// <summary>
        /// Default colours, green only at index 4, matching the colours CreateLines gives.
        /// </summary>
        internal static Color[] ourLineColors
            = { Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Green,
            Color.Blue, Color.Blue, Color.Blue, Color.Blue};
        internal static int[] ourLineWidths
            = { 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        /// <summary>
        /// Null until OnConnected and again after OnDisconnected; MovePoint, Move, IsAnyHit,
        /// SetPosition(Point), Copy, SetFanLineVisible and GetInfoFor all dereference it, so they
        /// need a connected layer.
        /// </summary>
        private Layer myLayer;
        private bool myStillDrawing;
        private float[] myGannAngles;
        private bool[] myVisibleFanLines;
        /// <summary>
        /// True between SetStartDrag and SetEndDrag; read through IsMoving.
        /// </summary>
        private bool myMoving;
        /// <summary>
        /// Fixed at construction and handed to every line's data source, where it decides whether
        /// the base step lies one minimum price move above or below the anchor.
        /// </summary>
        private readonly bool myDownward;
        /// <summary>
        /// The fan's only anchor; each line's data source reads it as point 0 of its owner.
        /// </summary>
        private AnchorPoint[] myControlPoints = new AnchorPoint[1];
        /// <summary>
        /// Snapshot of the anchor taken by SetStartDrag. The pixel offsets given to Move and
        /// MovePoint are applied to this snapshot, not to the current point, so they are totals
        /// since the drag began rather than steps.
        /// </summary>
        private AnchorPoint[] myDragControlPoints = new AnchorPoint[1];
        /// <summary>
        /// Nine lines indexed like the angle and visibility arrays; index 4 is drawn directly from
        /// the one-bar base step and is not calculated from an angle.
        /// </summary>
        private LineItem[] myFanLines = new LineItem[9];

        public FixedGannFanObject( bool downward )
        {
            myDownward = downward;
            myLayer = null;
            // The lines must exist before ApplyDefault runs, because it sets colour and width on
            // each one.
            CreateLines();
            // ApplyDefault assigns the shared default arrays by reference, so until a properties
            // action replaces an entry these instances share storage with the defaults.
            ApplyDefault();
        }

        /// <summary>
        /// Copies the anchor position, each line's style, the angles and the visibility into a new,
        /// unconnected fan. The source must be connected, since its Layer is used to reach the
        /// host.
        /// </summary>
        public FixedGannFanObject( FixedGannFanObject other )
        {
            myDownward = other.myDownward;
            myLayer = null;
            CreateLines();
            ControlPoints otherControlPoint = other;
            myControlPoints[0].
                SetTo( otherControlPoint.GetPoint(0).GetDateTime(),
                       otherControlPoint.GetPoint(0).GetValue() );

            for( int i=0; i<myFanLines.Length; i++ )
            {
                LineItem li = other.GetFanLine(i);
                myFanLines[i].Color = li.Color;
                myFanLines[i].Extension = li.Extension;
                myFanLines[i].Selected = li.Selected;
                myFanLines[i].Width = li.Width;
                myFanLines[i].OffsetAngle = li.OffsetAngle;
            }
            // The angle and visibility arrays are copied, so SetAngle or SetFanLineVisible on one
            // object leaves the other's as it is.
            myGannAngles = (float[])other.Angles.Clone();
            myVisibleFanLines = (bool[])other.VisibleLines.Clone();

            using (Graphics gx = other.Layer.LayerGroup.Host.CreateGraphics())
            {
                other.Layer.GetLayerRenderingContext(gx,
                    other.Layer.LayerGroup.Host.RenderingContext);
            }
        }

        void CreateLines()
        {
            for( int i=0; i<myControlPoints.Length; i++ )
            {
                myControlPoints[i] = new AnchorPoint(true);
            }
            for( int i=0; i<myFanLines.Length; i++ )
            {
                Color color = (i==4) ? Color.Green : Color.Blue;
                myFanLines[i] = new LineItem(this,
                    color, new myVisualObjectDataSource(0,
                        i+1, !(i==4), myDownward));
                myFanLines[i].ExtendForever(LineExtension.ThroughPoint2);
            }
        }

        /// <summary>
        /// Reads a fan written by Save; the elements are read one after another, so their order
        /// must match Save exactly. CreateLines is not called here: the anchor comes from the
        /// reader and each line is built while its block is read.
        /// </summary>
        public FixedGannFanObject( RenderingContext renderingContext,
                                   Kit kit,
                                   TimeSeriesProperties timeSeriesProperties,
                                   XmlReader reader,
                                   IdToObjectMap sharedObjects )
        {
            using( XmlReadBlock gannBlock = new XmlReadBlock(
                        reader, "FixedGannFan" ) )
            {
                // Only version "1" of the block is accepted.
                Param.Check( gannBlock.GetAttribute("Version") == "1");

                myDownward = XmlUtils.ReadBoolElement( reader, "Downward" );

                // This field has no initializer, so the array is always allocated here with
                // myFanLines.Length entries, which is nine.
                if (myVisibleFanLines == null)
                {
                    myVisibleFanLines = new bool[myFanLines.Length];
                }

                if (myGannAngles == null)
                {
                    myGannAngles = new float[myFanLines.Length];
                }

                myControlPoints[0] = new AnchorPoint( reader, true );
                using( XmlReadBlock linesBlock = new XmlReadBlock( reader, "Lines" ) )
                {
                    for( int i=0; i<myFanLines.Length; i++ )
                    {
                        using( XmlReadBlock lineBlock = new XmlReadBlock( reader, "Line" ) )
                        {
                            myGannAngles[i] = XmlUtils.ReadFloatElement( reader, "Angle" );
                            myFanLines[i] = new LineItem(this,
                                XmlUtils.ReadColorElement( reader, "Color" ),
                                new myVisualObjectDataSource(0, i+1,
                                        !(i==4), myDownward));
                            myFanLines[i].Width = XmlUtils.ReadIntElement( reader, "Width" );
                            myVisibleFanLines[i] = XmlUtils.ReadBoolElement( reader, "Visible" );
                            myFanLines[i].OffsetAngle = XmlUtils.ReadDoubleElement( reader, "OffsetAngle" );
                            myFanLines[i].Extension = LineExtension.ThroughPoint2;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes Downward, the anchor, then one Line block per line holding Angle, Color, Width,
        /// Visible and OffsetAngle in that order, the order the XML constructor reads them back in.
        /// </summary>
        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using( XmlWriteBlock gannBlock = new XmlWriteBlock( writer, "FixedGannFan" ) )
            {
                writer.WriteAttributeString( "Version", "1" );

                XmlUtils.WriteBoolElement( writer, "Downward", myDownward );
                myControlPoints[0].Save( writer, sharedObjects );
                using( XmlWriteBlock linesBlock = new XmlWriteBlock( writer, "Lines" ) )
                {
                    for( int i=0; i<myFanLines.Length; i++ )
                    {
                        using( XmlWriteBlock lineBlock = new XmlWriteBlock( writer, "Line" ) )
                        {
                            XmlUtils.WriteFloatElement( writer, "Angle",
                                myGannAngles[i] );
                            XmlUtils.WriteColorElement( writer, "Color",
                                myFanLines[i].Color );
                            XmlUtils.WriteIntElement( writer, "Width",
                                myFanLines[i].Width );
                            XmlUtils.WriteBoolElement( writer, "Visible",
                                myVisibleFanLines[i] );
                            XmlUtils.WriteDoubleElement( writer, "OffsetAngle",
                                myFanLines[i].OffsetAngle );
                        }
                    }
                }
            }
        }

        public VisualObject[] GetVisualObjects()
        {
            int numVisible = 0;
            for( int i=0; i<myFanLines.Length; i++ )
            {
                if( myVisibleFanLines[i] )
                {
                    ++numVisible;
                }
            }
            VisualObject[] ar = new VisualObject[numVisible];
            numVisible = 0;
            for( int i=0; i<myFanLines.Length; i++ )
            {
                if( myVisibleFanLines[i] )
                {
                    ar[numVisible++] = myFanLines[i];
                }
            }
            return ar;
        }

        public string GetShortName()
        {
            return "Fixed Gann Fan";
        }

        public string GetLongName()
        {
            return GetShortName();
        }

        public bool HasFirstTime
        {
            get { return false; }
        }

        public void Dispose()
        {
        }

        #region for Layer Object
        public Layer Layer
        {
            get { return myLayer; }
        }

        /// <summary>
        /// Only visible lines are added to the layer; a hidden line reaches the layer later through
        /// SetFanLineVisible.
        /// </summary>
        public void OnConnected( Layer layer )
        {
            Param.NotNull( layer );

            myLayer = layer;
            for( int i=0; i<myFanLines.Length; i++ )
            {
                if( myVisibleFanLines[i] )
                {
                    myLayer.AddVisualObject( myFanLines[i] );
                }
            }
        }

        /// <summary>
        /// Removes the same set OnConnected added. Visibility changes made in between go through
        /// SetFanLineVisible, which adds or removes the line itself, so the set here still matches
        /// what is on the layer.
        /// </summary>
        public void OnDisconnected()
        {
            Param.NotNull( myLayer );

            for( int i=0; i<myFanLines.Length; i++ )
            {
                if( myVisibleFanLines[i] )
                {
                    myLayer.RemoveVisualObject( myFanLines[i] );
                }
            }
            myLayer = null;
        }
        /// <summary>
        /// Marks all nine lines, hidden ones included.
        /// </summary>
        public void OnSelected()
        {
            for( int i=0; i<myFanLines.Length; i++ )
            {
                myFanLines[i].ForceSelected = true;
            }
        }

        public void OnDeselected()
        {
            for( int i=0; i<myFanLines.Length; i++ )
            {
                myFanLines[i].ForceSelected = false;
            }
        }
        #endregion

        #region for control points
        /// <summary>
        /// Only index 0 exists; any other index is outside the array.
        /// </summary>
        public ControlPoint GetPoint( int Index )
        {
            return myControlPoints[Index];
        }

        /// <summary>
        /// The x and y arguments are not used; only the anchor's current position is captured.
        /// </summary>
        public void SetStartDrag( int x, int y )
        {
            myDragControlPoints[0] = new AnchorPoint(myControlPoints[0]);
            myMoving = true;
        }

        public void SetEndDrag()
        {
            myMoving = false;
        }

        /// <summary>
        /// Converts the drag snapshot to pixels, adds the offset and converts back. For example, a
        /// snapshot at pixel x 200 with x = 15 moves the anchor to the date at pixel 215. A zero
        /// offset on both axes changes nothing. SetStartDrag must have run first, or the snapshot
        /// slot is still null.
        /// </summary>
        public void MovePoint( int x, int y, int pt )
        {
            if( (x!=0) || (y!=0) )
            {
                using( Graphics gx = myLayer.LayerGroup.Host.CreateGraphics() )
                {
                    LayerRenderingContext renderingContext =
                        myLayer.GetLayerRenderingContext(gx,
                            myLayer.LayerGroup.Host.RenderingContext);

                    // ValueToY's result is cast to int before the pixel offset is added.
                    myControlPoints[pt].SetTo(
                            renderingContext.XTODateTime(
                                renderingContext.DateTimeToX(
                                    myDragControlPoints[pt].GetDateTime()) + x),
                            renderingContext.YToValue(
                                (int)renderingContext.ValueToY(
                                    myDragControlPoints[pt].GetValue()) + y));
                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        /// <summary>
        /// Same conversion as MovePoint, applied to every control point; this fan has one.
        /// </summary>
        public void Move( int x, int y )
        {
            if( (x!=0) || (y!=0) )
            {
                using( Graphics gx = myLayer.LayerGroup.Host.CreateGraphics() )
                {
                    LayerRenderingContext renderingContext =
                        myLayer.GetLayerRenderingContext(gx,
                            myLayer.LayerGroup.Host.RenderingContext);

                    for(int i=0; i<myControlPoints.Length; i++ )
                    {
                        myControlPoints[i].SetTo(
                                renderingContext.XTODateTime(
                                    renderingContext.DateTimeToX(
                                        myDragControlPoints[i].GetDateTime()) + x),
                                renderingContext.YToValue(
                                    (int)(renderingContext.ValueToY(
                                        myDragControlPoints[i].GetValue()) + y)));
                    }
                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        /// <summary>
        /// A hit is a click within 4 pixels of the anchor on both axes, a 9 by 9 box. For example,
        /// with the anchor at (100, 50), a click at (104, 46) returns 0 and one at (105, 50)
        /// returns -1.
        /// </summary>
        public int IsAnyHit( int x, int y )
        {
            int point = -1;
            using( Graphics gx = myLayer.LayerGroup.Host.CreateGraphics() )
            {
                LayerRenderingContext renderingContext =
                    myLayer.GetLayerRenderingContext(gx,
                        myLayer.LayerGroup.Host.RenderingContext);
                for( int i=0; i<myControlPoints.Length; i++ )
                {
                    if( myControlPoints[i].GetVisible() )
                    {
                        int x1 = renderingContext.DateTimeToX(myControlPoints[i].GetDateTime());
                        int y1 = (int)renderingContext.ValueToY(myControlPoints[i].GetValue());
                        if( (x>=x1-4) && (x<=x1+4) )
                        {
                            if( (y>=y1-4) && (y<=y1+4) )
                            {
                                point = i;
                                break;
                            }
                        }
                    }
                }
            }
            return point;
        }
        #endregion

        public WithControlPoints Copy()
        {
            FixedGannFanObject fgfc = new FixedGannFanObject(this);
            myLayer.AddLayerObject(fgfc);
            return fgfc.GetSelectedObject();
        }

        public bool IsMoving
        {
            get { return myMoving; }
        }

        public void Move( DateTime dt, double Value )
        {
        }

        /// <summary>
        /// Sets the point directly, with no drag snapshot, then redraws; pt must not be negative,
        /// and only 0 is in range.
        /// </summary>
        public void MovePoint( DateTime dt, double Value, int pt )
        {
            Param.Check(pt > -1);

            myControlPoints[pt].SetTo( dt, Value );
            myLayer.LayerGroup.Invalidate();
        }

        /// <summary>
        /// The dialog receives this object itself; the method returns null whatever the dialog
        /// result is.
        /// </summary>
        public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(
            IWin32Window parent,
            ObjectWithAPropertiesDialogArgument argument)
        {
            using( GannFanPropDlg dlg = new GannFanPropDlg(this) )
            {
                dlg.ShowDialog(parent);
            }
            return null;
        }

        /// <summary>
        /// Converts a pixel position to a date and value for the anchor. Unlike MovePoint, it does
        /// not invalidate the layer group.
        /// </summary>
        public void SetPosition(Point startposition)
        {
            using( Graphics gx = myLayer.LayerGroup.Host.CreateGraphics() )
            {
                LayerRenderingContext renderingContext =
                    myLayer.GetLayerRenderingContext(gx,
                        myLayer.LayerGroup.Host.RenderingContext);

                myControlPoints[0].SetTo(renderingContext.XTODateTime(startposition.X),
                        renderingContext.YToValue(startposition.Y));
            }
        }

        #region properties

        public bool StillDrawing
        {
            get { return myStillDrawing; }
            set { myStillDrawing = value; }
        }

        public void SetStartSelection()
        {
            myLayer.SelectionManager.SelectedObject = myFanLines[1];
        }

        public LineItem GetFanLine(int index)
        {
            return myFanLines[index];
        }

        /// <summary>
        /// Returns the live array, not a copy, so writes through it change this fan. The undo
        /// action copies it for that reason.
        /// </summary>
        public float[] Angles
        {
            get { return myGannAngles; }
        }

        /// <summary>
        /// Causes no redraw; the properties actions call Layer.OnDataChanged after all their
        /// changes.
        /// </summary>
        public void SetAngle( int index, float Val )
        {
            myGannAngles[index] = Val;
        }

        public WithControlPoints GetSelectedObject()
        {
            WithControlPoints SelectedObject = myFanLines[4];

            foreach( LineItem item in myFanLines )
            {
                if( item.Selected )
                {
                    SelectedObject =  item;
                    break;
                }
            }
            return SelectedObject;
        }

        /// <summary>
        /// Returns the live array; writing it directly skips the layer add and remove that
        /// SetFanLineVisible performs.
        /// </summary>
        public bool[] VisibleLines
        {
            get { return myVisibleFanLines; }
        }

        public void SetFanLineVisible(int index, bool visible)
        {
            if (this.myVisibleFanLines[index] != visible)
            {
                this.myVisibleFanLines[index] = visible;
                if (visible)
                {
                    this.myLayer.AddVisualObject(this.myFanLines[index]);
                }
                else
                {
                    if (this.myLayer.SelectionManager.SelectedObject == this.myFanLines[index])
                    {
                        for (int i = 0; i < this.myVisibleFanLines.Length; i++)
                        {
                            if ((i != index) && this.myVisibleFanLines[i])
                            {
                                this.myLayer.SelectionManager.SelectedObject = this.myFanLines[i];
                            }
                        }
                    }
                    this.myLayer.RemoveVisualObject(this.myFanLines[index]);
                }
            }
        }
        #endregion

        #region DomObjectContainer
        /// <summary>
        /// Only visible lines are listed, named by index, for example "Gann fan line4".
        /// </summary>
        public void GetDomSubObjects( DomObjectCollection collection )
        {
            for( int i=0; i<myFanLines.Length; i++ )
            {
                if( myVisibleFanLines[i] )
                {
                    collection.Add( "Gann fan line"+i, myFanLines[i] );
                }
            }
        }
        #endregion

        #region DataPointInfoProvider
        public DataPointInfo[] GetInfoFor( DateTime t )
        {
            DataPointInfo[] infos = null;

            System.Collections.ArrayList arrayList = new System.Collections.ArrayList();

            Color color = myFanLines[0].Color;
            string alternativeValue;

            FormatDefinition formatter = myLayer.ValueScale.GetFormatDef();
            for( int i=0; i<myFanLines.Length; i++ )
            {
                if( myVisibleFanLines[i] )
                {
                    LineItem line = myFanLines[i];
                    double value = line.GetValueInside( t, out color,
                                            out alternativeValue );
                    string formattedValue =
                        ( alternativeValue != null ) ? alternativeValue :
                            ( Value.IsDefined(value) ) ?
                                    formatter.Format( value ) : "n/a";
                    arrayList.Add( new DataPointInfo( this.GetShortName(),
                                               formattedValue, color  ) );
                }
            }
            infos = (DataPointInfo[])arrayList.ToArray( typeof(DataPointInfo) );
            return infos;
        }
        #endregion DataPointInfoProvider

        #region default settings
        public virtual void ApplyDefault()
        {
            // Angles and visibility are copied from the defaults, as colours and widths are per
            // line, so a change to this fan leaves the defaults as they are.
            myVisibleFanLines = (bool[])ourVisibleFanLines.Clone();
            myGannAngles = (float[])ourGannAngles.Clone();
            for( int i=0; i<myFanLines.Length; i++ )
            {
                myFanLines[i].Color = ourLineColors[i];
                myFanLines[i].Width = ourLineWidths[i];
            }
        }

        /// <summary>
        /// Writes the four default arrays in a fixed order that LoadSettings reads back in the same
        /// order.
        /// </summary>
        private static void SaveSettings( IFormatter formatter, Stream stream )
        {
            HierarchicalWriteAdapter adapter =
                new HierarchicalWriteAdapter( formatter, stream );
            adapter.Serialize( ourGannAngles, "GannAngles" );
            adapter.Serialize( ourVisibleFanLines, "VisibleFanLines" );
            adapter.Serialize( ourLineColors, "LineColor" );
            adapter.Serialize( ourLineWidths, "LineWidths" );
            adapter.Flush();
        }

        /// <summary>
        /// Replaces the static defaults. Existing fans keep their own values; only later calls to
        /// ApplyDefault pick up the new ones.
        /// </summary>
        private static void LoadSettings( IFormatter formatter, Stream stream )
        {
            HierarchicalReadAdapter adapter =
                new HierarchicalReadAdapter( formatter, stream );
            ourGannAngles = (float[])adapter.Deserialize();
            ourVisibleFanLines = (bool[])adapter.Deserialize();
            ourLineColors = (Color[])adapter.Deserialize();
            ourLineWidths = (int[])adapter.Deserialize();
        }

        /// <summary>
        /// The values match the field initializers.
        /// </summary>
        private static void ResetSettings()
        {
            // New arrays are built instead of changing the old ones.
            ourGannAngles
                = new float[] { 82.5f, 75, 71.25f, 63.75f, 45, 26.25f, 18.75f, 15, 7.5f };
            ourVisibleFanLines
                = new bool[] { true, true, true, true, true, true, true, true, true };
            ourLineColors
                = new Color[] { Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Green,
                Color.Blue, Color.Blue, Color.Blue, Color.Blue };
            ourLineWidths
                = new int[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        }
        #endregion

        /// <summary>
        /// Sets the anchor without redrawing.
        /// </summary>
        public void SetPosition( DateTime dt, double Value )
        {
            myControlPoints[0].SetTo( dt, Value );
        }

        #region internal class
        /// <summary>
        /// Works out one fan line's screen and data end points from its owner's anchor and, for
        /// calculated lines, the owner's angle.
        /// </summary>
        [Serializable]
        private class myVisualObjectDataSource : LineVisualObjectDataSource
        {
            /// <summary>
            /// myPoint2 is the one-based line number, so the angle used is Angles[myPoint2 - 1].
            /// </summary>
            private int myPoint1, myPoint2;
            /// <summary>
            /// Only stored and returned through ExtendForever.
            /// </summary>
            private int myExtendable;
            private bool myCalculated;
            private readonly bool myDownward;

            public myVisualObjectDataSource( int pt1, int pt2,
                        bool calculated, bool downward )
            {
                myPoint1 = pt1;
                myPoint2 = pt2;
                myCalculated = calculated;
                myDownward = downward;
            }

            public LineVisualObjectData GetData(
                LineItem vobj, LayerRenderingContext context )
            {
                LineVisualObjectData data = new LineVisualObjectData();

                ControlPoints ownerPoint = (ControlPoints)vobj.Owner;

                ControlPoint pt1 = ownerPoint.GetPoint(0);
                DateTime dt1 = pt1.GetDateTime();
                double val1 = pt1.GetValue();

                float x1    = context.DateTimeToXMid( dt1 );
                float y1    = context.ValueToY( val1 );

                // The iterator starts on the anchor's bar, or the last bar before it, so one
                // Increment gives the next bar.
                TimeIterator startTime = context.TimelineRef.GetSmallerOrEqualTimeIterator(dt1);
                startTime.Increment();
                DateTime time1 = startTime.Time;

                for (int i = 0; i < 10; i++)
                    startTime.Increment();
                DateTime endTime = startTime.Time;

                FormatDefinition formatter = vobj.Owner.Layer.ValueScale.FormatDef;
                // Pixel position of time1; the gap between it and x1 turns the one-bar base step
                // into a value change per pixel. For example, with x1 = 100, val2pix = 110, xe1 =
                // 210 and a minimum move of 0.25, a 45-degree line ends at val1 + 0.25 × 110 × 1 /
                // 10, which is val1 + 2.75.
                float val2pix = context.DateTimeToXMid(time1);
                // A downward fan steps one minimum price move below the anchor, an upward one
                // steps above it.
                double val2 = ( !myDownward ) ? val1 + formatter.MinimumPriceMove :
                    val1 - formatter.MinimumPriceMove;
                float y2 = context.ValueToY( val2 );
                float xe1 = context.DateTimeToXMid( endTime );


                if( myCalculated )
                {
                    FixedGannFanObject fgfo = (ownerPoint as FixedGannFanObject);

                    // Value at the end bar is the base slope scaled by bar distance, times
                    // tan(angle). For example, at 45 degrees tan is 1, so over ten bars the line
                    // rises ten price moves; at 63.75 degrees tan is about 2.03, so it rises about
                    // 20.3.
                    double val3 = val1 +
                        ( val2 - val1 )*( xe1 - x1 )*
                         Math.Tan( fgfo.Angles[myPoint2-1]*Math.PI/180 )/
                        ( val2pix - x1 );
                    // The screen end point is that of val3, so a rise of less than a pixel a bar
                    // is not lost to the rounding of y2.
                    float y3 = context.ValueToY( val3 );
                    data.SetData( x1, y1, xe1, y3, true, false  );
                    data.SetExtendedData(
                            new LineVisualObjectExtendedData(
                                dt1, endTime, val1, val3 ) );
                }
                else
                {
                    // The angle stored for this line is not used here; the properties actions pass
                    // it to the line as OffsetAngle instead.
                    data.SetData( x1, y1, val2pix, y2, true, false  );
                    data.SetExtendedData(
                            new LineVisualObjectExtendedData(
                                dt1, time1, val1, val2 ) );
                }

                return( data );
            }

            public int ExtendForever
            {
                get { return myExtendable; }
                set { myExtendable = value; }
            }
        }
        #endregion
    }

    /// <summary>
    /// Swaps the static default arrays for new ones as an undoable step. Fans that already exist
    /// are not changed.
    /// </summary>
    [Serializable]
    public class DefaultFixedGannFanPropertiesAction : DoAndUndoUserAction
    {
        public DefaultFixedGannFanPropertiesAction(
            float[] gannAngles,
            bool[] visibleFanLines,
            Color[] lineColors,
            int[] lineWidths )
        {
            // Lengths come from the arguments, and the copies keep later changes by the caller out
            // of the defaults.
            myGannAngles = new float[gannAngles.Length];
            myVisibleFanLines = new bool[visibleFanLines.Length];
            myLineColors = new Color[lineColors.Length];
            myLineWidths = new int[lineWidths.Length];
            Array.Copy( gannAngles, myGannAngles, gannAngles.Length );
            Array.Copy( visibleFanLines, myVisibleFanLines,
                visibleFanLines.Length );
            Array.Copy( lineColors, myLineColors, lineColors.Length );
            Array.Copy( lineWidths, myLineWidths, lineWidths.Length );
        }

        /// <summary>
        /// Installs the new arrays by reference and returns an action holding the old ones;
        /// performing that action swaps them back, so undo and redo are the same operation.
        /// </summary>
        protected override DoAndUndoUserAction Perform()
        {
            float[] oldGannAngles = FixedGannFanObject.ourGannAngles;
            bool[] oldVisibleFanLines = FixedGannFanObject.ourVisibleFanLines;
            Color[] oldLineColors = FixedGannFanObject.ourLineColors;
            int[] oldLineWidths = FixedGannFanObject.ourLineWidths;
            FixedGannFanObject.ourGannAngles = myGannAngles;
            FixedGannFanObject.ourVisibleFanLines = myVisibleFanLines;
            FixedGannFanObject.ourLineColors = myLineColors;
            FixedGannFanObject.ourLineWidths = myLineWidths;
            return new DefaultFixedGannFanPropertiesAction(
                oldGannAngles, oldVisibleFanLines, oldLineColors, oldLineWidths );

        }

        public override string GetActionName()
        {
            return "Change Default Gann Fan Properties";
        }

        private float[] myGannAngles;
        private bool[] myVisibleFanLines;
        private Color[] myLineColors;
        private int[] myLineWidths;
    }

    /// <summary>
    /// Applies visibility, colour, width and angle to all nine lines of one fan and returns the
    /// undo action that restores them.
    /// </summary>
    [Serializable]
    public class FixedGannFanPropertiesAction : UserAction
    {
        /// <summary>
        /// Fixed at nine entries. CopyTo throws if an argument array is longer, and a shorter one
        /// leaves the remaining entries at their type's default.
        /// </summary>
        private bool[] myFanLinesVisible = new bool[9];
        private Color[] myFanColors      = new Color[9];
        private int[] myFanWidths        = new int[9];
        private float[] myFanAngles      = new float[9];

        public FixedGannFanPropertiesAction(
            FixedGannFanObject owner,
            bool[] fansVisible,
            Color[] fanColors,
            int[] fanWidths,
            float[] fanAngles )
        {
            Param.NotNull( owner );
            Param.NotNull( fansVisible, fanColors, fanWidths, fanAngles );

            myOwner = owner;
            fansVisible.CopyTo( myFanLinesVisible, 0 );
            fanColors.CopyTo( myFanColors, 0 );
            fanWidths.CopyTo( myFanWidths, 0 );
            fanAngles.CopyTo( myFanAngles, 0 );
        }

        public UndoAction PerformUserAction()
        {
            FixedGannFanPropertiesUndoAction action =
                new FixedGannFanPropertiesUndoAction( this,
                    myOwner );
            for( int i=0; i<9; i++ )
            {
                myOwner.SetFanLineVisible(i, myFanLinesVisible[i]);
                myOwner.GetFanLine(i).Color = myFanColors[i];
                myOwner.GetFanLine(i).Width = myFanWidths[i];
                myOwner.SetAngle(i, myFanAngles[i]);
                myOwner.GetFanLine(i).OffsetAngle =
                    (i==4 && myFanAngles[i]!=45)?myFanAngles[i]:0.0d;
            }
            myOwner.Layer.OnDataChanged();
            return action;
        }

        public string GetActionName()
        {
            return "Change Gann Fan Properties";
        }

        [SerializeReferenceOnly]
        private FixedGannFanObject myOwner;
    }

    /// <summary>
    /// Captures a fan's visibility, angles, colours and widths when it is built. PerformUndoAction
    /// writes them back, recomputing OffsetAngle from the angle, and returns the original user
    /// action so it can be redone.
    /// </summary>
    [Serializable]
    public class FixedGannFanPropertiesUndoAction : UndoAction
    {
        private UserAction myAction;
        [SerializeReferenceOnly]
        private FixedGannFanObject myOwner;
        private bool[] myFanLinesVisible = new bool[9];
        private Color[] myFanColors      = new Color[9];
        private int[] myFanWidths        = new int[9];
        private float[] myFanAngles      = new float[9];

        public FixedGannFanPropertiesUndoAction( UserAction action,
                                                 FixedGannFanObject owner )
        {
            Param.NotNull( action, owner );

            myAction = action;
            myOwner = owner;

            // Copies from the fan's live arrays into this object's own arrays, so later edits to
            // the fan do not alter the snapshot.
            myOwner.VisibleLines.CopyTo( myFanLinesVisible, 0 );
            myOwner.Angles.CopyTo( myFanAngles, 0 );
            for( int i=0; i<9; i++ )
            {
                myFanColors[i] = myOwner.GetFanLine(i).Color;
                myFanWidths[i] = myOwner.GetFanLine(i).Width;
            }
        }

        public string GetActionName()
        {
            return myAction.GetActionName();
        }

        public UserAction PerformUndoAction()
        {
            for( int i=0; i<9; i++ )
            {
                myOwner.SetFanLineVisible(i, myFanLinesVisible[i]);
                myOwner.GetFanLine(i).Color = myFanColors[i];
                myOwner.GetFanLine(i).Width = myFanWidths[i];
                myOwner.SetAngle(i, myFanAngles[i]);
                myOwner.GetFanLine(i).OffsetAngle =
                    (i==4 && myFanAngles[i]!=45)?myFanAngles[i]:0.0d;
            }
            myOwner.Layer.OnDataChanged();
            return myAction;
        }
    }
    #endregion
}
