/*
 * Annotation tool that creates a one-control-point object on each left click, using a factory
 * supplied by subclasses. It hands control back to the chart's current tool on Escape or a right
 * click. Each new object is put on the top layer only long enough to be positioned and selected.
 * It is then taken off and added again through an undoable action, and the tool stays active for
 * further clicks.
 */
using System ;
using System.Drawing ;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// <summary>
  /// Represents a creation tool for objects with one control point.
  /// Child classes are specific object creators
  /// </summary>
	[Serializable]
  public class ObjectWithOneControlPointCreationTool : AnnotationTool
  {
    /// <summary>
    /// Non-null only while OnClick is building an object.
    /// </summary>
    protected LayerObjectWithOneControlPoint myNewObject = null;
    protected LayerObjectWithOneControlPointFactory myObjectFactory;
    protected string myActionDescription;
    
    public ObjectWithOneControlPointCreationTool(Chart chart, LayerObjectWithOneControlPointFactory objectFactory) :
    base(chart)
    {
      // A factory is required, since every left click calls it.
      Param.NotNull(objectFactory);
      myObjectFactory = objectFactory;
    }

    public override void OnKeyPress(LayerGroup layerGroup, KeyPressEventArgs key)
    {
      if(key.KeyChar.Equals((char) 27)) //ESC => escape to selector
      {
        key.Handled = true;
        this.Cancel();
        // After cancelling, ChartTool receives a mouse move with no buttons at the cursor's
        // current client position.
        Point pt = ((Control) this.Chart.Host).PointToClient(Cursor.Position);
        this.Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
        return;
      }
      else
        base.OnKeyPress(layerGroup, key);
    }

    public override ManipulableObject GetManipulatedObject()
    {
      return myNewObject;
    }

    /// <summary>
    /// On left click create new object and do not remove tool.
    /// </summary>
    public override void OnClick(LayerGroup layerGroup, MouseEventArgs args)
    {
      // Left is tested first, so a click with both left and right buttons creates an object.
      if((args.Button & MouseButtons.Left) == MouseButtons.Left)
      {
        myNewObject = myObjectFactory();

        // The object must be on a layer before SetPosition and SetStartSelection. Both use the
        // layer to convert pixels and to reach the selection manager.
        layerGroup.TopLayer.AddLayerObject(myNewObject);
        myNewObject.SetPosition(new Point(args.X, args.Y));
        myNewObject.SetStartSelection();
        layerGroup.OnDataChanged();

        // The layer is read before removal and is then used to build the action that adds the
        // object back.
        Layer layer = myNewObject.Layer;
        layer.RemoveLayerObject(myNewObject);
        LayerObject theNewObject = myNewObject;
        // Cleared before Execute, so GetManipulatedObject returns null once the click has been
        // handled.
        myNewObject = null;
        UndoBuffer.Get.Execute(new AddNewObjectToExistingLayerAction(layer, theNewObject,
          myActionDescription, layer.ChartContext.Kit, layer.ChartContext.TimeSeriesProperties));
      }
      else if((args.Button & MouseButtons.Right) == MouseButtons.Right)
      {
        // A right click cancels the tool and passes ChartTool a mouse move at the cursor, just as
        // Escape does.
        this.Cancel();
        Point pt = ((Control) this.Chart.Host).PointToClient(Cursor.Position);
        this.Chart.ChartTool.OnMouseMove(layerGroup, new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y, 0));
      }
      else
        base.OnClick(layerGroup, args);
    }
  }
}
