/*
 * Holds an aggregation, a time template and a filter, and raises TimeSeriesPropertiesChangedEvent
 * whenever a setter stores a different value. Custom serialization writes only the aggregation and
 * the template. The filter and any handlers are dropped, so a deserialized instance starts with no
 * filter and no subscribers.
 */
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using System.Runtime.Serialization;
using System;
using System.Collections.Generic;
using System.Text;

namespace DalleZo.Avalanche.TimeSeriesSuite {
  [Serializable]
  public class SimpleTimeSeriesProperties : TimeSeriesProperties, ISerializable, DalleZo.Utility.Undo.DomObject {
    public SimpleTimeSeriesProperties(Aggregation ag) {
      myAg = ag;
      myTimeTemplate = null;
      myFilter = null;
    }

    public SimpleTimeSeriesProperties(Aggregation ag, string timeTemplate) {
      myAg = ag;
      myTimeTemplate = timeTemplate;
    }

    public SimpleTimeSeriesProperties(Aggregation ag, string timeTemplate, TimeSeriesFilter filter) {
      myAg = ag;
      myTimeTemplate = timeTemplate;
      myFilter = filter;
    }

    /// <summary>
    /// Streams without a template entry make GetString throw, and the catch turns that into a null
    /// template. The filter always starts null here.
    /// </summary>
    public SimpleTimeSeriesProperties(SerializationInfo info, StreamingContext context) {
      myAg = (Aggregation) info.GetValue("myAg", typeof(object));
      try {
        myTimeTemplate = info.GetString("myTimeTemplate");
      } catch {
        myTimeTemplate = null;
      }
      myFilter = null;
    }

    public void GetObjectData(SerializationInfo info, StreamingContext context) {
      info.AddValue("myAg", myAg);
      info.AddValue("myTimeTemplate", myTimeTemplate);
      // myFilter is not serialized.
    }
    
    public Aggregation Aggregation {
      get {
        return myAg;
      }
      set {
        // Equal values return early, so no event fires for an assignment that changes nothing.
        if (myAg == value) return;
	
        myAg = value;
        if (myChangedHandlers != null) {
          myChangedHandlers(this);
        }
      }
    }

    public string TimeTemplate	{
      get {
	return myTimeTemplate;
      }
      set {
	// String == compares contents, so assigning an equal template raises nothing.
	if (myTimeTemplate == value) return;
	
	myTimeTemplate = value;
	if (myChangedHandlers != null) {
	  myChangedHandlers(this);
	}
      }
    }

    public TimeSeriesFilter FilterData {
      set {
        if (myFilter == value) return;
        myFilter = value;
        if (myChangedHandlers != null) {
          myChangedHandlers(this);
        }
      }
      get {
        return myFilter;
      }
    }
    
    /// <summary>
    /// Copies the parent's aggregation only while someone listens to this instance; with no
    /// handlers the parent's changes are ignored. Going through the Aggregation setter raises this
    /// instance's event in turn.
    /// </summary>
    public void OnParentTimeSeriesPropertiesChanged(TimeSeriesProperties parentProps) {
      if (myChangedHandlers != null && parentProps.Aggregation != myAg) this.Aggregation = parentProps.Aggregation;
    }
    
    public event TimeSeriesPropertiesChanged TimeSeriesPropertiesChangedEvent {
      add {
        myChangedHandlers = (TimeSeriesPropertiesChanged) System.Delegate.Combine(myChangedHandlers, value);
      }
      remove {
        myChangedHandlers = (TimeSeriesPropertiesChanged) System.Delegate.Remove(myChangedHandlers, value);
      }
    }
    
    private TimeSeriesPropertiesChanged myChangedHandlers;

    private Aggregation myAg;
    private string myTimeTemplate;
    private TimeSeriesFilter myFilter;
  }
}
