/*
 * Holds, for each instrument category, an ordered set of field names keyed by integer position,
 * and builds default sets from fixed lists of standard record fields. CreateDefault fills every
 * category from the CreateDefault...Collection methods, numbering entries 0, 1, 2… in list order.
 * Custom serialization writes each category as two parallel arrays, one of keys and one of names.
 * The deserializing constructor rebuilds each category from those arrays, drops the BID_ASK field
 * from the Futures and Default sets, and falls back to a freshly built default set for any
 * category absent from the stream.
 */
using System.Linq;
using DalleZo.Avalanche.RecordSuite;
using System.Collections.Generic;

using System;
using System.Runtime.Serialization;

using System.Collections;
using System.Collections.Generic;
using DalleZo.Avalanche.PlugIn;

namespace DetailedQuotes
{
    /// <summary>
    /// Serialization is handled by ISerializable, so only the fourteen named entries written by
    /// GetObjectData reach the stream, and the cache in myPredefinedFields is never persisted.
    /// </summary>
    [Serializable]
    public class InstrumentTypeSpecificFieldCollection : ISerializable
    {
        /// <summary>
        /// Cache for PredefinedFields; stays null until that property is first read.
        /// </summary>
        private Dictionary<PredefinedInstrumentTypeField, Dictionary<int, string>> myPredefinedFields;

        /// <summary>
        /// Each category dictionary maps a display position to a record field name. The
        /// parameterless constructor leaves all seven null until CreateDefault or deserialization
        /// assigns them.
        /// </summary>
        public Dictionary<int, string> Futures { get; set; }
        public Dictionary<int, string> Options { get; set; }
        public Dictionary<int, string> Forex { get; set; }
        public Dictionary<int, string> Platts { get; set; }
        public Dictionary<int, string> Index { get; set; }
        public Dictionary<int, string> Unknown { get; set; }
        public Dictionary<int, string> Default { get; set; }
        /// <summary>
        /// Exposes five categories keyed by enum: Futures, Options, Forex, Platts and Index.
        /// Unknown and Default are not included.
        /// </summary>
        public Dictionary<PredefinedInstrumentTypeField, Dictionary<int, string>> PredefinedFields
        {
            get
            {
                // Built once and then reused. It stores the dictionary references the properties
                // hold at that moment, so reassigning a property later does not change what this
                // returns. A property that is still null is stored as a null entry.
                if (myPredefinedFields == null)
                {
                    myPredefinedFields = new Dictionary<PredefinedInstrumentTypeField, Dictionary<int, string>>();
                    myPredefinedFields.Add(PredefinedInstrumentTypeField.Futures, Futures);
                    myPredefinedFields.Add(PredefinedInstrumentTypeField.Options, Options);
                    myPredefinedFields.Add(PredefinedInstrumentTypeField.Forex, Forex);
                    myPredefinedFields.Add(PredefinedInstrumentTypeField.Platts, Platts);
                    myPredefinedFields.Add(PredefinedInstrumentTypeField.Index, Index);
                }
                return myPredefinedFields;
            }
        }
                                 
        /// <summary>
        /// Leaves every category null; GetObjectData would throw on such an instance, so
        /// CreateDefault is the usual way to get a filled one.
        /// </summary>
        public InstrumentTypeSpecificFieldCollection()
        {
        }
        
