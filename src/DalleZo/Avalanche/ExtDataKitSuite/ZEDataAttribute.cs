/*
 * Wraps label/value pairs from the data service as report attributes, attribute values, reports,
 * observations, conversions and sources, and turns them to and from text. Fields within a record
 * are joined by '|' and records by tabs: an attribute writes its own pair and then one entry per
 * value, while an observation writes its name, value, key, type and source before its
 * tab-separated data information. Each Parse returns null when the pipe-split count does not
 * match, so callers must check the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;

namespace DalleZo.Avalanche.ExtDataKitSuite {
    public class ZEDataAttribute : LabelValue {
        public ZEDataAttribute(labelValue labelValue)
            : base(labelValue) {
        }

        /// <summary>
        /// Uses the column name as both Name and Value, and wraps each listed value as a value
        /// whose label and value are the same string.
        /// </summary>
        public ZEDataAttribute(reportAttribute attribute)
            : this(attribute.columnName, attribute.columnName)  {
            AttributeValues = attribute.values.Select(a => new ZEDataAttributeValue(new labelValue() { label = a, value = a })).ToList();
        }

        public ZEDataAttribute(string name, string value)
            : base(name, value) {
        }

        public ZEDataAttribute Clone() {
            // Builds new value objects in a new list rather than sharing the old one, so changing
            // the clone's list leaves this attribute alone; each copy takes the source's Name as
            // both its name and value.
            return new ZEDataAttribute(Name, Value) { AttributeValues = AttributeValues.Select(a => new ZEDataAttributeValue(a.Name, a.Name)).ToList() };
        }


        public override string ToSerializationString() {
            // Joins the base text and every value's text with tabs; Parse splits them back the
            // same way, taking the first field as the attribute's own name|value pair.
            return string.Format("{0}\t{1}", base.ToSerializationString(), AttributeValues.Select(a => a.ToSerializationString()).Aggregate((a, b) => a + "\t" + b));
        }

        public static ZEDataAttribute Parse(string text) {
            string[] parts = text.Split('\t');
            if (parts.Length == 0) {
                return null;
            }
            // The head must split into exactly two pipe fields, so a name or value containing '|'
            // makes the whole parse return null.
            string[] parts1 = parts[0].Split('|');
            if (parts1.Length != 2) {
                return null;
            }
            ZEDataAttribute retVal = new ZEDataAttribute(parts1[0], parts1[1]);
            if (parts.Length > 1) {
                parts = parts.Skip(1).ToArray();
                // A value field that is not exactly name|value becomes a null entry in the list
                // rather than being dropped.
                retVal.AttributeValues = parts.Select(p => ZEDataAttributeValue.Parse(p)).ToList();
            }
            return retVal;
        }

        public List<ZEDataAttributeValue> AttributeValues { get; set; }

        public reportAttribute ToReportAttribute() {
            // Value, not Name, becomes the column name; a null value list gives an empty array.
            return new reportAttribute { columnName = this.Value, values = AttributeValues != null ? AttributeValues.Select(v => v.Name).ToArray() : new string[] { } };
        }

        /// <summary>
        /// Equality ignores Value and compares value Names in order: two attributes with the same
        /// Name and values x,y and y,x are unequal, while two with null lists are equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (!(obj is ZEDataAttribute)) {
                return false;
            }
            ZEDataAttribute otherValue = obj as ZEDataAttribute;
            if (Name != otherValue.Name) {
                return false;
            }
            if (AttributeValues == null && otherValue.AttributeValues == null) {
                return true;
            }
            if ((AttributeValues == null && otherValue.AttributeValues != null) || AttributeValues != null && otherValue.AttributeValues == null) {
                return false;
            }
            if (AttributeValues.Count != otherValue.AttributeValues.Count) {
                return false;
            }
            for (int i = 0; i < AttributeValues.Count; i++) {
                if (AttributeValues[i].Name != otherValue.AttributeValues[i].Name) {
                    return false;
                }
            }
            return true;
        }
        public override int GetHashCode() {
            // Hashes Name joined with the value Names, e.g. "A" with "b","c" gives "Abc", so
            // attributes that are Equal hash alike. A null or empty AttributeValues hashes Name alone.
            return (Name + (AttributeValues == null ? string.Empty : AttributeValues.Select(a => a.Name).Aggregate(string.Empty, (a, b) => a + b))).GetHashCode();
        }
    }

    public class ZEDataAttributeValue : LabelValue {
        public ZEDataAttributeValue(labelValue labelValue)
            : base(labelValue) {
        }

        public ZEDataAttributeValue(string name, string value)
            : base(name, value) {
        }
        public static ZEDataAttributeValue Parse(string text) {
            string[] parts = text.Split('|');
            if (parts.Length != 2) {
                return null;
            }
            return new ZEDataAttributeValue(parts[0], parts[1]);
        }
    }
    public class ZEDataReport : LabelValue {
        public ZEDataReport(labelValue labelValue)
            : base(labelValue) {
        }

        public ZEDataReport(string name, string value)
            : base(name, value) {
        }

        public static ZEDataReport Parse(string text) {
            string[] parts = text.Split('|');
            if (parts.Length != 2) {
                return null;
            }
            return new ZEDataReport(parts[0], parts[1]);
        }

    }

    public class ZEDataObservation : LabelValue {
        public ZEDataObservation(labelValue labelValue)
            : base(labelValue) {
        }

        public ZEDataObservation(string name, string value)
            : base(name, value) {
        }

        /// <summary>
        /// Key, type and source name are copied as they are, while DataInformation is rebuilt
        /// through the ZEDataInformation constructor from the current one.
        /// </summary>
        public ZEDataObservation Clone() {
            return new ZEDataObservation(Name, Value) {
                DataInformation = new ZEDataInformation(DataInformation),
                DataSourceName = DataSourceName,
                Key = Key,
                ObservationType = ObservationType
            };

        }

        /// <summary>
        /// The first tab field holds name|value|key|type|source, and fields 1 to 4 are rejoined
        /// with tabs for ZEDataInformation.Parse, the reverse of ToSerializationString.
        /// </summary>
        public static ZEDataObservation Parse(string text) {
            string[] subStrings = text.Split('\t');
            string[] parts = subStrings[0].Split('|');
            if (parts.Length < 5) {
                return null;
            }
            string key = parts[2];

            ZEDataInformation info = ZEDataInformation.Parse(subStrings[1] + "\t" + subStrings[2] + "\t" + subStrings[3] + "\t" + subStrings[4]);
            // Type.GetType resolves the type name written by ToSerializationString and returns
            // null when it cannot be found.
            return new ZEDataObservation(parts[0], parts[1]) { Key = key, DataInformation = info, ObservationType = Type.GetType(parts[3]), DataSourceName = parts[4] };
        }

        public override string ToSerializationString() {
            string str = string.Format("{0}|{1}|{2}|{3}\t{4}", base.ToSerializationString(), Key, ObservationType, DataSourceName, DataInformation.ToSerializationString());
            return str;
        }
        public string Key { get; set; }
        /// <summary>
        /// For example, an observation named Temp gives ZE_Temp.
        /// </summary>
        public string FSName {
            get { 
                return "ZE_" + Name; 
            }
        }
        public ZEDataInformation DataInformation { get; set; }
        public Type ObservationType { get; set; }
        public string DataSourceName { get; set; }
    }

    public class ZEDataConversion : LabelValue {
        public ZEDataConversion(labelValue labelValue)
            : base(labelValue) {
        }

        public ZEDataConversion(string name, string value)
            : base(name, value) {
        }

        public static ZEDataConversion Parse(string text) {
            string[] parts = text.Split('|');
            if (parts.Length != 2) {
                return null;
            }
            return new ZEDataConversion(parts[0], parts[1]);
        }
    }

    public class ZEDataSource : LabelValue {
        public ZEDataSource(labelValue labelValue)
            : base(labelValue) {
        }

        public ZEDataSource(string name, string value)
            : base(name, value) {
        }

        public static ZEDataSource Parse(string text) {
            string[] parts = text.Split('|');
            if (parts.Length != 2) {
                return null;
            }
            return new ZEDataSource(parts[0], parts[1]);
        }
    }
}
