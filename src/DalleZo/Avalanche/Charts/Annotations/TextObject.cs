/*
 * A text annotation placed on a chart layer. One anchor point gives its date and value position,
 * and a pixel width and height give its box, which a text item and a bounding rectangle draw
 * through GetData. The object writes itself to XML and reads itself back. It tracks selection:
 * selection entering from outside is redirected to the border, and selecting the text from inside
 * opens in-place editing. Dragging converts the anchor to pixels, adds the offset and converts
 * back. OnConnected and OnDisconnected add and remove both visual items and the selection listener
 * on the layer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Windows.Forms;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
    [Serializable]
    public class TextObject : LayerObject, IDisposable, Saveable, ManipulableObject, ControlPoints2, DomObjectContainer, RectVisualObjectDataSource, Annotation
    {
        /// <summary>
        /// Size starts at the field defaults of 50 by 50. The font size of -1 is the same value a
        /// version 1 file loads with.
        /// </summary>
        public TextObject()
        {
            myTextItem = new TextItem(this, Color.Black, -1, this);
            myBoundingRectangle = new RectangleItem(this, Color.Black, this);
            myBoundingRectangle.PointsVisible = false;
        }

        #region Persistence

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
        {
            using (new XmlWriteBlock(writer, "TextAnnotation"))
            {
                // The reading constructor accepts versions 1 and 2, and only version 2 carries
                // FontSize. The element order written here must match the order read there.
                writer.WriteAttributeString("Version", "2");

                myControlPoint.Save(writer, sharedObjects);
                XmlUtils.WriteColorElement(writer, "Color", myTextItem.Color);
                XmlUtils.WriteFloatElement(writer, "FontSize", myTextItem.FontSize);
                XmlUtils.WriteIntElement(writer, "Width", myWidth);
                XmlUtils.WriteIntElement(writer, "Height", myHeight);

                using (new XmlWriteBlock(writer, "Text"))
                {
                    // Text is stored as a count followed by one Line element per CRLF-separated
                    // line; the reader joins the lines back with CRLF.
                    string[] lines = Split(myTextItem.Text, "\r\n");

                    XmlUtils.WriteIntElement(writer, "Length", lines.Length);

                    foreach (string line in lines)
                        XmlUtils.WriteAttributeOnlyElement(writer, "Line", line);
                }
            }
        }

        /// <summary>
        /// Splits on CRLF. For example, "a\r\nb" gives ["a", "b"], and "\r\n\r\nx" gives ["", "",
        /// "x"]. A trailing CRLF, as in "a\r\n", gives only ["a"], and an empty string gives an
        /// empty array.
        /// </summary>
        private static string[] Split(string text, string delimiter)
        {
            ArrayList result = new ArrayList();

            int cur = 0;

            while (cur < text.Length)
            {
                int next = text.IndexOf("\r\n", cur);
                if (next == -1)
                {
                    result.Add(text.Substring(cur));
                    break;
                }

                result.Add(text.Substring(cur, next - cur));
                // Skips the two CRLF characters so the next search starts after the break.
                cur = next + 2;
            }

            return (string[])result.ToArray(typeof(string));
        }

        /// <summary>
        /// Reads elements in the order Save writes them: control point, color, font size (version 2
        /// only), width, height, then the counted lines.
        /// </summary>
        public TextObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
        {
            using (XmlReadBlock block = new XmlReadBlock(reader, "TextAnnotation"))
            {
                int version = int.Parse(block.GetAttribute("Version"));
                Param.Check(version == 1 || version == 2);

                myControlPoint.Read(reader);

                Color color = XmlUtils.ReadColorElement(reader, "Color");

                float fontSize;
                // Version 1 files have no FontSize element, so they fall back to -1, the same
                // value the default constructor uses.
                if (version >= 2)
                    fontSize = XmlUtils.ReadFloatElement(reader, "FontSize");
                else
                    fontSize = -1;

                // These reads keep the reader positioned past the Width and Height elements that
                // Save writes.
                XmlUtils.ReadIntElement(reader, "Width");
                XmlUtils.ReadIntElement(reader, "Height");

                myTextItem = new TextItem(this, color, fontSize, this);
                myBoundingRectangle = new RectangleItem(this, Color.Black, this);
                myBoundingRectangle.PointsVisible = false;
                myMoving = false;

                using (new XmlReadBlock(reader, "Text"))
                {
                    int length = XmlUtils.ReadIntElement(reader, "Length");

                    string[] lines = new string[length];

                    for (int i = 0; i < length; i++)
                        lines[i] = XmlUtils.ReadAttributeOnlyElement(reader, "Line");

                    StringBuilder text = new StringBuilder();

                    // Rejoins lines with CRLF between them, with no trailing break; zero lines
                    // give an empty string.
                    if (lines.Length != 0)
                        text.Append(lines[0]);

                    for (int i = 1; i < lines.Length; i++)
                    {
                        text.Append("\r\n");
                        text.Append(lines[i]);
                    }

                    myTextItem.Text = text.ToString();
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies position, colors, font size, text and size from other. The copy is not attached
        /// to any layer here; Copy does that.
        /// </summary>
        public TextObject(TextObject other)
        {
            myControlPoint.SetTo(other.GetPoint(0).GetDateTime(), other.GetPoint(0).GetValue());
            myTextItem = new TextItem(this, other.Editor.Color, other.Editor.FontSize, this);
            myBoundingRectangle = new RectangleItem(this, other.BoundRect.Color, this);
            myTextItem.Text = other.Editor.Text;
            myBoundingRectangle.PointsVisible = false;
            myWidth = other.myWidth;
            myHeight = other.myHeight;
        }

        public VisualObject[] GetVisualObjects()
        {
            VisualObject[] visualObjects = new VisualObject[2];
            visualObjects[0] = myTextItem;
            visualObjects[1] = myBoundingRectangle;
            return visualObjects;
        }

        public string GetShortName()
        {
            return "Text";
        }

        public string GetLongName()
        {
            return GetShortName();
        }

        public bool HasFirstTime
        {
            get
            {
                return false;
            }
        }

        public void Dispose()
        {
            myTextItem.Dispose();
            myBoundingRectangle.Dispose();
        }

        /// <summary>
        /// Runs on each selection change of the layer. When the new selection belongs to this
        /// object but the previous one was null or owned elsewhere, the selection is moved to the
        /// border rectangle. A TextItem marked FirstTime skips that redirect. Selecting the text
        /// item otherwise opens the in-place editor. When selection moves away from this object's
        /// text or border, the editor is hidden.
        /// </summary>
        public void selChanged(object before, object after)
        {
            object afterVobj = after as VisualObject;

            object beforeVobj = before as VisualObject;

            TextItem afterItem = after as TextItem;

            bool afterItemIsFirstTime = afterItem != null && afterItem.FirstTime;

			if (afterVobj != null && ((VisualObject)afterVobj).Owner == this)
			{
				if (!afterItemIsFirstTime && (beforeVobj == null || ((VisualObject)beforeVobj).Owner != this))
				{
					// Returning here keeps the editor closed on the selection that enters the
					// object.
					myLayer.LayerGroup.SelectionManager.SelectedObject = myBoundingRectangle;
					
					return;
				}
					
				if (afterItem != null)
				{
					myTextItem.ShowInPlaceEdit();
				}
			}
			else
			{
				if (before is TextItem || before is RectangleItem)
                    if (((VisualObject)beforeVobj).Owner == this)
                        myTextItem.HideInPlaceEdit();
			}
        }

        /// <summary>
        /// Both items are flagged together so the text and its border always show the same selected
        /// state.
        /// </summary>
        public void OnDeselected()
        {
            myBoundingRectangle.ForceSelected = false;
            myTextItem.ForceSelected = false;
        }

        public void OnSelected()
        {
            myBoundingRectangle.ForceSelected = true;
            myTextItem.ForceSelected = true;
        }

        /// <summary>
        /// Reverses OnConnected and clears the layer, so it needs a preceding OnConnected.
        /// </summary>
        public void OnDisconnected()
        {
            myLayer.RemoveVisualObject(myBoundingRectangle);
            myLayer.RemoveVisualObject(myTextItem);

            myLayer.SelectionManager.SelectionChanged -= selChanged;

            myLayer = null;
        }

        public void OnConnected(Layer layer)
        {
            Param.NotNull(layer);
            
            myLayer = layer;
            myLayer.AddVisualObject(myBoundingRectangle);
            myLayer.AddVisualObject(myTextItem);
            myLayer.SelectionManager.SelectionChanged += selChanged;
        }

        public Layer Layer
        {
            get
            {
                return myLayer;
            }
        }

        /// <summary>
        /// Unlike OnConnected, this only passes the layer to both items; it neither adds them to
        /// the layer nor subscribes to selection changes.
        /// </summary>
        public void SetLayer(Layer layer)
        {
            myLayer = layer;
            myTextItem.OnConnected(layer);
            myBoundingRectangle.OnConnected(layer);
        }

        public void MovePoint(int x, int y, int pt)
        {
        }

        public int IsAnyHit(int x, int y)
        {
            return -1;
        }

        public ControlPoint GetPoint(int index)
        {
            Param.Check(index == 0);
            return myControlPoint;
        }

        /// <summary>
        /// Adds the duplicate to this object's layer, so a connected layer is required, and returns
        /// the duplicate's border as the handle to manipulate.
        /// </summary>
        public WithControlPoints Copy()
        {
            TextObject result = new TextObject(this);
            myLayer.AddLayerObject(result);
            return result.BoundRect;
        }

		public void SetEndDrag()
		{
			myMoving = false;
		}

        /// <summary>
        /// Snapshots the anchor. Move then offsets from this snapshot rather than from the current
        /// point, so its x and y are totals since the drag began.
        /// </summary>
        public void SetStartDrag(int x, int y)
        {
            myTextItem.HideInPlaceEdit();
            myDragControlPoint = new AnchorPoint(myControlPoint);
            myMoving = true;
        }

        /// <summary>
        /// Requires SetStartDrag first, which sets myDragControlPoint. Example: an anchor at pixel
        /// (120, 80) when the drag started, with offsets (5, -3), moves to the date and value at
        /// pixel (125, 77). Zero offsets skip the graphics work.
        /// </summary>
        public void Move(int x, int y)
        {
            if (x != 0 || y != 0)
            {
                using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
                {
                    LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
                    myControlPoint.SetTo(context.XTODateTime(context.DateTimeToXMid(myDragControlPoint.GetDateTime()) + x), context.YToValue((int)context.ValueToY(myDragControlPoint.GetValue()) + y));
                    myLayer.LayerGroup.Invalidate();
                }
            }
        }

        public int Count
        {
            get
            {
                return 8;
            }
        }

        public bool IsMoving
        {
            get
            {
                return myMoving;
            }
        }

        public void SetStartPosition(Point startposition)
        {
            using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);
                // Converts the click pixel into the anchor's date and value, so later zooming or
                // scrolling keeps the text tied to the data.
                myControlPoint.SetTo(context.XTODateTime(startposition.X), context.YToValue(startposition.Y));
            }
        }

        /// <summary>
        /// Call after SetStartPosition. Size is the pixel offset from the anchor, so an end point
        /// above or left of it gives a negative size. Example: an anchor at x=100 and an end at
        /// x=160 give a width of 60.
        /// </summary>
        public void SetEndPosition(Point endposition)
        {
            using (Graphics gr = myLayer.LayerGroup.Host.CreateGraphics())
            {
                LayerRenderingContext context = myLayer.GetLayerRenderingContext(gr, myLayer.LayerGroup.Host.RenderingContext);

                int x = context.DateTimeToXMid(myControlPoint.GetDateTime());
                int y = (int)context.ValueToY(myControlPoint.GetValue());

                myWidth = endposition.X - x;
                myHeight = endposition.Y - y;
            }
        }

        public bool StillDrawing
        {
            get
            {
                return myStillDrawing;
            }
            set
            {
                myStillDrawing = value;
            }
        }

        public void SetStartSelection()
        {
            myLayer.LayerGroup.SelectionManager.SelectedObject = myTextItem;
        }

        /// <summary>
        /// Note the parameter order: height comes before width.
        /// </summary>
        public void NewSize(int height, int width)
        {
            myWidth = width; 
            myHeight = height;
        }

        /// <summary>
        /// Serves both visual items. The rectangle's top-left is the anchor's pixel position, and
        /// its size is myWidth by myHeight. For the border, the editor's AdjustSize runs first. The
        /// visible date range is widened on each side by the width plus
        /// DrawingTweaks.HighlightSize, so a box anchored just off-screen still gets a rectangle.
        /// Outside that range, InvalidRectangleF.Instance is returned.
        /// </summary>
        RectangleF RectVisualObjectDataSource.GetData(VisualObject vobj, LayerRenderingContext context)
        {
            TextObject to = vobj.Owner as TextObject;
            if (to != null && vobj is RectangleItem)
                to.Editor.AdjustSize();

            ControlPoints obj = (ControlPoints)vobj.Owner;

            ControlPoint dataPt = obj.GetPoint(0);

            DateTime start = context.XTODateTime(-myWidth - DrawingTweaks.HighlightSize);
            DateTime end = context.XTODateTime(context.ClientSize.Width + myWidth + DrawingTweaks.HighlightSize);

            if (dataPt.GetDateTime() < start 
                || dataPt.GetDateTime() > end)
                return InvalidRectangleF.Instance;

            int x = context.DateTimeToXMid(dataPt.GetDateTime());
            int y = (int)context.ValueToY(dataPt.GetValue());

            return new RectangleF(x, y, myWidth, myHeight);
        }

       
        public int Width
        {
            get
            {
                return myWidth;
            }
            set
            {
                // Acts only on a real change; NewSize then stores the same two values again.
                if (myWidth != value)
                {
                    myWidth = value;
                    NewSize(myHeight, myWidth); 
                }
            }
        }

        public int Height
        {
            get
            {
                return myHeight;
            }
            set
            {
                if (myHeight != value)
                {
                    myHeight = value;
                    NewSize(myHeight, myWidth);
                }
            }
        }
        

        public TextItem Editor
        {
            get
            {
                return myTextItem;
            }
        }

        public RectangleItem BoundRect
        {
            get
            {
                return myBoundingRectangle;
            }
        }

        public void GetDomSubObjects(DomObjectCollection collection)
        {
            collection.Add("Text border", myBoundingRectangle);
            collection.Add("Text", myTextItem);
        }

        public Size GetSize()
        {
            return new Size(myWidth, myHeight);
        }

        private Layer myLayer;
        private AnchorPoint myDragControlPoint;
        /// <summary>
        /// GetPoint returns this same instance, which is updated in place through SetTo, so holders
        /// of it see every move.
        /// </summary>
        private readonly AnchorPoint myControlPoint = new AnchorPoint(false);
        private bool myStillDrawing;
        private int myWidth = 50;
        private int myHeight = 50;
        private readonly TextItem myTextItem;
        private readonly RectangleItem myBoundingRectangle;
        /// <summary>
        /// True between SetStartDrag and SetEndDrag, and exposed through IsMoving.
        /// </summary>
        private bool myMoving;
    }
}
