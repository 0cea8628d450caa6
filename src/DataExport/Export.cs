/*
 * Declares callback signatures for passing messages, file names and snapshots, plus a contract for
 * types that report a size and read or write themselves through binary streams.
 */
using System.IO;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Windows.Forms.Utility;

namespace DataExport
{
    internal delegate void TimeSeriesSnapshotEvent(TimeSeriesSnapshot snapshot);

    public delegate void InfoCallback(string message);

    public delegate void FileNameChangedDelegate(string fileName);

    public delegate void InfoEventHandler(string message);

    internal interface IBinaryBuffer
    {
        int SizeOf();

        void ReadFrom(BinaryReader r);

        void WriteTo(BinaryWriter w);
    }
}
