/*
 * Maps settings names to AdditionalSettings types, so that saved chart layouts can be turned back
 * into settings objects. The static constructor registers the known kinds, and Get finds a
 * requested name by substring against every registered key.
 */
using System;
using System.Collections;
using System.Runtime.Serialization.Formatters.Soap;
using DalleZo.Avalanche.TimeSeriesSuite;

using DalleZo.Utility;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Charts {
  public sealed class AdditionalSettingsCatalogue {
    private AdditionalSettingsCatalogue() {
    }
    
    /// <summary>
    /// Returns the type of the first registered key found anywhere inside name, or null if none
    /// matches. Hashtable order is unspecified, so when several keys occur in name, any one of them
    /// may win. A null name throws, because IndexOf is called on it.
    /// </summary>
    public static Type Get(String name) {
      foreach (String str in myNameToTypeMappings.Keys) {
        if (name.IndexOf(str) != -1) {
          return myNameToTypeMappings[str] as Type;
        }
      }
      return null;
    }

    public static void Put(String name, Type type) {
      myNameToTypeMappings[name] = type;
    }

    private static Hashtable myNameToTypeMappings = new Hashtable();

    static AdditionalSettingsCatalogue() {
      {
        Put(UpOrDownPlotAdditionalSettings.Name, typeof(UpOrDownPlotAdditionalSettings));
        Put(LineLikePlotAdditionalSettings.Name, typeof(LineLikePlotAdditionalSettings));
        Put(LineAndDotAdditionalSettings.Name, typeof(LineAndDotAdditionalSettings));
        Put(DotPlotAdditionalSettings.Name, typeof(DotPlotAdditionalSettings));
        Put(HistogramPlotAdditionalSettings.Name, typeof(HistogramPlotAdditionalSettings));
        // Fix for saving old chart layouts that used fully qualified names
        Put("UpOrDownPlotAdditionalSettings", typeof(UpOrDownPlotAdditionalSettings));
        Put("CandlestickPlotAdditionalSettings", typeof(UpOrDownPlotAdditionalSettings));
      }
    }
  }
}
