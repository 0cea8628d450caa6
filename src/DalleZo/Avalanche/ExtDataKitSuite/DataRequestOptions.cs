/*
 * Bundles the parameters of one data request (a symbol, a request type, a count and optional
 * time-series properties) in settable properties that the constructor fills.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
	using System.ServiceModel;
	using System.Windows.Forms;

	using DalleZo.Utility;
	using DalleZo.Windows.Forms.Utility;
	using DalleZo.Avalanche.RecordSuite;
	using DalleZo.Avalanche.TimeSeriesSuite;


    public class DataRequestOptions
    {
        /// <summary>
        /// Properties defaults to null when omitted. No argument is checked, so Count may be zero
        /// or negative.
        /// </summary>
        public DataRequestOptions(SymbolName symbolName, RequestType requestType, int count, TimeSeriesProperties properties = null)
        {
            SymbolName = symbolName;
            RequestType = requestType;
            Properties = properties;
            Count = count;
        }

        public SymbolName SymbolName { get; set; }
        public RequestType RequestType { get; set; }
        public TimeSeriesProperties Properties { get; set; }
        public int Count { get; set; }
    }
}
