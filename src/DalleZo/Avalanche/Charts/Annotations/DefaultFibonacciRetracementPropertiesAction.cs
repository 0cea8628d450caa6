/*
 * Undoable action that replaces the shared default Fibonacci retracement settings, held as static
 * fields on FibonacciRetrObject, with values captured at construction. Perform saves the current
 * defaults, installs the new ones, and returns another action of this class built from the saved
 * values. That action, when performed, restores the old defaults and in turn returns one that
 * reinstates these, so undo and redo can alternate. The four per-level arrays are copied on
 * construction, so later edits to the caller's arrays do not change the action.
 */
using System ;
using System.Drawing ;
using DalleZo.Utility.Undo ;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// Represents user actions on fibonacci default properties
  [Serializable]
  public class DefaultFibonacciRetracementPropertiesAction : DoAndUndoUserAction
  {
    #region Constructors
    /// Constructor
    /// <param name="percents"> new Percent levels</param>
    /// <param name="visibleRetracements"> new Visibility of levels</param>
    /// <param name="retracementColors"> new Colors of levels</param>
    /// <param name="retracementWidths"> new Widths of levels</param>
    /// <param name="displayControlLine"> display Control line</param>
    /// <param name="controlLineColor"> Color of control line</param>
    /// <param name="controlLineWidth"> Width of control line</param>
    /// <param name="displayVerticalLine"> display Vertical line</param>
    /// <param name="verticalLineColor"> Color of vertical line</param>
    /// <param name="verticalLineWidth"> Width of vertical line</param>
    /// <param name="displayPercents"> display Percent sign near retracement lines</param>
    /// <param name="displayPrices"> display Prices near retracements lines</param>
    /// <param name="extendRetracementsForever"> extend levels forever</param>
    /// <param name="extendRetracementsFactor"> extent percent factor</param>
    public DefaultFibonacciRetracementPropertiesAction(double[] percents,
      bool[] visibleRetracements, Color[] retracementColors, int[] retracementWidths,
      bool displayControlLine, Color controlLineColor, int controlLineWidth,
      bool displayVerticalLine, Color verticalLineColor, int verticalLineWidth,
      bool displayPercents, bool displayPrices,
      bool extendRetracementsForever, float extendRetracementsFactor)
    {
      // Each array gets a fresh array of its own length; the four lengths are kept independently.
      // A null argument throws when its Length is read.
      myPercents = new double [percents.Length] ;
      myVisibleRetracements = new bool [visibleRetracements.Length] ;
      myRetracementColors = new Color [retracementColors.Length] ;
      myRetracementWidths = new int [retracementWidths.Length] ;

      Array.Copy(percents, myPercents, percents.Length) ;
      Array.Copy(visibleRetracements, myVisibleRetracements, visibleRetracements.Length) ;
      Array.Copy(retracementColors, myRetracementColors, retracementColors.Length) ;
      Array.Copy(retracementWidths, myRetracementWidths, retracementWidths.Length) ;
      myDisplayControlLine = displayControlLine ;
      myControlLineColor = controlLineColor ;
      myControlLineWidth = controlLineWidth ;
      myDisplayVerticalLine = displayVerticalLine ;
      myVerticalLineColor = verticalLineColor ;
      myVerticalLineWidth = verticalLineWidth ;
      myDisplayPercents = displayPercents ;
      myDisplayPrices = displayPrices ;
      myExtendRetracementsForever = extendRetracementsForever ;
      myExtendRetracementsFactor = extendRetracementsFactor ;
    }
    #endregion

    #region Interface to UserAction implementation
    protected override DoAndUndoUserAction Perform()
    {
      // Fix rollback data
      double[] oldPercents = FibonacciRetrObject.ourPercents ;
      // Only the references to the current default arrays are captured here. The constructor of
      // the returned action then copies them.
      bool[] oldVisibleRetracements = FibonacciRetrObject.ourVisibleRetracements ;
      Color[] oldRetracementColors = FibonacciRetrObject.ourRetracementColors ;
      int[] oldRetracementWidths = FibonacciRetrObject.ourRetracementWidths ;
      bool oldDisplayControlLine = FibonacciRetrObject.ourDisplayControlLine ;
      Color oldControlLineColor = FibonacciRetrObject.ourControlLineColor ;
      int oldControlLineWidth = FibonacciRetrObject.ourControlLineWidth ;
      bool oldDisplayVerticalLine = FibonacciRetrObject.ourDisplayVerticalLine ;
      Color oldVerticalLineColor = FibonacciRetrObject.ourVerticalLineColor ;
      int oldVerticalLineWidth = FibonacciRetrObject.ourVerticalLineWidth ;
      bool oldDisplayPercents = FibonacciRetrObject.ourDisplayPercents ;
      bool oldDisplayPrices = FibonacciRetrObject.ourDisplayPrices ;
      bool oldExtendRetracementsForever = FibonacciRetrObject.ourExtendRetracementsForever ;
      float oldExtendRetracementsFactor = FibonacciRetrObject.ourExtendRetracementsFactor ;

      // Set new values
      FibonacciRetrObject.ourPercents = myPercents ;
      // The defaults take this action's own arrays by reference, not copies.
      FibonacciRetrObject.ourVisibleRetracements = myVisibleRetracements ;
      FibonacciRetrObject.ourRetracementColors = myRetracementColors ;
      FibonacciRetrObject.ourRetracementWidths = myRetracementWidths ;
      FibonacciRetrObject.ourDisplayControlLine = myDisplayControlLine ;
      FibonacciRetrObject.ourControlLineColor = myControlLineColor ;
      FibonacciRetrObject.ourControlLineWidth = myControlLineWidth ;
      FibonacciRetrObject.ourDisplayVerticalLine = myDisplayVerticalLine ;
      FibonacciRetrObject.ourVerticalLineColor = myVerticalLineColor ;
      FibonacciRetrObject.ourVerticalLineWidth = myVerticalLineWidth ;
      FibonacciRetrObject.ourDisplayPercents = myDisplayPercents ;
      FibonacciRetrObject.ourDisplayPrices = myDisplayPrices ;
      FibonacciRetrObject.ourExtendRetracementsForever = myExtendRetracementsForever ;
      FibonacciRetrObject.ourExtendRetracementsFactor = myExtendRetracementsFactor ;
      
      // The returned inverse holds the previous defaults. Performing it sets them back and yields
      // yet another inverse.
      return new DefaultFibonacciRetracementPropertiesAction(oldPercents, oldVisibleRetracements, 
        oldRetracementColors, oldRetracementWidths, oldDisplayControlLine,
        oldControlLineColor, oldControlLineWidth, oldDisplayVerticalLine,
        oldVerticalLineColor, oldVerticalLineWidth, oldDisplayPercents,
        oldDisplayPrices, oldExtendRetracementsForever,
        oldExtendRetracementsFactor) ;
    }

    public override string GetActionName()
    {
      // Fixed label for this action.
      return "Change Default Fibonacci Retracement Properties" ;
    }
    #endregion

    #region Private implementation
    /// <summary>
    /// Private copies made in the constructor and installed by Perform.
    /// </summary>
    private double[] myPercents ;
    private bool[] myVisibleRetracements ;
    private Color[] myRetracementColors ;
    private int[] myRetracementWidths ;
    private bool myDisplayControlLine, myDisplayVerticalLine, myDisplayPercents, myDisplayPrices ;
    private Color myControlLineColor, myVerticalLineColor ;
    private int myControlLineWidth, myVerticalLineWidth ;
    private bool myExtendRetracementsForever ;
    /// <summary>
    /// Stored as float to match the type of the static default it replaces.
    /// </summary>
    private float myExtendRetracementsFactor ;
    #endregion
  }
}
