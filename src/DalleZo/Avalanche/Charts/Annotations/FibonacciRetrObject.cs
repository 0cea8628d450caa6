/*
 * Draws a Fibonacci retracement annotation on a chart layer. Two anchor points span a price move,
 * and up to eight horizontal lines mark percentage levels between and beyond them, with an
 * optional control line joining the points and a vertical line at the right-hand point. Line
 * geometry is not stored: each LineItem holds a nested data source that reads the owner's anchors,
 * percent rates and extension settings on every render and converts them to pixels. The user's
 * show settings are kept apart from flags recording which lines are currently added to the layer,
 * and connection, selection and the Show setters keep the two in step. New objects take their
 * settings from shared static defaults, which can be persisted through a formatter, while each
 * object saves and reloads itself as a versioned XML element.
 */
using DalleZo.Utility.Undo;
using System;
using System.Xml;
using System.Runtime.Serialization;
using System.IO;
using DalleZo.Avalanche.Utility;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.Charts.Annotations
{
    /// <summary>
    /// Owns two anchor points and ten LineItems: eight retracement lines, one control line and one
    /// vertical line. The layer field is only set between OnConnected and OnDisconnected, and most
    /// methods that convert between pixels and chart values read it directly, so they need the
    /// object connected.
    /// </summary>
    [Serializable]
    public class FibonacciRetrObject : LayerObjectWithTwoControlPoints3, LayerObjectWithTwoControlPoints2, LayerObjectWithTwoControlPoints, LayerObject, IDisposable, Saveable, ManipulableObject, Annotation, ControlPoints3, ControlPoints2, ControlPoints, ObjectWithAPropertiesDialog, DomObjectContainer, DomObject, DataPointInfoProvider {
        /// <summary>
        /// Layer this annotation is attached to; assigned in OnConnected and set back to null in
        /// OnDisconnected.
        /// </summary>
        private Layer myLayer;

        /// <summary>
        /// True while the object is being created interactively. OnConnected then adds the control
        /// line even if it is not meant to be shown, and clears this flag.
        /// </summary>
        private bool myStillDrawing = false;

        /// <summary>
        /// myControlLineVisible records whether myControlLine is currently added to the layer,
        /// while myShowControlLine is the user's setting; the control line can be in the layer
        /// without being shown, for example while the object is selected.
        /// </summary>
        private bool myControlLineVisible = false;
        private bool myShowControlLine = false;
        /// <summary>
        /// Same split for the vertical line: myVerticalLineVisible tracks layer membership and
        /// myShowVerticalLine holds the setting.
        /// </summary>
        private bool myVerticalLineVisible = false;
        private bool myShowVerticalLine = false;

        /// <summary>
        /// Anchor points in chart coordinates (time and value); index 0 is the start point and
        /// index 1 the end point.
        /// </summary>
        AnchorPoint[] myControlPoints = new AnchorPoint[2];
        /// <summary>
        /// Snapshots of the anchors taken by SetStartDrag. Move and MovePoint offset from these, so
        /// the x and y they receive are totals since the drag began and do not accumulate across
        /// calls.
        /// </summary>
        AnchorPoint[] myDragControlPoints = new AnchorPoint[2];

        /// <summary>
        /// Parallel arrays: retracement line idx is drawn at level myPercentRates[idx] and shown
        /// only when myVisibleRetracements[idx] is true.
        /// </summary>
        LineItem[] myRetracementLines = new LineItem[8];
        LineItem myControlLine = null;
        LineItem myVerticalLine = null;

        /// <summary>
        /// Percent of the move for each retracement line: 0 sits on the right-hand anchor's value,
        /// 100 on the left-hand anchor's value, and values above 100 lie beyond it. ApplyDefault
        /// replaces these arrays with clones of the static defaults.
        /// </summary>
        double[] myPercentRates = new double[8];
        bool[] myVisibleRetracements = new bool[8];

        /// <summary>
        /// Choose the label text on each retracement line; GetData builds one of four forms from
        /// these two flags.
        /// </summary>
        bool myDisplayPercents = false;
        bool myDisplayPrices = false;

        /// <summary>
        /// When true, retracement lines get LineExtension.ThroughPoint2. The factor sets how far
        /// past the right-hand anchor they reach, in multiples of the horizontal span between the
        /// anchors.
        /// </summary>
        bool myExtendRetracementsForever = false;
        float myExtendRetracementsFactor = 0;

        /// <summary>
        /// True between SetStartDrag and SetEndDrag; exposed as IsMoving.
        /// </summary>
        bool myMoving = false;

        /// <summary>
        /// Shared user defaults applied by ApplyDefault. ResetSettings restores these same values,
        /// so the two lists must be kept identical.
        /// </summary>
        internal static Double[] ourPercents = new Double[] { 0.0, 38.2, 50.0, 61.8, 100.0, 161.8, 33.3, 66.6 };
        internal static Boolean[] ourVisibleRetracements = new Boolean[] { true, true, true, true, true, false, false, false };
        internal static Color[] ourRetracementColors = new Color[] { Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue };
        internal static Int32[] ourRetracementWidths = new Int32[] { 1, 1, 1, 1, 1, 1, 1, 1 };
        internal static Boolean ourDisplayControlLine = false;
        internal static Color ourControlLineColor = Color.Green;
        internal static Int32 ourControlLineWidth = 1;
        internal static Boolean ourDisplayVerticalLine = true;
        internal static Color ourVerticalLineColor = Color.Green;
        internal static Int32 ourVerticalLineWidth = 1;
        internal static Boolean ourDisplayPercents = true;
        internal static Boolean ourDisplayPrices = true;
        internal static Boolean ourExtendRetracementsForever = true;
        /// <summary>
        /// With a factor of 1.0, anchors at x=100 and x=300 give retracement lines running from
        /// x=300 to x=500.
        /// </summary>
        internal static Single ourExtendRetracementsFactor = 1.0f;

        /// <summary>
        /// Computes the pixel geometry and label of one LineItem at render time. The pair
        /// (myPoint1, myPoint2) selects which line it draws: (0,1) is the control line, (3,2) the
        /// vertical line, and (2i+3, 2i+4) retracement line i.
        /// </summary>
        [Serializable]
        private class myVisualObjectDataSource : LineVisualObjectDataSource {
            /// <summary>
            /// A myPoint1 below 3 starts the line at the left-hand anchor, and 3 or more starts it
            /// at the right-hand x and level (myPoint1-3)/2. A myPoint2 of 1 ends it at the
            /// right-hand anchor, 2 at the right-hand x and left-hand y, and 4 or more at the
            /// extended x and level (myPoint2-4)/2.
            /// </summary>
            int myPoint1;
            int myPoint2;
            int myExtendable;

            public myVisualObjectDataSource(int pt1, int pt2) {
                myPoint1 = pt1;
                myPoint2 = pt2;
            }

            public myVisualObjectDataSource(int pt1, int pt2, int extendable) {
				myPoint1 = pt1;
                myPoint2 = pt2;
                myExtendable = extendable;
			}

            /// <summary>
            /// Reads the owner through vobj.Owner on every call, so changes to anchors, percents or
            /// display flags show on the next render without rebuilding the line.
            /// </summary>
            public LineVisualObjectData GetData(LineItem vobj, LayerRenderingContext context) {
                FibonacciRetrObject parent = (vobj.Owner as FibonacciRetrObject);
                ControlPoints owner = vobj.Owner as ControlPoints;
                ControlPoint cp1 = owner.GetPoint(0);
                ControlPoint cp2 = owner.GetPoint(1);

                double p1val = cp1.GetValue();
                double p2val = cp2.GetValue();

                float x1 = context.DateTimeToXMid(cp1.GetDateTime());
                float x2 = context.DateTimeToXMid(cp2.GetDateTime());
                float y1 = context.ValueToY(cp1.GetValue());
                float y2 = context.ValueToY(cp2.GetValue());

                // Puts the left-hand anchor first, so levels are measured from the right-hand
                // point whichever anchor was placed first. Equal x values leave the anchors in
                // their original order.
                if (x1 > x2) {
	                float nnum = x1;
                    x1 = x2;
	                x2 = nnum;
	                
	                nnum = y1;
                    y1 = y2;
	                y2 = nnum;

	                double dnnum = p1val;
	                p1val = p2val;
	                p2val = dnnum;
                }
					
				// Level value = right value + (left - right) * percent / 100. With left 100 and
				// right 200, newdif is -100, so 38.2% yields 161.8, 0% yields 200, 100% yields 100
				// and 161.8% yields 38.2.
				double newdif = p1val - p2val;

                double[] retvals = new double[8];
                {
	                for (int idx = 0; idx < 8; idx++) {
		                retvals[idx] = p2val + (newdif * parent.GetRetracementFactor(idx)) / 100;
	                }
                }

                // Pixel y of each level, used for the retracement lines and for the start of the
                // vertical line.
                float[] retvalsy = new float[8];
                {
	                for (int idx = 0; idx < 8; idx++) {
                        retvalsy[idx] = context.ValueToY(retvals[idx]);
	                }
                }

                float line_x = 0;
                float to_x = 0;
                float Line_y = 0;
                float to_y = 0;

	            // The control line starts at the left anchor, and the vertical and retracement
	            // lines start at the right-hand x. For the vertical line, (3-3)/2 selects level 0,
	            // so it starts at the y of the first percent rate, which is the right-hand
	            // anchor's value when that rate is 0.
	            if (myPoint1 < 3) {
		            line_x = x1;
		            Line_y = y1;
	            }
	            if (myPoint1 >= 3) {
                    line_x = x2;
                    Line_y = retvalsy[(myPoint1 - 3)/2];
	            }
	            // The control line ends at the right-hand anchor. The vertical line runs to the
	            // left anchor's y at the same x.
	            if (myPoint2 == 1) {
		            to_x = x2;
		            to_y = y2;
	            } else if(myPoint2 == 2) {
		            to_x = x2;
		            to_y = y1;
	            }
                // Retracement lines reach ExtendFactor times the horizontal span past the
                // right-hand x: x1=100, x2=300 and factor 1.0 give to_x=500. When the anchors
                // share an x the span is 0, so with ExtendForever on, 10 pixels are added to give
                // the line some length.
                if (myPoint2 >= 4) {
                    int local_extend_forever = (x1 == x2 && parent.ExtendForever) ? 10 : 0;
                    to_x = (float)(Math.Abs(x2 - x1) * parent.ExtendFactor) + x2 + local_extend_forever;
                    to_y = retvalsy[(myPoint2 - 4) / 2];
	            }

                // Both flags are true only for the control line, because myPoint1 < 1 holds only
                // for 0 and myPoint2 < 2 holds only for 1.
                LineVisualObjectData data = new LineVisualObjectData(
                    line_x, Line_y,
                    to_x, to_y,
                    (myPoint1 < 1),
                    (myPoint2 < 2));

                // Only retracement lines get a label; the vertical line has myPoint2 of 2 and gets
                // none. With prices and percents the text reads like "161.8 (38.2%)" in the value
                // scale's format, prices alone give "161.8", percents alone give "38.2%", and with
                // neither the text is empty.
                if (myPoint1 >= 3) {
                    if (myPoint2 >= 4) {
                        int idx = (myPoint2 - 4) / 2;
                        string text = "";
                        FormatDefinition fd = vobj.Owner.Layer.ValueScale.GetFormatDef();
                        if (parent.DisplayPrices) {
                            if (parent.DisplayPercents) {
                                text = fd.Format(retvals[idx]) + " (" + parent.GetRetracementFactor(idx).ToString() + "%)";
                            } else {
                                text = fd.Format(retvals[idx]);
                            }
                        } else {
                            if (parent.DisplayPercents) {
                                text = parent.GetRetracementFactor(idx).ToString() + "%";
                            }
                        }
                        data.LineText = text;
                    }
                }
                return data;
            }

            public int ExtendForever {
                get {
                    return myExtendable;
                }
                set {
                    myExtendable = value;
                }
            }
        }

        /// <summary>
        /// Defaults are applied after CreateLines because ApplyDefault writes colours and widths
        /// into the line objects.
        /// </summary>
        public FibonacciRetrObject() {
            myLayer = null;
            CreateLines();

            ApplyDefault();
        }

        private void CreateLines() {
            int idx;
            for (idx = 0; idx < myControlPoints.Length; ++idx) {
                myControlPoints[idx] = new AnchorPoint(idx < 2);
            }

            myControlLine = new LineItem(this, Color.Green, new myVisualObjectDataSource(0, 1));
            myVerticalLine = new LineItem(this, Color.Green, new myVisualObjectDataSource(3, 2));

			for (idx = 0; idx < myRetracementLines.Length; ++idx) {
                myRetracementLines[idx] = new LineItem(this, Color.Blue, 
                    new myVisualObjectDataSource((idx + 2) * 2 - 1, (idx + 2) * 2, 1));
                myRetracementLines[idx].VisibleText = true;
                // Whenever this runs, myExtendRetracementsForever still holds its initial false,
                // so Extension starts as None. ApplyDefault or the ExtendForever setter adjusts it
                // afterwards.
                myRetracementLines[idx].Extension = myExtendRetracementsForever ? LineExtension.ThroughPoint2 : LineExtension.None;
            }
        }

        #region Saveable Members

        /// <summary>
        /// Writes version 4: the two anchors, the four display and extension settings, a
        /// ControlLine block, a VerticalLine block and eight Retracements/Line blocks. The loading
        /// constructor reads the elements in exactly this order, so any change here needs a
        /// matching change to that read.
        /// </summary>
        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
            using (XmlWriteBlock mainBlock = new XmlWriteBlock(writer, "FibonacciRetracement")) {
                writer.WriteAttributeString("Version", "4");
                myControlPoints[0].Save(writer, sharedObjects);
                myControlPoints[1].Save(writer, sharedObjects);

                XmlUtils.WriteBoolElement(writer, "DisplayPercents", myDisplayPercents);
                XmlUtils.WriteBoolElement(writer, "DisplayPrices", myDisplayPrices);
                XmlUtils.WriteBoolElement(writer, "ExtendForever", myExtendRetracementsForever);
                XmlUtils.WriteFloatElement(writer, "ExtendFactor", myExtendRetracementsFactor);

                using (XmlWriteBlock controllineblock = new XmlWriteBlock(writer, "ControlLine")) {
                    XmlUtils.WriteColorElement(writer, "Color", myControlLine.Color);
                    XmlUtils.WriteIntElement(writer, "Width", myControlLine.Width);
                    // Saves the user's show setting, not whether the line is currently in the
                    // layer.
                    XmlUtils.WriteBoolElement(writer, "Visible", myShowControlLine);
                }

                using (XmlWriteBlock verticallineblock = new XmlWriteBlock(writer, "VerticalLine")) {
                    XmlUtils.WriteColorElement(writer, "Color", myVerticalLine.Color);
                    XmlUtils.WriteIntElement(writer, "Width", myVerticalLine.Width);
                    XmlUtils.WriteBoolElement(writer, "Visible", myShowVerticalLine);
                }

                using (XmlWriteBlock retlinesblock = new XmlWriteBlock(writer, "Retracements")) {

                    for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                        using (XmlWriteBlock lineblock = new XmlWriteBlock(writer, "Line")) {
                            XmlUtils.WriteColorElement(writer, "Color", myRetracementLines[idx].Color);
                            XmlUtils.WriteDoubleElement(writer, "Percent", myPercentRates[idx]);
                            XmlUtils.WriteIntElement(writer, "Width", myRetracementLines[idx].Width);
                            XmlUtils.WriteBoolElement(writer, "Visible", myVisibleRetracements[idx]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds an annotation from the element Save writes and accepts versions 1 to 4. It
        /// calls neither CreateLines nor ApplyDefault: the anchors and all LineItems are created
        /// from the XML, and settings absent from older versions keep their field initial values.
        /// </summary>
        public FibonacciRetrObject(RenderingContext renderingContext, Kit kit,
                                   TimeSeriesProperties timeSeriesProperties,
                                   XmlReader reader, IdToObjectMap sharedObjects) {
            using (XmlReadBlock mainBlock = new XmlReadBlock(reader, "FibonacciRetracement")) {
                String version = mainBlock.GetAttribute("Version");
                Int32 verNo = Convert.ToInt32(version, System.Globalization.CultureInfo.InvariantCulture);

                Param.Check(version == "1" || version == "2" || version == "3" || version == "4");
                myControlPoints[0] = new AnchorPoint(reader, true);
                myControlPoints[1] = new AnchorPoint(reader, true);

                // Version 1 data has no display or extension elements. Percents, prices and
                // ExtendForever stay false and ExtendFactor stays 0, so each retracement line ends
                // at the same x where it starts.
                if (verNo >= 2) {
                    myDisplayPercents = XmlUtils.ReadBoolElement(reader, "DisplayPercents");
                    myDisplayPrices = XmlUtils.ReadBoolElement(reader, "DisplayPrices");
                    myExtendRetracementsForever = XmlUtils.ReadBoolElement(reader, "ExtendForever");
                    myExtendRetracementsFactor = XmlUtils.ReadFloatElement(reader, "ExtendFactor");
                }

                using (XmlReadBlock controllineblock = new XmlReadBlock(reader, "ControlLine")) {
                    Color nColor = XmlUtils.ReadColorElement(reader, "Color");
                    myControlLine = new LineItem(this, nColor, new myVisualObjectDataSource(0, 1));
                    myControlLine.Width = XmlUtils.ReadIntElement(reader, "Width");
                    myShowControlLine = XmlUtils.ReadBoolElement(reader, "Visible");
                    // Version 3 data carries an extra Visible2 element here. It is read and
                    // discarded so the reader moves on to the next element.
                    if (verNo == 3) {
                        Boolean controLineVisibledummy = XmlUtils.ReadBoolElement(reader, "Visible2");
                    }
                }

                using (XmlReadBlock verticallineblock = new XmlReadBlock(reader, "VerticalLine")) {
                    Color nColor = XmlUtils.ReadColorElement(reader, "Color");
                    myVerticalLine = new LineItem(this, nColor, new myVisualObjectDataSource(3, 2));
                    myVerticalLine.Width = XmlUtils.ReadIntElement(reader, "Width");
                    myShowVerticalLine = XmlUtils.ReadBoolElement(reader, "Visible");
                }

                if (myPercentRates == null)
                    myPercentRates = new Double[myRetracementLines.Length];
                if (myVisibleRetracements == null)
                    myVisibleRetracements = new Boolean[myRetracementLines.Length];

                // ExtendForever is read above, before this block, so each loaded line gets the
                // matching Extension.
                using (XmlReadBlock retlinesblock = new XmlReadBlock(reader, "Retracements")) {

                    for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                        // Each Line block rebuilds a LineItem with the same index pair that
                        // CreateLines uses.
                        using (XmlReadBlock lineblock = new XmlReadBlock(reader, "Line")) {
                            Color nColor = XmlUtils.ReadColorElement(reader, "Color");
                            myRetracementLines[idx] = new LineItem(this, nColor, new myVisualObjectDataSource((idx + 2) * 2 - 1, (idx + 2) * 2, 1));
                            myPercentRates[idx] = XmlUtils.ReadDoubleElement(reader, "Percent");
                            myRetracementLines[idx].Width = XmlUtils.ReadIntElement(reader, "Width");
                            myVisibleRetracements[idx] = XmlUtils.ReadBoolElement(reader, "Visible");
                            myRetracementLines[idx].Extension = myExtendRetracementsForever ? LineExtension.ThroughPoint2 : LineExtension.None;
                            myRetracementLines[idx].VisibleText = true;
                        }
                    }
                }

                // Version 3 data also ends with two flags, which are read only to consume them.
                if (verNo == 3) {
                    Boolean mainVisibledummy = XmlUtils.ReadBoolElement(reader, "MainVisible");
                    Boolean isAfterConnectiondummy = XmlUtils.ReadBoolElement(reader, "IsAfterConnection");
                }
            }
        }

        #endregion

        #region VisualObject Members

        /// <summary>
        /// Returns the lines to draw: visible retracement lines in index order, then the control
        /// line and the vertical line if shown. It goes by the show settings rather than layer
        /// membership, so the defaults (five levels visible, control line hidden, vertical line
        /// shown) give six entries.
        /// </summary>
        public VisualObject[] GetVisualObjects() {
            int sz = 0;
            foreach (bool vis in myVisibleRetracements) {
                if (vis)
                    ++sz;
            }

            int currobj = 0;
            if (myShowControlLine)
                ++sz;
            if (myShowVerticalLine)
                ++sz;

            VisualObject[] res;
            res = new VisualObject[sz];

            for (int i = 0; i < myRetracementLines.Length; ++i) {
                if (myVisibleRetracements[i]) {
                    res[currobj] = myRetracementLines[i];
                    ++currobj;
                }
            }
            if (myShowControlLine) {
                res[currobj] = myControlLine;
                ++currobj;
            }
            if (myShowVerticalLine) {
                res[currobj] = myVerticalLine;
            }

            return res;
        }

        public string GetShortName() {
            return "Fibonacci Retracement";
        }

        public string GetLongName() {
            return GetShortName();
        }

        public bool HasFirstTime {
            get { return false; }
        }

        /// <summary>
        /// Both redraw methods reach through myLayer, so they need the object connected.
        /// </summary>
        public void Redraw() {
            myLayer.Invalidate();
        }
        public void FullRedraw() {
            myLayer.LayerGroup.OnDataChanged(); ;
        }

        #endregion

        #region Copy Constructor
        /// <summary>
        /// Copies another annotation's anchors and settings into fresh LineItems. ExtendForever
        /// goes through the property setter, which updates line Extension only when the copied
        /// value differs from the false left by CreateLines. Display flags are set directly, so the
        /// copy starts unconnected and nothing is added to a layer until OnConnected.
        /// </summary>
        public FibonacciRetrObject(FibonacciRetrObject other) {
            myLayer = null;

            ControlPoints other2 = other;
            CreateLines();

            myControlPoints[0] = new AnchorPoint(other2.GetPoint(0) as AnchorPoint);
            myControlPoints[1] = new AnchorPoint(other2.GetPoint(1) as AnchorPoint);

            LineItem lineItem = null;
            // The loop count of 8 matches the sizes of the line, percent and visibility arrays.
            for (int idx = 0; idx < 8; ++idx) {
                lineItem = other.GetRetracementLine(idx);
                myRetracementLines[idx].Color = lineItem.Color;
                myRetracementLines[idx].Width = lineItem.Width;
                myVisibleRetracements[idx] = other.GetVisibleState(idx);
                myPercentRates[idx] = other.GetRetracementFactor(idx);
            }
            myExtendRetracementsFactor = other.ExtendFactor;
            ExtendForever = other.ExtendForever;
            myShowVerticalLine = other.ShowVerticalLine;
            myShowControlLine = other.ShowControlLine;

            myVerticalLine.Color = other.VerticalLine.Color;
            myVerticalLine.Width = other.VerticalLine.Width;
            myControlLine.Color = other.ControlLine.Color;
            myControlLine.Width = other.ControlLine.Width;

            myDisplayPercents = other.DisplayPercents;
            myDisplayPrices = other.DisplayPrices;
        }
        #endregion

        public void Dispose() {
        }

        #region IManipulableObject Members

        /// <summary>
        /// While selected, the control line is added to the layer even if it is not meant to be
        /// shown, and every line is forced into the selected look.
        /// </summary>
        public void OnSelected() {
            if (!myControlLineVisible) {
                myLayer.AddVisualObject(myControlLine);
                myControlLineVisible = true;
            }

            myControlLine.ForceSelected = true;
            myVerticalLine.ForceSelected = true;

            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                // A retracement line that is already selected directly is not forced; all the
                // others are.
                myRetracementLines[idx].ForceSelected = !myRetracementLines[idx].Selected;
            }

            myLayer.LayerGroup.OnDataChanged();
        }

        /// <summary>
        /// Removes the control line only if the user has it hidden, so the show setting wins over
        /// the addition made at selection time.
        /// </summary>
        public void OnDeselected() {
            if (!myShowControlLine && myControlLineVisible) {
                myLayer.RemoveVisualObject(myControlLine);
                myControlLineVisible = false;
            }

            myControlLine.ForceSelected = false;
            myVerticalLine.ForceSelected = false;

            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                myRetracementLines[idx].ForceSelected = false;
            }
        }

        #endregion

        #region LayerObject Members
        /// <summary>
        /// Adds to the layer each line whose setting says it is shown. The control line is also
        /// added while the object is still being drawn, and StillDrawing is cleared so later
        /// connects follow the setting alone.
        /// </summary>
        public void OnConnected(Layer layer) {
            myLayer = layer;
            if (myShowVerticalLine) {
                myLayer.AddVisualObject(myVerticalLine);
                myVerticalLineVisible = true;
            }
            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                if (myVisibleRetracements[idx])
                    myLayer.AddVisualObject(myRetracementLines[idx]);
            }
            if (myShowControlLine || myStillDrawing) {
                myLayer.AddVisualObject(myControlLine);
                myControlLineVisible = true;
                myStillDrawing = false;
            }
        }

        /// <summary>
        /// Removes exactly what the tracking flags and visibility array say is in the layer, then
        /// drops the layer reference.
        /// </summary>
        public void OnDisconnected() {
            if (myControlLineVisible) {
                myLayer.RemoveVisualObject(myControlLine);
                myControlLineVisible = false;
            }
            if (myVerticalLineVisible) {
                myLayer.RemoveVisualObject(myVerticalLine);
                myVerticalLineVisible = false;
            }
            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                if (myVisibleRetracements[idx])
                    myLayer.RemoveVisualObject(myRetracementLines[idx]);
            }

            myLayer = null;
        }
        #endregion

        #region ControlPoints Members
        public Layer Layer {
            get { return myLayer; }
        }

        public int Count {
            get { return myControlPoints.Length; }
        }

        public ControlPoint GetPoint(int Index) {
            return myControlPoints[Index];
        }

        /// <summary>
        /// Hit-tests the visible anchors in pixels, using a temporary Graphics from the host. A
        /// click counts as a hit when it lies within 4 pixels on both axes: an anchor at (120, 80)
        /// is hit by a click at (123, 77) but not by one at (125, 80). Returns the first index hit,
        /// or -1.
        /// </summary>
        public int IsAnyHit(int x, int y) {
            int index = -1;
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext layerRenderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                int cpx;
                int cpy;
                for (int idx = 0; idx < myControlPoints.Length; ++idx) {
                    if (!myControlPoints[idx].GetVisible())
                        continue;

                    cpx = layerRenderingContext.DateTimeToX(myControlPoints[idx].GetDateTime());
                    cpy = (int)layerRenderingContext.ValueToY(myControlPoints[idx].GetValue());
                    if ((cpx - x) <= 4 && (cpx - x) >= -4 && (cpy - y) <= 4 && (cpy - y) >= -4) {
                        index = idx;
                        break;
                    }
                }
            }

            return index;
        }

        /// <summary>
        /// Shifts both anchors by x and y pixels from the drag snapshots, so SetStartDrag must run
        /// first. Each snapshot is converted to pixels, offset and converted back: a start anchor
        /// at pixel x 200 with x = 15 moves to the time at pixel 215. A zero offset returns without
        /// touching the anchors.
        /// </summary>
        public void Move(int x, int y) {
            if (x == 0 && y == 0)
                return;

            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext layerRenderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                for (int idx = 0; idx < 2; ++idx) {
                    myControlPoints[idx].SetTo(
                        layerRenderingContext.XTODateTime(layerRenderingContext.DateTimeToX(myDragControlPoints[idx].GetDateTime()) + x),
                        layerRenderingContext.YToValue((int)layerRenderingContext.ValueToY(myDragControlPoints[idx].GetValue()) + y));
                }
            }
            myLayer.LayerGroup.Invalidate();
        }

        /// <summary>
        /// Same as Move, but for anchor pt only.
        /// </summary>
        public void MovePoint(int x, int y, int pt) {
            if (x == 0 && y == 0)
                return;

            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext layerRenderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);

                myControlPoints[pt].SetTo(
                    layerRenderingContext.XTODateTime(layerRenderingContext.DateTimeToX(myDragControlPoints[pt].GetDateTime()) + x),
                    layerRenderingContext.YToValue((int)layerRenderingContext.ValueToY(myDragControlPoints[pt].GetValue()) + y));
            }
            myLayer.LayerGroup.Invalidate();
        }

        /// <summary>
        /// Takes the anchor copies that Move and MovePoint offset from.
        /// </summary>
        public void SetStartDrag(int x, int y) {
            for (int idx = 0; idx < 2; ++idx) {
                myDragControlPoints[idx] = new AnchorPoint(myControlPoints[idx]);
            }
            myMoving = true;
        }

        public void SetEndDrag() {
            myMoving = false;
        }

        /// <summary>
        /// Creates a duplicate with the copy constructor, adds it to this layer and places its
        /// anchors at this object's pixel positions. SetStartPosition and SetEndPosition read the
        /// duplicate's layer, which only OnConnected sets, so they need it connected by
        /// AddLayerObject. Returns the duplicate's selected line, or its control line if none is
        /// selected.
        /// </summary>
        public WithControlPoints Copy() {
            FibonacciRetrObject fr = new FibonacciRetrObject(this);
            myLayer.AddLayerObject(fr);
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext layerRenderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
                Point startpoint = new Point(layerRenderingContext.DateTimeToX(myControlPoints[0].GetDateTime()), (int)layerRenderingContext.ValueToY(myControlPoints[0].GetValue()));
                Point endpoint = new Point(layerRenderingContext.DateTimeToX(myControlPoints[1].GetDateTime()), (int)layerRenderingContext.ValueToY(myControlPoints[1].GetValue()));
                fr.SetStartPosition(startpoint);
                fr.SetEndPosition(endpoint);
            }
            return fr.GetSelectedLine();
        }
        #endregion

        #region ControlPoints2 Members
        public bool IsMoving {
            get { return myMoving; }
        }

        public void Move(DateTime dt, double Value) {
        }

        /// <summary>
        /// Sets anchor pt directly in chart coordinates; Param.Check rejects only negative indices.
        /// </summary>
        public void MovePoint(DateTime dt, double Value, int pt) {
            Param.Check(pt > -1);

            myControlPoints[pt].SetTo(dt, Value);

            myLayer.LayerGroup.Invalidate();
        }
        #endregion

        #region ControlPoints3 Members

        /// <summary>
        /// Converts a pixel position to time and value for the start anchor. Unlike SetEndPosition,
        /// it does not invalidate the layer group.
        /// </summary>
        public void SetStartPosition(Point startposition) {
            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext layerRenderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);

                myControlPoints[0].SetTo(layerRenderingContext.XTODateTime(startposition.X),
                 layerRenderingContext.YToValue(startposition.Y));
            }
        }

        public void SetEndPosition(Point endposition) {

            using (Graphics g = myLayer.LayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext layerRenderingContext = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);

                myControlPoints[1].SetTo(layerRenderingContext.XTODateTime(endposition.X),
                layerRenderingContext.YToValue(endposition.Y));
                myLayer.LayerGroup.Invalidate();
            }
        }

        #endregion

        #region ControlPoints2 Members

        /// <summary>
        /// Sets the end anchor in chart coordinates without invalidating.
        /// </summary>
        public void SetEndPosition(DateTime dt, double Value) {
            myControlPoints[1].SetTo(dt, Value);
        }

        #endregion

        #region LayerObjectWithTwoControlPoints Members

        public bool StillDrawing {
            get {
                return myStillDrawing;
            }
            set {
                myStillDrawing = value;
            }
        }

        /// <summary>
        /// Makes the control line the layer's selected object.
        /// </summary>
        public void SetStartSelection() {
            myLayer.SelectionManager.SelectedObject = myControlLine;
        }

        /// <summary>
        /// Checks the control line first, then the vertical line, then the retracement lines in
        /// index order, and falls back to the control line when none is selected.
        /// </summary>
        public LineItem GetSelectedLine() {
            if (myControlLine.Selected)
                return myControlLine;
            if (myVerticalLine.Selected)
                return myVerticalLine;

            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                if (myRetracementLines[idx].Selected)
                    return myRetracementLines[idx];
            }

            return myControlLine;
        }
        #endregion

        #region LayerObjectWithTwoControlPoints2 Members

        public LineItem VerticalLine {
            get { return myVerticalLine; }
        }

        public LineItem ControlLine {
            get { return myControlLine; }
        }

        public LineItem GetRetracementLine(int index) {
            return myRetracementLines[index];
        }

        public double GetRetracementFactor(int index) {
            return myPercentRates[index];
        }

        /// <summary>
        /// Nothing is redrawn here; GetData reads the new rate on the next render.
        /// </summary>
        public void SetRetracementFactor(int index, double Value) {
            myPercentRates[index] = Value;
        }

        public bool GetVisibleState(int index) {
            Param.Check((index >= 0) && (index < 8));

            return myVisibleRetracements[index];
        }

        /// <summary>
        /// Adds or removes the line in the layer straight away, so myLayer must be set. Passing the
        /// current value does nothing.
        /// </summary>
        public void SetVisibleState(int index, bool Value) {
            Param.Check((index >= 0) && (index < 8));

            if (myVisibleRetracements[index] != Value) {
                if (Value) {
                    myLayer.AddVisualObject(myRetracementLines[index]);
                }
                else {
                    myLayer.RemoveVisualObject(myRetracementLines[index]);
                }

                myVisibleRetracements[index] = Value;
            }
        }

        /// <summary>
        /// A change pushes ThroughPoint2 or None to every retracement line. GetData also reads this
        /// value for the 10-pixel nudge when the anchors share an x.
        /// </summary>
        public bool ExtendForever {
            get {
                return myExtendRetracementsForever;
            }
            set {
                if (myExtendRetracementsForever != value) {
                    myExtendRetracementsForever = value;

                    LineExtension newx = LineExtension.None;
                    if (myExtendRetracementsForever)
                        newx = LineExtension.ThroughPoint2;

                    for (int i = 0; i < myRetracementLines.Length; ++i) {
                        myRetracementLines[i].ExtendForever(newx);
                    }
                }
            }
        }

        /// <summary>
        /// Read by GetData on each render; no line is updated here.
        /// </summary>
        public float ExtendFactor {
            get {
                return myExtendRetracementsFactor;
            }
            set {
                myExtendRetracementsFactor = value;
            }
        }

        public bool ShowControlLine {
            get {
                return myShowControlLine;
            }
            // While the control line is forced selected, only the setting changes, and
            // OnDeselected later removes the line if it is now hidden. Without a layer, only the
            // setting is stored and OnConnected applies it.
            set {
                if (myShowControlLine == value)
                    return;

                myShowControlLine = value;

                if (myControlLine.ForceSelected)
                    return;

                if (myShowControlLine && !myControlLineVisible) {
                    if (myLayer != null) {
                        myLayer.AddVisualObject(myControlLine);
                        myControlLineVisible = true;
                    }
                }
                else if (!myShowControlLine && myControlLineVisible) {
                    if (myLayer != null) {
                        myLayer.RemoveVisualObject(myControlLine);
                        myControlLineVisible = false;
                    }
                }
            }
        }

        public bool ShowVerticalLine {
            get {
                return myShowVerticalLine;
            }
            // Adds or removes the vertical line only when a layer is attached; otherwise
            // OnConnected acts on the stored setting.
            set {
                if (myShowVerticalLine == value)
                    return;

                myShowVerticalLine = value;

                if (myShowVerticalLine && !myVerticalLineVisible) {
                    if (myLayer != null) {
                        myLayer.AddVisualObject(myVerticalLine);
                        myVerticalLineVisible = true;
                    }
                }
                else if (!myShowVerticalLine && myVerticalLineVisible) {
                    if (myLayer != null) {
                        myLayer.RemoveVisualObject(myVerticalLine);
                        myVerticalLineVisible = false;
                    }
                }
            }
        }

        public bool DisplayPercents {
            get {
                return myDisplayPercents;
            }
            set {
                myDisplayPercents = value;
            }
        }

        public bool DisplayPrices {
            get {
                return myDisplayPrices;
            }
            set {
                myDisplayPrices = value;
            }
        }
        #endregion

        #region ObjectWithAPropertiesDialog Members

        /// <summary>
        /// Shows the properties dialog modally for this object; the returned result is null.
        /// </summary>
        public ObjectWithAPropertiesDialogResult ShowPropertiesDialog(IWin32Window parent, ObjectWithAPropertiesDialogArgument argument) {
            using (FibonacciRetracementPropDlg dlg = new FibonacciRetracementPropDlg(this)) {
                dlg.ShowDialog(parent);
            }
            return null;
        }
        #endregion

        #region DomObjectContainer Members

        /// <summary>
        /// Lists lines for the object tree. The control and vertical lines are listed by layer
        /// membership and retracement lines by the visibility array, named "Retracement line0" to
        /// "Retracement line7" by index.
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection) {
            if (myControlLineVisible)
                collection.Add("Control line", myControlLine);
            if (myVerticalLineVisible)
                collection.Add("Vertical line", myVerticalLine);
            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                if (myVisibleRetracements[idx])
                    collection.Add("Retracement line" + idx, myRetracementLines[idx]);
            }
        }
        #endregion

        #region DataPointInfoProvider Members

        /// <summary>
        /// Returns one entry per visible retracement line with its level value. The anchors are
        /// ordered by time here, whereas GetData orders them by pixel x: with the later anchor at
        /// 100 and the earlier at 200, the swap gives p1val 200 and p2val 100, so 38.2% shows
        /// 138.2.
        /// </summary>
        public DataPointInfo[] GetInfoFor(DateTime t) {

            Color myulcolor = myRetracementLines[0].Color;

            FormatDefinition fd = myLayer.ValueScale.GetFormatDef();
            System.Collections.ArrayList l = new System.Collections.ArrayList();
            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                LineItem line = myRetracementLines[idx];
                if (myVisibleRetracements[idx]) {
                    Double p1val = myControlPoints[0].GetValue();
                    Double p2val = myControlPoints[1].GetValue();

                    if (myControlPoints[0].GetDateTime() > myControlPoints[1].GetDateTime()) {
                        Double zTmp;
                        zTmp = p1val;
                        p1val = p2val;
                        p2val = zTmp;
                    }

                    double dif = p1val - p2val;

                    double val = (myPercentRates[idx] * dif) / 100 + p2val;

                    myulcolor = line.Color;

                    // Labels read like "Ret 38.2%"; a value that Value.IsDefined rejects shows as
                    // "n/a".
                    l.Add(new DataPointInfo("Ret " + myPercentRates[idx] + "%",
                        (Value.IsDefined(val) ? fd.Format(val) : "n/a"),
                        myulcolor));
                }
            }

            return ((DataPointInfo[])(l.ToArray(typeof(DataPointInfo))));
        }
        #endregion

        #region LayerObjectWithPropertiesDlg Members

        /// <summary>
        /// Applies the shared defaults by writing fields directly, so no line is added to or
        /// removed from a layer. The arrays are cloned so that later edits to this object leave the
        /// statics unchanged.
        /// </summary>
        public virtual void ApplyDefault() {
            myPercentRates = (Double[])ourPercents.Clone();
            myVisibleRetracements = (Boolean[])ourVisibleRetracements.Clone();

            myShowControlLine = ourDisplayControlLine;
            myControlLine.Color = ourControlLineColor;
            myControlLine.Width = ourControlLineWidth;

            myShowVerticalLine = ourDisplayVerticalLine;
            myVerticalLine.Color = ourVerticalLineColor;
            myVerticalLine.Width = ourVerticalLineWidth;

            myDisplayPercents = ourDisplayPercents;
            myDisplayPrices = ourDisplayPrices;

            myExtendRetracementsForever = ourExtendRetracementsForever;
            myExtendRetracementsFactor = ourExtendRetracementsFactor;

            for (int idx = 0; idx < myRetracementLines.Length; ++idx) {
                myRetracementLines[idx].Color = ourRetracementColors[idx];
                myRetracementLines[idx].Width = ourRetracementWidths[idx];
                myRetracementLines[idx].Extension = myExtendRetracementsForever ? LineExtension.ThroughPoint2 : LineExtension.None;
                myRetracementLines[idx].VisibleText = true;
            }
        }

        /// <summary>
        /// Writes the static defaults as named entries in a fixed order. LoadSettings reads them
        /// back by position, so both methods must list them in the same order with the same types.
        /// </summary>
        private static void SaveSettings(IFormatter formatter, System.IO.Stream stream) {
            HierarchicalWriteAdapter adapter = new HierarchicalWriteAdapter(formatter, stream);

            adapter.Serialize(ourPercents, "Percents");
            adapter.Serialize(ourVisibleRetracements, "VisibleRetracement");
            adapter.Serialize(ourRetracementColors, "RetracementColor");
            adapter.Serialize(ourRetracementWidths, "RetracementWidths");
            adapter.Serialize(ourDisplayControlLine, "DisplayControlLine");
            adapter.Serialize(ourControlLineColor, "ControlLineColor");
            adapter.Serialize(ourControlLineWidth, "ControlLineWidth");
            adapter.Serialize(ourDisplayVerticalLine, "DisplayVerticalLine");
            adapter.Serialize(ourVerticalLineColor, "VerticalLineColor");
            adapter.Serialize(ourVerticalLineWidth, "VerticalLineWidth");
            adapter.Serialize(ourDisplayPercents, "DisplayPercents");
            adapter.Serialize(ourDisplayPrices, "DisplayPrices");
            adapter.Serialize(ourExtendRetracementsForever, "ExtendRetracementForever");
            adapter.Serialize(ourExtendRetracementsFactor, "ExtendRetracementFactor");

            adapter.Flush();
        }

        /// <summary>
        /// Replaces the statics wholesale. Objects created earlier keep their own cloned arrays and
        /// settings.
        /// </summary>
        private static void LoadSettings(IFormatter formatter, System.IO.Stream stream) {
            HierarchicalReadAdapter adapter = new HierarchicalReadAdapter(formatter, stream);

            ourPercents = (Double[])adapter.Deserialize();
            ourVisibleRetracements = (Boolean[])adapter.Deserialize();
            ourRetracementColors = (Color[])adapter.Deserialize();
            ourRetracementWidths = (Int32[])adapter.Deserialize();
            ourDisplayControlLine = (Boolean)adapter.Deserialize();
            ourControlLineColor = (Color)adapter.Deserialize();
            ourControlLineWidth = (Int32)adapter.Deserialize();
            ourDisplayVerticalLine = (Boolean)adapter.Deserialize();
            ourVerticalLineColor = (Color)adapter.Deserialize();
            ourVerticalLineWidth = (Int32)adapter.Deserialize();
            ourDisplayPercents = (Boolean)adapter.Deserialize();
            ourDisplayPrices = (Boolean)adapter.Deserialize();
            ourExtendRetracementsForever = (Boolean)adapter.Deserialize();
            ourExtendRetracementsFactor = (Single)adapter.Deserialize();
        }

        /// <summary>
        /// Affects only objects that call ApplyDefault afterwards.
        /// </summary>
        private static void ResetSettings() {
            ourPercents = new Double[] { 0.0, 38.2, 50.0, 61.8, 100.0, 161.8, 33.3, 66.6 };
            ourVisibleRetracements = new Boolean[] { true, true, true, true, true, false, false, false };
            ourRetracementColors = new Color[] { Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue, Color.Blue };
            ourRetracementWidths = new Int32[] { 1, 1, 1, 1, 1, 1, 1, 1 };
            ourDisplayControlLine = false;
            ourControlLineColor = Color.Green;
            ourControlLineWidth = 1;
            ourDisplayVerticalLine = true;
            ourVerticalLineColor = Color.Green;
            ourVerticalLineWidth = 1;
            ourDisplayPercents = true;
            ourDisplayPrices = true;
            ourExtendRetracementsForever = true;
            ourExtendRetracementsFactor = 1.0f;
        }
        #endregion

        #region LayerObjectWithTwoControlPoints Members

        /// <summary>
        /// Sets the start anchor in chart coordinates without invalidating.
        /// </summary>
        public void SetStartPosition(DateTime dt, double Value) {
            myControlPoints[0].SetTo(dt, Value);
        }

        #endregion
    }
}
