/*
 * Client proxy for the submitCrashReportV2 XML-RPC call, which sends a crash description as
 * fourteen arguments and gets back a boolean, either as a blocking call or through a Begin/End
 * pair.
 */
using System;
using CookComputing.XmlRpc;

namespace DalleZo.Utility.XMLRPC.Services
{
    public class SubmitCrashReportProxy : XmlRpcClientProtocol
    {
         [XmlRpcMethod("submitCrashReportV2")]
         public bool SubmitCrashReport(string reportType, string exceptionType, string exceptionMessage, string osVersion, string appVersion, 
             string[] stackTrace, string[] configTree, string[] assemblies, int vmsize, int totalmemsize, int gdihandles, int userguihandles, string username, string guid)
        {
            // The fourteen values must keep the signature's order: five strings, three string
            // arrays, four integers, then username and guid. The library maps them onto
            // SubmitCrashReport's parameters by position.
            return (bool)Invoke("SubmitCrashReport", new Object[] { reportType, exceptionType, exceptionMessage, osVersion, appVersion,
                stackTrace, configTree, assemblies, vmsize, totalmemsize, gdihandles, userguihandles, username, guid });
        }

        public IAsyncResult BeginSubmitCrashReport(string reportType, string exceptionType, string exceptionMessage, string osVersion, string appVersion,
            string[] stackTrace, string[] configTree, string[] assemblies, int vmsize, int totalmemsize, int gdihandles, int userguihandles, string username, string guid, AsyncCallback cb,
        object state)
        {
            return BeginInvoke("SubmitCrashReport", new object[] { reportType, exceptionType, exceptionMessage, osVersion, appVersion,
                stackTrace, configTree, assemblies, vmsize,totalmemsize, gdihandles, userguihandles, username, guid }, cb, state);
        }

        public bool EndSubmitCrashReport(IAsyncResult asr)
        {
            // The result is cast to bool to match the declared return type of SubmitCrashReport.
            return (bool)EndInvoke(asr);
        }
    }
}
