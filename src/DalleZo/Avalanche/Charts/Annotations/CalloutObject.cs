/*
 * Models a callout annotation: one anchor point (a date and a value), an Up, Down or Plain type,
 * and a CalloutItem that draws it. OnConnected and OnDisconnected add the item to the layer's
 * visual objects and remove it. SetPosition, Move, Copy and SetStartSelection all need that layer
 * to map pixels to dates and values. Dragging takes three calls: SetStartDrag snapshots the
 * anchor, Move applies pixel offsets to that snapshot, and SetEndDrag ends the drag. The object is
 * saved and loaded as a versioned "Callout" XML element holding the anchor, type name and color.
 */
using System ;
using System.Drawing ;
using System.Xml ;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// <summary>
  /// Defines the type of the callout. An up callout, a down callout or a plain callout
  /// </summary>
	public enum CalloutType
	{
    /// <summary>
    /// Type names are written to XML and parsed back by name, so renaming a member breaks loading
    /// of saved callouts.
    /// </summary>
    Up,
    Down,
    Plain
	}

  /// <summary>
  /// Represents a callout. A callout is simple annotation used to point to a specific
  /// price of the chart. The callout consists in a colored circle with an eventual
  /// up or down triangle on top of it.
  /// </summary>
	[Serializable]
	public class CalloutObject : LayerObjectWithOneControlPoint, ControlPoints2
	{
    private Layer myLayer;
    private AnchorPoint myControlPoint;
    private AnchorPoint myDragControlPoint;
    private CalloutItem myItem;
    private CalloutType myType;
    private bool myMoving;

    public CalloutObject(CalloutType type)
    {
      myType = type;
      // New callouts start with the color RGB (0, 192, 0).
      myItem = new CalloutItem(this,Color.FromArgb(0,192,0),myType);
      myControlPoint = new AnchorPoint(false);
    }

    /// <summary>
    /// Reads back what Save writes, in the same order: version, anchor point, type, then color. A
    /// version other than "1" fails Param.Check.
    /// </summary>
    public CalloutObject(RenderingContext renderingContext, Kit kit, TimeSeriesProperties timeSeriesProperties, XmlReader reader, IdToObjectMap sharedObjects)
    {
      using(XmlReadBlock block = new XmlReadBlock(reader, "Callout"))
      {
        Param.Check(block.GetAttribute("Version") == "1");

        myControlPoint = new AnchorPoint(reader, false);
        // Enum.Parse throws if the stored name is not a CalloutType member.
        myType = (CalloutType) Enum.Parse(typeof(CalloutType),XmlUtils.ReadAttributeOnlyElement(reader, "CalloutType"));
        myItem = new CalloutItem(this,XmlUtils.ReadColorElement(reader, "Color"),myType);
      }
    }

    /// <summary>
    /// The element order here must match the order read by the XML constructor.
    /// </summary>
    public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager)
    {
      using(new XmlWriteBlock(writer, "Callout"))
      {
        writer.WriteAttributeString("Version", "1");
        myControlPoint.Save(writer, sharedObjects);
        XmlUtils.WriteAttributeOnlyElement(writer, "CalloutType", myType.ToString());
        XmlUtils.WriteColorElement(writer, "Color", myItem.Color);
      }
    }

    /// <summary>
    /// Builds an independent object with the same type, color and anchor position; the copy is not
    /// connected to any layer.
    /// </summary>
    public CalloutObject(CalloutObject other)
    {
      myType = other.TypeOfCallout;
      myItem = new CalloutItem(this,other.Callout);
      myControlPoint = new AnchorPoint(other.GetPoint(0));
    }

		public VisualObject[] GetVisualObjects()
		{
      // There is exactly one visual object, the item.
      VisualObject[] result = {
        myItem
      };
      return result;
		}

    #region LayerObject implementation

    public string GetShortName()
    {
      return "Callout";
    }

    public string GetLongName()
    {
      return GetShortName();
    }

    public bool HasFirstTime { get { return false; } }

    public void OnDeselected()
    {
    }

    public void OnSelected()
    {
    }

    public void OnDisconnected()
    {
      // The item is removed while the layer reference is still set, and only then is the reference
      // dropped.
      myLayer.RemoveVisualObject(myItem);
      myLayer = null;
    }

    public void OnConnected(Layer layer)
    {
      myLayer = layer;
      myLayer.AddVisualObject(myItem);
    }

    public Layer Layer { get { return myLayer; } }

    #endregion

    #region IDisposable implementation
    public void Dispose()
    {
    }
    #endregion

    #region ManipulableObject implementation
    public void MovePoint(int x, int y, int pt)
    {
    }

    public int IsAnyHit(int x, int y)
    {
      return -1;
    }

    public ControlPoint GetPoint(int Index)
    {
      // Every index returns the one anchor point, matching Count of 1.
      return myControlPoint;
    }

    public WithControlPoints Copy()
    {
      CalloutObject c = new CalloutObject(this);
      // Adds the copy to this object's layer, which connects it. The copy's item is returned so
      // the caller gets the new drawn element.
      myLayer.AddLayerObject(c);
      return c.Callout;
    }

    public void SetEndDrag()
    {
      myMoving = false;
    }

    public void SetStartDrag(int x, int y)
    {
      // x and y are not used; the drag starts from a snapshot of the current anchor.
      myDragControlPoint = new AnchorPoint(myControlPoint);
      myMoving = true;
    }

    /// <summary>
    /// x and y are total pixel offsets since SetStartDrag and are applied to the snapshot, not the
    /// live anchor, so repeated calls don't accumulate. For example, (10, -5) puts the anchor at
    /// the date 10 pixels right of, and the value 5 pixels above, where the drag began. A zero
    /// offset leaves the anchor unchanged.
    /// </summary>
    public void Move(int x, int y)
    {
      if(x != 0 || y != 0)
      {
        using(Graphics g = this.myLayer.LayerGroup.Host.CreateGraphics())
        {
          LayerRenderingContext context = this.myLayer.GetLayerRenderingContext(g , this.myLayer.LayerGroup.Host.RenderingContext);
          myControlPoint.SetTo(context.XTODateTime(context.DateTimeToX(myDragControlPoint.GetDateTime()) + x),
                                   context.YToValue((int) context.ValueToY(myDragControlPoint.GetValue()) + y));
          this.myLayer.LayerGroup.Invalidate();
        }
      }
    }

    public int Count { get { return 1; } }
    public bool IsMoving { get { return myMoving; } }
    #endregion

    #region ObjectWithOneControlPoint implementation
    public void SetPosition(Point pt)
    {
      // Converts a client pixel to a date and value through a temporary Graphics from the host, so
      // the object must be connected.
      using(Graphics g = myLayer.LayerGroup.Host.CreateGraphics())
      {
        LayerRenderingContext context = myLayer.GetLayerRenderingContext(g, myLayer.LayerGroup.Host.RenderingContext);
        myControlPoint.SetTo(context.XTODateTime(pt.X), context.YToValue(pt.Y));
      }
    }

    public void SetStartSelection()
    {
      myLayer.LayerGroup.SelectionManager.SelectedObject = myItem;
    }

    public CalloutType TypeOfCallout
    {
      get { return myType; }
    }
    #endregion

    public CalloutItem Callout { get { return myItem; } }


    public void GetDomSubObjects(DomObjectCollection collection)
    {
      // The key is "Callout" followed by the type name, for example CalloutDown.
      string suffix = (myType == CalloutType.Down)?"Down":((myType == CalloutType.Up)?"Up":"Plain");
      collection.Add("Callout" + suffix, myItem);
    }
  }
}
