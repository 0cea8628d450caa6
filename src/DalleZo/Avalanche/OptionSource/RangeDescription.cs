/*
 * Describes the ranges and Y axes that option-source charts and grids work with.
 * VisualObjectsHolder keeps a serializable list of chart-tool strings for each axis name. Each
 * RangeDescription creates its own holder, and the VisualObjects property can replace it with a
 * shared one. RangeDescription also carries the increments, decimal places and the last begin, end
 * and step values. YAxisDescription is a small value type with an Empty marker value.
 */
using System;
using System.Collections;

namespace DalleZo.Avalanche.OptionSource
{
  [Serializable]
  public class VisualObjectsHolder
  {
    public void RemoveVisualObjects(string axisName)
    {
		  myVisualObjects.Remove(axisName);
    }
	  /// <summary>
	  /// Keeps only the IChartTool members of visualObjects, each turned into a string by
	  /// ChartToolFactory, so the stored list holds plain strings and other objects are dropped.
	  /// Any earlier list for the axis is replaced.
	  /// </summary>
	  public void AddVisualObjects(string axisName, ArrayList visualObjects)
	  {
		  ArrayList list = new ArrayList();
      // The foreach casts every element to IVisualObject, so an element of another type throws
      // InvalidCastException.
      foreach(IVisualObject o in visualObjects)
      {
        if (o is IChartTool)
        {
          list.Add(ChartToolFactory.ChartToolToString((IChartTool)o));
        }
      }
      // Hashtable.Add throws on an existing key, so the old entry is removed first. Remove on an
      // absent key does nothing.
      myVisualObjects.Remove(axisName);
		  myVisualObjects.Add(axisName, list);
	  }
	  public ArrayList GetVisualObjects(string axisName)
	  {
		  // Returns null for an axis that was never added or was removed. A stored list contains
		  // the tool strings, not the visual objects themselves.
		  return (ArrayList)(myVisualObjects[axisName]);
	  }

    private Hashtable myVisualObjects = new Hashtable();
  }

	public class RangeDescription
	{
		public EOSXRangeType RangeType;
		public string Name;
		public EUpDownType	BeginEndUpDownType;
		public EUpDownType	StepUpDownType;
		public double	BeginEndIncrement;
		public double	StepIncrement;
    public int DecimalPlaces;
    public bool ShowChartMarker;
    public object LastBeginValue;
    public object LastStepValue;
    public object LastEndValue;
    public string ShortName
    {
      get { return myShortName; }
    }
    public string Description
    {
      get 
      {
        // A non-empty name from the callback overrides the stored description. A null callback, or
        // one that returns null or "", falls back to myDescription.
        if (mySymbolNameCallback != null)
        {
          string sName = mySymbolNameCallback();
          if (sName != null && sName.Length > 0) return sName;
        }
        return myDescription;
      }
    }
    public string ShortDescription
    {
      get
      {
        // Follows the same rule as Description, but falls back to the short name instead.
        if (mySymbolNameCallback != null)
        {
          string sName = mySymbolNameCallback();
          if (sName != null && sName.Length > 0) return sName;
        }
        return myShortName;
      }
    }

    public RangeDescription(StringCallbackDelegate snCallback, EOSXRangeType rangeType, string name, string shortName, string description, EUpDownType beginEndUpDownType, EUpDownType stepUpDownType, double beginEndIncrement, double stepIncrement, int decimalPlaces, bool showChartMarker)
		{
			RangeType = rangeType;
			Name = name;
      myShortName = shortName;
      myDescription = description;
      BeginEndUpDownType = beginEndUpDownType;
			StepUpDownType = stepUpDownType;
			BeginEndIncrement = beginEndIncrement;
			StepIncrement = stepIncrement;
      DecimalPlaces = decimalPlaces;
      ShowChartMarker = showChartMarker;
      LastBeginValue = null;
      LastStepValue = null;
      LastEndValue = null;
      mySymbolNameCallback = snCallback;
      myVisualObjects = new VisualObjectsHolder();
		}
		/// <summary>
		/// Copies the settings and the callback. LastBeginValue, LastStepValue and LastEndValue are
		/// reset to null, and the copy gets a new empty VisualObjectsHolder, so visual objects are
		/// not carried over.
		/// </summary>
		public RangeDescription(RangeDescription rd) : 
      this( rd.mySymbolNameCallback, rd.RangeType, rd.Name, rd.myShortName, rd.myDescription,
            rd.BeginEndUpDownType, rd.StepUpDownType, 
            rd.BeginEndIncrement, rd.StepIncrement, rd.DecimalPlaces, rd.ShowChartMarker )
		{
		}
    public override string ToString()
    {
      return Name;
    }
    public void SetBESValues(object begin, object end, object step)
    {
      LastBeginValue = begin;
      LastEndValue = end;
      LastStepValue = step;
    }
	  public VisualObjectsHolder VisualObjects
	  {
		  get
		  {
			  return myVisualObjects;
		  }
		  set
		  {
			  if (myVisualObjects != value) myVisualObjects = value;
		  }
	  }
    /// <summary>
    /// Equality looks only at RangeType, so two descriptions with different names but the same type
    /// compare equal. A null operand equals only null, as the callers' null checks expect.
    /// </summary>
    public static bool operator == (RangeDescription rd1, RangeDescription rd2)
    {
      if ((object)rd1 == null || (object)rd2 == null)
        return (object)rd1 == (object)rd2;
      return rd1.RangeType == rd2.RangeType;
    }
    public static bool operator != (RangeDescription rd1, RangeDescription rd2)
    {
      return !(rd1 == rd2);
    }
    public override int GetHashCode()
    {
      return base.GetHashCode ();
    }

    private StringCallbackDelegate mySymbolNameCallback = null;
    private string myDescription;
    private string myShortName;
    private VisualObjectsHolder myVisualObjects;
	};

  public struct YAxisDescription
  {
    public EYAxisType AxisType;
    public string AxisName;
    public string Description;

    public YAxisDescription(EYAxisType axisType, string axisName, string description)
    {
      AxisType = axisType;
      AxisName = axisName;
      Description = description;
    }

    public override string ToString()
    {
      return AxisName;
    }

    /// <summary>
    /// Empty is a PL axis with a null name and description. IsEmpty checks exactly these three
    /// values, so a PL axis that has any name is not empty.
    /// </summary>
    public static YAxisDescription Empty
    {
      get { return new YAxisDescription(EYAxisType.PL, null, null); }
    }
    public static bool IsEmpty(YAxisDescription yAxis)
    {
      return yAxis.AxisType == EYAxisType.PL && yAxis.AxisName == null && yAxis.Description == null;
    }

  }
}
