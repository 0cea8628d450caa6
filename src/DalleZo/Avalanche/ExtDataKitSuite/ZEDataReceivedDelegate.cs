/*
 * Callback signatures for ZE data requests, each handing back the result of a request. All except
 * the connection callback report failure through an Exception argument, and most also pass back
 * the caller's userData object so that a response can be matched to the request that asked for it.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche.RecordSuite;


namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public delegate void ZERecordFieldsReceivedDelegate(Dictionary<RecordField, object> fields, ZEDataSymbol symbol, Exception error);
    public delegate void ZEInformationReceivedDelegate(ZEDataInformation zeInformation, Exception error, Object userData);
    public delegate void ZEDataObservationsReceivedDelegate(List<ZEDataObservation> dataObservations, Exception error, Object userData);
    public delegate void ZEDataReportsReceivedDelegate(List<ZEDataReport> dataReports, Exception error, Object userData);
    /// <summary>
    /// The connection callback reports a problem only as a message string.
    /// </summary>
    public delegate void ZEDataConnectedDelegate(string errorMessage);

    public delegate void ZEConversionsReceivedDelegate(List<ZEDataConversion> zeConversions, Exception error, Object userData);
    public delegate void ZEDataSourcesReceivedDelegate(List<ZEDataSource> dataSources, Exception error, Object userData);
    public delegate void ZEDataAttributesReceivedDelegate(List<ZEDataAttribute> dataAttributes, Exception error, Object userData);
    public delegate void ZEDataAllAttributesReceivedDelegate(List<ZEDataAttribute> dataAttributes, Exception error, Object userData);
    public delegate void ZEDataAttributeValuesReceivedDelegate(List<ZEDataAttribute> dataAttributes, Exception error, Object userData);

    /// <summary>
    /// This variant passes the response on as raw XML text instead of typed lists.
    /// </summary>
    public delegate void ZEDataReceived(string xml, Exception error, Object userdata);
}
