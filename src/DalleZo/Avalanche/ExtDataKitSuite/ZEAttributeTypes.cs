/*
 * Wraps data-service objects so that anything formatting them with ToString shows a chosen text
 * field, while the wrapped object stays reachable. It also holds two flags for a values-received
 * step and rebuilds an attribute data source from an XML node. Aggregation kinds from the service
 * enum map to a fixed set of shared instances that pair each kind with a display name and a
 * caption.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;
using System.Windows.Forms;
using System.Xml;
using System.Collections;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    /// <summary>
    /// Read-only view over a labelValue: ToString and Label both give the label, and Value gives
    /// the paired value. A null argument is accepted here, but every later member access then
    /// throws NullReferenceException.
    /// </summary>
    class MyLabelValue
    {
        readonly labelValue myLV;

        public MyLabelValue(labelValue val)
        {
            myLV = val;
        }
        public string Label
        {
            get { return myLV.label; }
        }
        public string Value
        {
            get { return myLV.value; }
        }
        public override string ToString()
        {
            return myLV.label;
        }
    }

    /// <summary>
    /// ToString shows the filter item's name, and FilterItem hands back the same wrapped instance,
    /// so a displayed entry can be turned back into the service object.
    /// </summary>
    class MyFilterItem
    {
        readonly filterItem myFi;
        public MyFilterItem(filterItem fi)
        {
            myFi = fi;
        }

        public override string ToString()
        {
            return myFi.name;
        }

        public filterItem FilterItem
        {
            get
            {
                return myFi;
            }
        }
    }

    /// <summary>
    /// Displays a report attribute by its column name and returns the same wrapped instance through
    /// Attribute.
    /// </summary>
    class MyReportAttribute
    {
        readonly reportAttribute myRa;
        public MyReportAttribute(reportAttribute attr)
        {
            myRa = attr;
        }

        public override string ToString()
        {
            return myRa.columnName;
        }

        public reportAttribute Attribute
        {
            get
            {
                return myRa;
            }
        }
    }

    /// <summary>
    /// Both flags are fixed at construction but have public setters, so a holder can still change
    /// them afterwards.
    /// </summary>
    class AttributeValuesReceivedOptions
    {
        public bool IsRefresh { get; set; }
        public bool IsAutoSet { get; set; }

        public AttributeValuesReceivedOptions(bool isRefresh, bool isAutoSet)
        {
            IsRefresh = isRefresh;
            IsAutoSet = isAutoSet;
        }
    }

    public class ZEAttributeDataSource : IZEDataSource
    {
        #region Properties

        public int ID { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        #endregion

        #region Internal Static Methods

        /// <summary>
        /// Only direct children named IdNumber or Attribute are read, and all others are ignored.
        /// If a name repeats, the last occurrence wins. Value is never set here, so it stays null.
        /// Name stays null if no Attribute child exists.
        /// </summary>
        internal static ZEAttributeDataSource Deserialize(XmlNode dsNode)
        {
            ZEAttributeDataSource attrDs = new ZEAttributeDataSource();
            int tempIntValue;
            
            foreach (XmlNode childNode in dsNode.ChildNodes)
            {
                if (childNode.Name == "IdNumber")
                {
                    // A non-numeric or empty IdNumber is skipped silently and ID keeps its default
                    // of 0. For example, the text 42 gives ID 42, while abc leaves ID at 0.
                    if (int.TryParse(childNode.InnerXml, out tempIntValue))
                    {
                        attrDs.ID = tempIntValue;
                    }
                }
                else if (childNode.Name == "Attribute")
                {
                    // Reads the inner markup of the Attribute element's first child, one level
                    // deeper than IdNumber. An Attribute element with no child nodes throws
                    // NullReferenceException here.
                    attrDs.Name = childNode.FirstChild.InnerXml;
                }
            }

            return attrDs;

        }
        #endregion
    }

    /// <summary>
    /// The constructor is private and the eight instances below are the only ones created. Because
    /// FromZEAggregationType, All and the static properties return those same objects, callers can
    /// compare them by reference.
    /// </summary>
    public class ZEObservationAggregation
    {
        /// <summary>
        /// Each entry pairs the service enum value with a display name and a caption, and the two
        /// can differ. For example, Maximum displays as Max with caption MAXIMUM.
        /// </summary>
        private static ZEObservationAggregation myAverage = new ZEObservationAggregation(aggregationType.Average, "Average", "AVERAGE");
        private static ZEObservationAggregation myCount = new ZEObservationAggregation(aggregationType.Count, "Count", "COUNT");
        private static ZEObservationAggregation myDistinctCount = new ZEObservationAggregation(aggregationType.Distinct_Count,
            "Distinct Count", "COUNT_DISTINCT");
        private static ZEObservationAggregation myMaximum = new ZEObservationAggregation(aggregationType.Maximum, "Max", "MAXIMUM");
        private static ZEObservationAggregation myMinimum = new ZEObservationAggregation(aggregationType.Minimum, "Min", "MINIMUM");
        private static ZEObservationAggregation myStandardDeviation = new ZEObservationAggregation(aggregationType.Standard_Deviation,
            "Standard Deviation", "STDEV");
        private static ZEObservationAggregation mySum = new ZEObservationAggregation(aggregationType.Sum, "Sum", "SUMMATION");
        private static ZEObservationAggregation myVariance = new ZEObservationAggregation(aggregationType.Variance,
            "Variance", "VARIANCE");

        public static ZEObservationAggregation Average
        {
            get
            {
                return myAverage;
            }
        }
        public static ZEObservationAggregation Count
        {
            get
            {
                return myCount;
            }
        }
        public static ZEObservationAggregation DistinctCount
        {
            get
            {
                return myDistinctCount;
            }
        }
        public static ZEObservationAggregation Maximum
        {
            get
            {
                return myMaximum;
            }
        }
        public static ZEObservationAggregation Minimum
        {
            get
            {
                return myMinimum;
            }
        }
        public static ZEObservationAggregation StandardDeviation
        {
            get
            {
                return myStandardDeviation;
            }
        }
        public static ZEObservationAggregation Sum
        {
            get
            {
                return mySum;
            }
        }
        public static ZEObservationAggregation Variance
        {
            get
            {
                return myVariance;
            }
        }
        /// <summary>
        /// The setters are public and the instances are shared. Changing DisplayName or ZECaption
        /// on one instance therefore changes it for every caller holding that aggregation.
        /// </summary>
        public string DisplayName { get; set; }
        public string ZECaption { get; set; }
        public aggregationType OriginalAggregationType { get; set; }

        private ZEObservationAggregation(aggregationType originalAggregationType, string displayName, string zeCaption)
        {
            DisplayName = displayName;
            ZECaption = zeCaption;
            OriginalAggregationType = originalAggregationType;
        }

        /// <summary>
        /// Maps each enum value to its shared instance. For example, Distinct_Count returns
        /// DistinctCount, whose caption is COUNT_DISTINCT. Any value not listed, such as an integer
        /// cast to the enum, throws ArgumentOutOfRangeException naming this parameter.
        /// </summary>
        public static ZEObservationAggregation FromZEAggregationType(aggregationType originalAggregationType)
        {
            switch (originalAggregationType)
            {
                case aggregationType.Average:
                    return Average;
                case aggregationType.Count:
                    return Count;
                case aggregationType.Distinct_Count:
                    return DistinctCount;
                case aggregationType.Maximum:
                    return Maximum;
                case aggregationType.Minimum:
                    return Minimum;
                case aggregationType.Standard_Deviation:
                    return StandardDeviation;
                case aggregationType.Sum:
                    return Sum;
                case aggregationType.Variance:
                    return Variance;
                default:
                    throw new ArgumentOutOfRangeException("originalAggregationType");
            }
        }

        /// <summary>
        /// Each enumeration starts a new iterator but yields the same eight instances, in the same
        /// order as they are declared.
        /// </summary>
        public static IEnumerable<ZEObservationAggregation> All
        {
            get
            {

                yield return Average;
                yield return Count;
                yield return DistinctCount;
                yield return Maximum;
                yield return Minimum;
                yield return StandardDeviation;
                yield return Sum;
                yield return Variance;
            }
        }
    }
}
