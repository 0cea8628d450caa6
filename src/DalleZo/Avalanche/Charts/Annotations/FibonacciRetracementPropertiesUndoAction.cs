/*
 * Captures one FibonacciRetrObject's current settings at construction and puts them back when
 * PerformUndoAction runs. The settings are visibility, factor, line color and width for each of 8
 * retracement levels, plus the control line, vertical line, label and extension options. After
 * restoring, it tells the object's layer that data changed. It then returns the user action it was
 * built with, so that action can be performed again as the redo.
 */
using System ;
using System.Drawing ;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
  /// Represents undo actions on fibonacci properties frame
  [Serializable]
  public class FibonacciRetracementPropertiesUndoAction : UndoAction
  {
    #region Constructors
    /// Constructor
    /// <param name="action">the user action to be undone</param>
    /// <param name="owner">the FibonacciRetrObject considered</param>
    public FibonacciRetracementPropertiesUndoAction(UserAction action, FibonacciRetrObject owner)
    {
      Param.NotNull(action);
      Param.NotNull(owner);

      myAction = action;
      myOwner = owner;

      // Levels 0 to 7 are read, so the owner must provide at least 8 retracement levels.
      for(int j = 0; j < 8; ++j)
      {
        myRetracementVisibleStates[j] = myOwner.GetVisibleState(j);
        myRetracementFactor[j] = myOwner.GetRetracementFactor(j);
        myLinesWidths[j] = myOwner.GetRetracementLine(j).Width;
        myLinesColors[j] = myOwner.GetRetracementLine(j).Color;
      }
      // get control line and vertical line properties
      myControlLineColor = myOwner.ControlLine.Color;
      myShowControlLine = myOwner.ShowControlLine;
      myControlLineWidth = myOwner.ControlLine.Width;
      myVerticalLineColor = myOwner.VerticalLine.Color;
      myShowVerticalLine = myOwner.ShowVerticalLine;
      myVerticalLineWidth = myOwner.VerticalLine.Width;
      myDisplayPercents = myOwner.DisplayPercents;
      myDisplayPrices = myOwner.DisplayPrices;
      myExtendForever = myOwner.ExtendForever;
      myExtendFactor = myOwner.ExtendFactor;
    }
    #endregion

    #region Interface to UndoAction implementation
    public string GetActionName()
    {
      return "Change Fibonacci Retracement Properties";
    }

    /// <summary>
    /// Writes back the saved values in the same order they were read, then calls
    /// Layer.OnDataChanged so the change is picked up.
    /// </summary>
    public UserAction PerformUndoAction()
    {
      // restore previous state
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
      myOwner.Layer.OnDataChanged();

      return myAction;
    }
    #endregion

    #region Private implementation
    [SerializeReferenceOnly]
    private FibonacciRetrObject myOwner;
    /// <summary>
    /// Handed back by PerformUndoAction as the action to redo.
    /// </summary>
    private UserAction myAction;
    /// <summary>
    /// These arrays are preallocated at 8 entries to match the loop bounds in both directions.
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