        /// <summary>
        /// Rebuilds each category from its "&lt;Name&gt;Indices" and "&lt;Name&gt;Fields" arrays. A
        /// category whose Fields entry is missing takes the matching dictionary from a default
        /// instance instead.
        /// </summary>
        public InstrumentTypeSpecificFieldCollection(SerializationInfo info,
        StreamingContext context)
        {
            // Entry names are gathered first because SerializationInfo.GetValue throws for a
            // missing name, and this list allows a presence check.
            ArrayList aAllInfos = new ArrayList();
   
            SerializationInfoEnumerator e = info.GetEnumerator();
            // Built on every call, even when all categories are present, so the default collection
            // methods, including the analytics lookup for Options, always run here.
            InstrumentTypeSpecificFieldCollection fields = CreateDefault();
            while (e.MoveNext())
            {
                aAllInfos.Add(e.Name);
            }

            // Only the Fields entry is checked. If FuturesFields exists but FuturesIndices does
            // not, GetValue throws.
            if (aAllInfos.Contains("FuturesFields"))
            {            
                int[] arrIndices = (int[])info.GetValue("FuturesIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("FuturesFields", typeof(string[]));
                // BID_ASK is removed from saved Futures sets. Its position is taken out and
                // positions above it are shifted down one, so the remaining keys stay contiguous.
                if (arrFields.Contains(DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID_ASK.Name))
                {
                    List<string> lFields = arrFields.ToList();
                    int inx = lFields.IndexOf(DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID_ASK.Name);
                    lFields.RemoveAt(inx);
                    arrFields = lFields.ToArray();
                    
                    List<int> arrInd = arrIndices.ToList();
                    // inx first holds the array slot of BID_ASK and is then replaced by the
                    // position stored in that slot. For example, fields [A, BID_ASK, B] with
                    // indices [2, 0, 1] give slot 1 and removed position 0. The remaining indices
                    // [2, 1] become [1, 0].
                    int slot = inx;
                    inx = arrInd[slot];
                    arrInd.RemoveAt(slot);
                    // The decrement acts on the lambda's own copy of the value, so only the
                    // projected result changes.
                    arrIndices = arrInd.Select(i => i > inx ? --i : i).ToArray();                    
                }                
                Futures = new Dictionary<int, string>();
                // The loop runs over the names array. An indices array shorter than it throws
                // IndexOutOfRangeException, and a repeated index makes Dictionary.Add throw
                // ArgumentException.
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Futures.Add(arrIndices[i], arrFields[i]);
                }                
            }
            else
            {
                Futures = fields.Futures;
            }
            // Options, Forex, Platts, Index and Unknown are restored the same way, with no BID_ASK
            // filtering.
            if (aAllInfos.Contains("OptionsFields"))
            {
                int[] arrIndices = (int[])info.GetValue("OptionsIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("OptionsFields", typeof(string[]));
                Options = new Dictionary<int, string>();
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Options.Add(arrIndices[i], arrFields[i]);
                }                
            }
            else
            {
                Options = fields.Options;
            }
            if (aAllInfos.Contains("ForexFields"))
            {
                int[] arrIndices = (int[])info.GetValue("ForexIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("ForexFields", typeof(string[]));
                Forex = new Dictionary<int, string>();
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Forex.Add(arrIndices[i], arrFields[i]);
                }
            }
            else
            {
                Forex = fields.Forex;
            }
            if (aAllInfos.Contains("PlattsFields"))
            {
                int[] arrIndices = (int[])info.GetValue("PlattsIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("PlattsFields", typeof(string[]));
                Platts = new Dictionary<int, string>();
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Platts.Add(arrIndices[i], arrFields[i]);
                }
            }
            else
            {
                Platts = fields.Platts;
            }
            if (aAllInfos.Contains("IndexFields"))
            {
                int[] arrIndices = (int[])info.GetValue("IndexIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("IndexFields", typeof(string[]));
                Index = new Dictionary<int, string>();
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Index.Add(arrIndices[i], arrFields[i]);
                }
            }
            else
            {
                Index = fields.Index;
            }
            if (aAllInfos.Contains("UnknownFields"))
            {
                int[] arrIndices = (int[])info.GetValue("UnknownIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("UnknownFields", typeof(string[]));
                Unknown = new Dictionary<int, string>();
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Unknown.Add(arrIndices[i], arrFields[i]);
                }
            }
            else
            {
                Unknown = fields.Unknown;
            }

            // Default gets the same BID_ASK removal and position shift as Futures.
            if (aAllInfos.Contains("DefaultFields"))
            {
                int[] arrIndices = (int[])info.GetValue("DefaultIndices", typeof(int[]));
                string[] arrFields = (string[])info.GetValue("DefaultFields", typeof(string[]));
                if (arrFields.Contains(DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID_ASK.Name))
                {
                    List<string> lFields = arrFields.ToList();
                    int inx = lFields.IndexOf(DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID_ASK.Name);
                    lFields.RemoveAt(inx);
                    arrFields = lFields.ToArray();

                    List<int> arrInd = arrIndices.ToList();
                    int slot = inx;
                    inx = arrInd[slot];
                    arrInd.RemoveAt(slot);
                    arrIndices = arrInd.Select(i => i > inx ? --i : i).ToArray();
                }
                Default = new Dictionary<int, string>();
                for (int i = 0; i < arrFields.Length; i++)
                {
                    Default.Add(arrIndices[i], arrFields[i]);
                }
            }
            else
            {
                Default = fields.Default;
            }
        }

        /// <summary>
        /// Writes two arrays per category, for all seven categories. Any category that is null
        /// makes this throw NullReferenceException.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys and Values of one unmodified Dictionary enumerate in matching order, so element
            // i of each Indices array pairs with element i of its Fields array.
            info.AddValue("FuturesIndices", Futures.Keys.ToArray<int>());
            info.AddValue("FuturesFields", Futures.Values.ToArray<string>());
            info.AddValue("ForexIndices", Forex.Keys.ToArray<int>());
            info.AddValue("ForexFields", Forex.Values.ToArray<string>());
            info.AddValue("OptionsIndices", Options.Keys.ToArray<int>());
            info.AddValue("OptionsFields", Options.Values.ToArray<string>());
            info.AddValue("PlattsIndices", Platts.Keys.ToArray<int>());
            info.AddValue("PlattsFields", Platts.Values.ToArray<string>());
            info.AddValue("IndexIndices", Index.Keys.ToArray<int>());
            info.AddValue("IndexFields", Index.Values.ToArray<string>());
            info.AddValue("UnknownIndices", Unknown.Keys.ToArray<int>());
            info.AddValue("UnknownFields", Unknown.Values.ToArray<string>());
            info.AddValue("DefaultIndices", Default.Keys.ToArray<int>());
            info.AddValue("DefaultFields", Default.Values.ToArray<string>());
        }

