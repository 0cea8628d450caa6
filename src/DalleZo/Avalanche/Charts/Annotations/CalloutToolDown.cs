/*
 * Creation tool that gives the base one-control-point tool a factory for Down callouts and labels
 * the resulting undo action "Callout Down".
 */
using System ;

using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// <summary>
  /// Represents a Callout creation tool, with down triangle.
  /// </summary>
  [Serializable]
	public class CalloutToolDown : ObjectWithOneControlPointCreationTool
	{
    public CalloutToolDown(Chart chart) : base(chart, new LayerObjectWithOneControlPointFactory(CreateObject))
    {
        myActionDescription = "Callout Down";
    }

    private static LayerObjectWithOneControlPoint CreateObject()
    {
      return new CalloutObject(CalloutType.Down);
    }
    
    public override Type CreatorType { get { return myCreatorType; } set { myCreatorType = value; } }
    /// <summary>
    /// Static, so a creator type set through any instance is shared by every CalloutToolDown.
    /// </summary>
    private static Type myCreatorType = null;
  }
}
