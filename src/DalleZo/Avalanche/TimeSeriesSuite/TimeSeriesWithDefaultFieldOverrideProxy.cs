/*
 * Exposes an inner time series under a chosen default field. When the inner series has a
 * same-named int field (names compared upper-cased with the invariant culture), iterators are
 * wrapped so that reads of the chosen field return a double, taken from the int form or else the
 * long form. In that case the field list shows the chosen field in place of the inner one. A
 * same-named field of another type is listed as it is and read through the base proxy.
 */
using System;
namespace DalleZo.Avalanche.TimeSeriesSuite {
  [Serializable]
  public class TimeSeriesWithDefaultFieldOverrideProxy : TimeSeriesProxy {
    public TimeSeriesWithDefaultFieldOverrideProxy(TimeSeries inner, TimeSeriesField field) : base(inner) {
      myField = field;
    }
    public override TimeSeriesIterator GetSmallerOrEqualIterator(DateTime d) {
      string qName = myField.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
      foreach(TimeSeriesField f in InnerSeries.Fields) {
        if(f.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == qName && f.FieldType == typeof(int)) {
          return new FieldOverrideIterator(InnerSeries.GetSmallerOrEqualIterator(d), myField);
        }
      }
      return base.GetSmallerOrEqualIterator(d);
    }
    public override TimeSeriesField DefaultField {
      get { return myField; }
    }
    public override TimeSeriesField[] Fields {
      get {
        string qName = myField.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
        foreach(TimeSeriesField f in InnerSeries.Fields) {
          if(f.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) == qName) {
            if (f.FieldType == typeof(int)) {
              return new TimeSeriesField[]{myField};
            } else {
              return new TimeSeriesField[]{f};
            }
          }
        }
        // No same-named field means an empty field list, even though DefaultField still returns
        // myField.
        return new TimeSeriesField[0];
      }
    }

    /*************************************
     * 
     * Internal classes
     * 
     *************************************/
    private class FieldOverrideIterator : MarshalByRefObject, TimeSeriesIterator {
      public FieldOverrideIterator(TimeSeriesIterator innerIterator, TimeSeriesField field) {
        myInnerIterator = innerIterator;
        myField = field;
        myIntField = new TimeSeriesField(myField.Name, typeof(int));
        myLongField = new TimeSeriesField(myField.Name, typeof(long));
      }

      /// <summary>
      /// A null lease makes the remoting runtime keep this iterator alive indefinitely instead of
      /// collecting it when a lease expires.
      /// </summary>
      public override object InitializeLifetimeService() {
        return null;
      }

      public bool Increment() { 
        return myInnerIterator.Increment();
      }
      
      public bool Decrement() {
        return myInnerIterator.Decrement();
      }
      
      public bool IsAtHead() {
        return myInnerIterator.IsAtHead();
      }
      
      public DateTime Time {
        get {
          return myInnerIterator.Time;
        }
      }

      /// <summary>
      /// Only requests for the chosen field are converted, and MinValue of int or long counts as no
      /// value. Example: an int read of 42 gives 42.0; an int read of int.MinValue with a long read
      /// of 7 gives 7.0; both at MinValue give NaN. Both reads happen before either is checked.
      /// </summary>
      public object ReadField(TimeSeriesField field) {
        if(field == myField) {
          int k = myInnerIterator.ReadIntField(myIntField);
          long l = myInnerIterator.ReadLongField(myLongField);
          if(k != int.MinValue) {
            return (double) k;
          } else if(l != long.MinValue) {
            return (double) l;
          } else {
            return double.NaN;
          }
        } else {
          return myInnerIterator.ReadField(field);
        }
      }
      
      public int ReadIntField(TimeSeriesField field) {
        return myInnerIterator.ReadIntField(field);
      }

      public long ReadLongField(TimeSeriesField field) {
        return myInnerIterator.ReadLongField(field);
      }

      /// <summary>
      /// The same conversion as ReadField, returned as an unboxed double.
      /// </summary>
      public double ReadDoubleField(TimeSeriesField field) {
        if(field == myField) {
          int k = myInnerIterator.ReadIntField(myIntField);
          long l = myInnerIterator.ReadLongField(myLongField);
          if(k != int.MinValue) {
            return k;
          } else if(l != long.MinValue) {
            return l;
          } else {
            return double.NaN;
          }
        } else {
          return myInnerIterator.ReadDoubleField(field);
        }
      }

      /// <summary>
      /// The copy wraps a copy of the inner iterator with the same field, so it keeps the override.
      /// </summary>
      public TimeSeriesIterator MakeCopy() {
        return new FieldOverrideIterator(myInnerIterator.MakeCopy(), myField);
      }

      private TimeSeriesIterator myInnerIterator;
      private TimeSeriesField myField;
      private TimeSeriesField myIntField;
      private TimeSeriesField myLongField;
    }

    private TimeSeriesField myField;
  }
}
