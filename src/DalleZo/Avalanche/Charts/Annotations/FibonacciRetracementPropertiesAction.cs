using DalleZo.Utility;
using DalleZo.Utility.Undo;

using System ;
using System.Drawing ;
using System.Windows.Forms ;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// <summary>
  ///  Represents user actions on fibonacci retracement properties
  ///  Usage: Create a FibonacciRetracementAction supplying all needed
  ///  basic properties for a specific FibonacciRetrObject and
  ///  then call the PerformUserAction() method to set the new properties
  /// </summary>
  [Serializable]
  public class FibonacciRetracementPropertiesAction : UserAction
  {
    #region Constructors
    /// Constructor
    /// <param name="owner">the FibonacciRetrObject considered</param>
    /// <param name="retrVisible">array indicating the visible retracement status</param>
    /// <param name="retrfactor">array indicating the retracement factors</param>
    /// <param name="lineWidth">array indicating the width of each retracement</param>
    /// <param name="lineColor">array indicating the color of each retracement</param>
    /// <param name="showCtrlLine">whether or not to display the control line</param>
    /// <param name="ctrlLineColor">Control line color</param>
    /// <param name="ctrlLineWidth">Control line width</param>
    /// <param name="showVertLine">whether or not to display the vertical line</param>
    /// <param name="vertLineColor">Vertical line color</param>
    /// <param name="vertLineWidth">Vertical line width</param>
    /// <param name="displayPercent">whether or not to display percentage levels</param>
    /// <param name="displayPrices">whether or not to display prices</param>
    /// <param name="extendForever">tells whether or not the retracements go forever</param>
    /// <param name="extendFactor">tells the extending factor</param>
    public FibonacciRetracementPropertiesAction(FibonacciRetrObject owner,
      bool[] retrVisible, double[] retrfactor, int[] lineWidth, Color[] lineColor,
      bool showCtrlLine, Color ctrlLineColor, int ctrlLineWidth,
      bool showVertLine, Color vertLineColor, int vertLineWidth,
      bool displayPercent, bool displayPrices,
      bool extendForever, float extendFactor)
    {
      // Only the owner and the four arrays are checked here. The scalar values need no check.
      Param.NotNull(owner);
      Param.NotNull(retrVisible);
      Param.NotNull(retrfactor);
      Param.NotNull(lineWidth);
      Param.NotNull(lineColor);

      myOwner = owner;
      // CopyTo writes into fixed arrays of eight, so the source arrays must hold eight or fewer
      // items. A longer array throws, and a shorter one leaves the remaining levels false, zero or
      // empty.
      retrVisible.CopyTo(myRetracementVisibleStates, 0);
      retrfactor.CopyTo(myRetracementFactor, 0);
      lineWidth.CopyTo(myLinesWidths, 0);
      lineColor.CopyTo(myLinesColors, 0);
      myControlLineColor = ctrlLineColor;
      myShowControlLine = showCtrlLine;
      myControlLineWidth = ctrlLineWidth;
      myVerticalLineColor = vertLineColor;
      myShowVerticalLine = showVertLine;
      myVerticalLineWidth = vertLineWidth;
      myDisplayPercents = displayPercent;
      myDisplayPrices = displayPrices;
      myExtendForever = extendForever;
      myExtendFactor = extendFactor;
    }
    #endregion

    #region Interface to UserAction implementation
    /// <summary>
    /// The undo action is built first so that it captures the owner's properties before any of them
    /// are changed. Building it after the loop would only record the new values.
    /// </summary>
    public UndoAction PerformUserAction()
    {
      // Keep current properties in variables
      UndoAction undoAct = new FibonacciRetracementPropertiesUndoAction(this, myOwner);

      // Exactly eight retracement levels are applied. This matches the size of the arrays declared
      // below.
      for(int j = 0; j < 8; ++j)
      {
        myOwner.SetVisibleState(j, myRetracementVisibleStates[j]);
        myOwner.SetRetracementFactor(j, myRetracementFactor[j]);
        myOwner.GetRetracementLine(j).Color = myLinesColors[j];
        myOwner.GetRetracementLine(j).Width = myLinesWidths[j];
      }
      //set control line and vertical line properties
      myOwner.ShowControlLine = myShowControlLine;
      myOwner.ControlLine.Color = myControlLineColor;
      myOwner.ControlLine.Width = myControlLineWidth;
      myOwner.ShowVerticalLine = myShowVerticalLine;
      myOwner.VerticalLine.Color = myVerticalLineColor;
      myOwner.VerticalLine.Width = myVerticalLineWidth;
      myOwner.DisplayPercents = myDisplayPercents;
      myOwner.DisplayPrices = myDisplayPrices;
      myOwner.ExtendForever = myExtendForever;
      myOwner.ExtendFactor = myExtendFactor;
      // A single notification is raised after every property has been set, so the layer redraws
      // once with a consistent state.
      myOwner.Layer.OnDataChanged();

      // Performing the returned undo action restores the captured state and hands this action back
      // for redo.
      return undoAct;
    }

    public string GetActionName()
    {
      return "Change Fibonacci Retracement Properties";
    }
    #endregion

    #region Private implementation
    /// <summary>
    /// The owner is serialized by reference only, so undo and redo act on the live chart object and
    /// not on a copy.
    /// </summary>
    [SerializeReferenceOnly]
    private FibonacciRetrObject myOwner;
    /// <summary>
    /// All four per-level arrays have a fixed size of eight, which the loops in both the action and
    /// its undo depend on.
    /// </summary>
    private bool[] myRetracementVisibleStates = new bool[8];
    private double[] myRetracementFactor = new double[8];
    private bool myShowControlLine;
    private Color myControlLineColor;
    private int myControlLineWidth;
    private bool myShowVerticalLine;
    private Color myVerticalLineColor;
    private int myVerticalLineWidth;
    private bool myDisplayPercents;
    private bool myDisplayPrices;
    private int[] myLinesWidths = new int[8];
    private Color[] myLinesColors = new Color[8];
    private bool myExtendForever;
    private float myExtendFactor;
    #endregion
  }
}
