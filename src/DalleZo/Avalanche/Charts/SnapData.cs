/*
 * Describes a point a chart snapped to: a time, a value, and optional screen coordinates, where
 * DateTime.MinValue and NaN mark the unset parts. Equality counts NaN as equal to NaN, so Zero,
 * which is entirely unset, equals itself and agrees with IsEmpty.
 */
using System;
using DalleZo.Utility;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.Charts {
  public struct SnapData {
    public SnapData(DateTime dt, Double val) {
      DTime = dt;
      Value = val;
      // Without coordinates, X and Y are left unset as NaN rather than 0, so IsEmpty and Zero can
      // still recognise them as unset.
      X = float.NaN;
      Y = float.NaN;
    }

    public SnapData(DateTime dt, Double val, float x, float y) {
      DTime = dt;
      Value = val;
      X = x;
      Y = y;
    }

    public static SnapData Zero {
      get { return new SnapData(DateTime.MinValue, Double.NaN, float.NaN, float.NaN); }
    }
    /// <summary>
    /// Plain == is false for NaN == NaN; the NaN clause makes two unset values compare equal.
    /// </summary>
    private static bool equal(double a, double b) {
      return a == b ||
        double.IsNaN(a) && double.IsNaN(b) ||
        double.IsNegativeInfinity(a) && double.IsNegativeInfinity(b) ||
        double.IsPositiveInfinity(a) && double.IsPositiveInfinity(b);
    }

    private static bool equal(float a, float b) {
      return a == b ||
        float.IsNaN(a) && float.IsNaN(b) ||
        float.IsNegativeInfinity(a) && float.IsNegativeInfinity(b) ||
        float.IsPositiveInfinity(a) && float.IsPositiveInfinity(b);
    }


    public static bool operator ==(SnapData valA, SnapData valB) {
      bool dTimeEqual = valA.DTime == valB.DTime;
      bool valueEqual = equal(valA.Value, valB.Value);
      bool xEqual = equal(valA.X, valB.X);
      bool yEqual = equal(valA.Y, valB.Y);

      return dTimeEqual && valueEqual && xEqual && yEqual;
    }

    public static bool operator !=(SnapData valA, SnapData valB) {
      return !(valA == valB);
    }

    public override bool Equals(Object data) {
      // The unboxing cast throws if data is null or is not a SnapData.
      return (this == (SnapData)data);
    }

    public override int GetHashCode() {
      if (this == Zero) {
        return 0;
      } else {
        // Both factors are truncated to int, so the hash depends only on DTime and Value, and
        // equal instances hash alike; a Value of 2.7, for example, contributes 2.
        return (int)DTime.Ticks * (int)Value;
      }
    }

    public bool IsEmpty {
      get { 
        return DTime == DateTime.MinValue && 
        Double.IsNaN(Value) && 
        float.IsNaN(X) && 
        float.IsNaN(Y); 
      }
    }
  
    public DateTime DTime;
    public Double Value;
    public float X;
    public float Y;
  }
}
