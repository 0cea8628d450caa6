using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using System.Xml.Serialization;
using DalleZo.Windows.Forms.Utility;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public interface IExtDataReader
    {
        bool SourceExists { get; } 
        void Load();

        string FilePath { get; }
        string Name { get; }

        /// <summary>
        /// The column bounds are ushort, so columns are limited to 0..65535, matching cell
        /// indices.
        /// </summary>
        int MinRowIndex { get; }
        int MaxRowIndex { get; }
        ushort MinColIndex { get; }
        ushort MaxColIndex { get; }

        ExtDataRow[] Rows { get; }
    }
}