        /// <summary>
        /// Creates an instance with all seven categories filled. Each entry's key is its zero-based
        /// position in the source list, and its value is the field's Name.
        /// </summary>
        public static InstrumentTypeSpecificFieldCollection CreateDefault()
        {
            InstrumentTypeSpecificFieldCollection fields = new InstrumentTypeSpecificFieldCollection();
            // The counter is reset before each category, so every dictionary starts at key 0.
            int i = 0;
            fields.Forex = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultForexCollection())
            {
                fields.Forex.Add(i++, field.Name);
            }
            i = 0;
            fields.Futures = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultFuturesCollection())
            {
                fields.Futures.Add(i++, field.Name);
            }
            i = 0;
            fields.Index = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultIndexCollection())
            {
                fields.Index.Add(i++, field.Name);
            }
            i = 0;
            fields.Options = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultOptionsCollection())
            {
                fields.Options.Add(i++, field.Name);
            }
            i = 0;
            fields.Platts = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultPlattsCollection())
            {
                fields.Platts.Add(i++, field.Name);
            }
            i = 0;
            fields.Unknown = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultUnknownCollection())
            {
                fields.Unknown.Add(i++, field.Name);
            }
            i = 0;
            // Default is filled from the Futures list, so a fresh instance has identical Futures
            // and Default contents, held in separate dictionary objects.
            fields.Default = new Dictionary<int, string>();
            foreach (RecordField field in CreateDefaultFuturesCollection())
            {
                fields.Default.Add(i++, field.Name);
            }
            return fields;
        }

        /// <summary>
        /// Sixteen standard fields in display order; that order becomes the keys 0 to 15 in
        /// CreateDefault.
        /// </summary>
        public static List<RecordField> CreateDefaultFuturesCollection()
        {
            List<RecordField> fields = new List<RecordField>() 
            { 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST, 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.NET_CHANGE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.PERCENT_CHANGE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.VOLUME,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.OPEN_INT,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.ASK,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.PREV1,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.OPEN,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.HIGH,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LOW,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.CONTRACTHIGH,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.CONTRACTLOW,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.DELIVERY,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.EXPIRATION,
            };            
            return fields;
        }

        public static List<RecordField> CreateDefaultOptionsCollection()
        {
            // Eleven standard fields, with analytic fields appended after them.
            List<RecordField> fields = new List<RecordField>() 
            { 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL, 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.ASK,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.HIGH,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LOW,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.NET_CHANGE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.VOLUME,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.OPEN_INT,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.STRIKE,
            };
            // Each name is resolved through RecordAnalyticsManager.Instance. The result therefore
            // depends on what that manager can supply when the method is called.
            string[] fieldsToAdd = new string[] { "ImpVol", "Delta", "Gamma", "Theta", "Vega", "Rho" };
            RecordField fieldToAdd;
            foreach (string fieldName in fieldsToAdd)
            {
                fieldToAdd = RecordAnalyticsManager.Instance.GetFieldByName(fieldName);
                // Names that resolve to null are skipped, so the list has between 11 and 17 fields
                // and later keys shift down with no gaps.
                if (fieldToAdd != null)
                {
                    fields.Add(fieldToAdd);
                }
            }
            return fields;
        }

        public static List<RecordField> CreateDefaultForexCollection()
        {
            // Nine standard fields, beginning with SYMBOL.
            List<RecordField> fields = new List<RecordField>() 
            { 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL, 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.BID,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.ASK,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.HIGH,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LOW,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.NET_CHANGE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.DELIVERY,
            };
            return fields;
        }

        public static List<RecordField> CreateDefaultPlattsCollection()
        {
            // Nine standard fields, beginning with SYMBOL and DESCRIPTION.
            List<RecordField> fields = new List<RecordField>() 
            { 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL, 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.DESCRIPTION,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.HIGH,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LOW,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.MIDPOINT,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.CLOSE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.DATE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.PREV_HIGH,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.PREV_LOW,
            };
            return fields;
        }

        public static List<RecordField> CreateDefaultUnknownCollection()
        {
            // A single SYMBOL field, so a default Unknown category has only key 0.
            List<RecordField> fields = new List<RecordField>() 
            { 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL, 
            };
            return fields;
        }

        public static List<RecordField> CreateDefaultIndexCollection()
        {
            // Seven standard fields, beginning with SYMBOL.
            List<RecordField> fields = new List<RecordField>() 
            { 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.SYMBOL, 
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.HIGH,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LOW,                
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.NET_CHANGE,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.LAST_TIME,
                DalleZo.Avalanche.RecordSuite.StandardRecordFields.VOLUME,
            };
            return fields;
        }
    }
}
