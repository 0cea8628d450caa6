/*
 * Holds a spread matrix's saved settings as public fields and reads and writes them as a single
 * NamedValues record called "Data" through an IFormatter. Save and Load must use the same key
 * strings. Defaults apply in two different ways: SetDefaults is used for a new instance or a
 * stream that yields no NamedValues, while Load has its own fallback for each key that is missing.
 */
using FSLib = DalleZo.Utility;
using FSLibSerialization = DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.SpreadMatrix
{
    public class SpreadMatrixStartupData
    {
        /// <summary>
        /// The grid and data source read these fields during the form's Init, and the form's
        /// Serialize overwrites them just before Save.
        /// </summary>
        public string Root;
        public int[] ColumnWidths;
        public bool IsAutoFitColumns;
        public string ThemeAsString;
        public int SizeLimit;
        public bool IsCalculated;
        public bool ShortHeaders;
        public string[] FieldNames;

        public SpreadMatrixStartupData()
        {
            SetDefaults();
        }

        public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            FSLibSerialization.NamedValues nvs = new FSLibSerialization.NamedValues("Data");
            nvs.Add("Root", Root);
            nvs.Add("ColumnWidths", ColumnWidths);
            nvs.Add("AutoFitColumns", IsAutoFitColumns);
            nvs.Add("ThemeAsString", ThemeAsString);
            nvs.Add("SizeLimit", SizeLimit);
            nvs.Add("IsCalculated", IsCalculated);
            nvs.Add("ShortHeaders", ShortHeaders);
            nvs.Add("Fields", FieldNames);
            formatter.Serialize(stream, nvs);
        }

        /// <summary>
        /// A key that is missing from a readable record takes the fallback written here. Note that
        /// these differ from SetDefaults: auto-fit true, limit 20 and short headers false, against
        /// false, 13 and true.
        /// </summary>
        public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream)
        {
            FSLibSerialization.NamedValues nvs = formatter.Deserialize(stream) as FSLibSerialization.NamedValues;
            if (nvs != null)
            {
                Root = nvs.SafeGetString("Root", "");
                ColumnWidths = (int[])nvs.SafeGet("ColumnWidths", null);
                IsAutoFitColumns = nvs.SafeGetBoolean("AutoFitColumns", true);
                ThemeAsString = nvs.SafeGetString("ThemeAsString", null);
                SizeLimit = nvs.SafeGetInt32("SizeLimit", 20);
                IsCalculated = nvs.SafeGetBoolean("IsCalculated", false);
                ShortHeaders = nvs.SafeGetBoolean("ShortHeaders", false);
                FieldNames = (string[])nvs.SafeGet("Fields", null);
            }
            else
            {
                SetDefaults();
            }
        }

        /// <summary>
        /// The limit of 13 shows as 12 in the form's toolbar, which subtracts one.
        /// </summary>
        public void SetDefaults()
        {
            Root = "";
            ColumnWidths = null;
            IsAutoFitColumns = false;
            ThemeAsString = null;
            SizeLimit = 13;
            IsCalculated = false;
            ShortHeaders = true;
            FieldNames = null;
        }
    }
}
