/*
 * Creation tool that gives the base one-control-point tool a factory for Up callouts and labels
 * the resulting undo action "Callout Up".
 */
using System ;

using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// <summary>
  /// Represents a callout creation tool, with up triangle.
  /// </summary>
  [Serializable]
	public class CalloutToolUp : ObjectWithOneControlPointCreationTool
	{
    public CalloutToolUp(Chart chart) : base(chart, new LayerObjectWithOneControlPointFactory(CreateObject))
    {
      myActionDescription = "Callout Up";
    }

    private static LayerObjectWithOneControlPoint CreateObject()
    {
      return new CalloutObject(CalloutType.Up);
    }

    public override Type CreatorType { get { return myCreatorType; } set { myCreatorType = value; } }
    /// <summary>
    /// Static, so a creator type set through any instance is shared by every CalloutToolUp.
    /// </summary>
    private static Type myCreatorType = null;
	}
}
