/*
 * Declares a source of data point info for a given time and a change callback for the data info
 * tool.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Serialization;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Charts {
    public interface DataPointInfoProvider {
        DataPointInfo[] GetInfoFor(DateTime t);
    }
    public delegate void DataInfoToolDataChanged(bool layerGroup, bool dateTime, bool price);
}
