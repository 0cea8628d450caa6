using System;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.OptionSource;
using System.Globalization;

namespace DalleZo.Avalanche.OptionSourceAnalyticsValueLinks
{
    /// <summary>
    /// Factory to supply ValueLinks for the OptionSourceAnalytics subsystem
    /// </summary>
    public class OSAValueLinkSource : IValueLinkSource, ILinkStringCreator
    {
        /// <summary>
        /// Created on first access to Instance and kept for the life of the process.
        /// </summary>
        static OSAValueLinkSource ourInstance = null;

        /// <summary>
        /// Private constructor (use Instance in practice)
        /// </summary>
        private OSAValueLinkSource()
        {
            // The factory is built from the Kit found in the current undo context when the
            // singleton is first created.
            myCalcRecordFactory = new OSACalcRecordFactory(Kit);
        }


        /// <summary>
        /// Check whether linkStr is one of the link strings that you have
        /// previously constructed.  If true, the GetLink function will
        /// be called using that same linkStr
        /// </summary>
        public bool IsValueLinkPrefix(string linkStr)
        {
            // This check is case-sensitive and accepts only lowercase prefixes, although GetLink
            // compares prefixes without regard to case.
            if (linkStr.StartsWith("osf:"))
                return true;
            if (linkStr.StartsWith("oso:"))
                return true;
            return false;
        }

        /// <summary>
        /// Create a link string for a particular link, based on the OSAFuturesInput
        /// you have.
        /// </summary>
        public string CreateLinkString(OSAFuturesInput fi, RecordField fld)
        {
            // For a field named Delta this gives "osf:Delta:" followed by the signature. Parsing
            // splits only at the first two colons, so the field name must not contain ':' but the
            // signature may.
            return @"osf:" + fld.Name + ":" + fi.GetSignature();
        }

        /// <summary>
        /// Create a link string for a particular link, based on the OSAOptionInput
        /// you have.
        /// </summary>
        public string CreateLinkString(OSAOptionInput oi, RecordField fld)
        {
            return @"oso:" + fld.Name + ":" + oi.GetSignature();
        }

        /// <summary>
        /// Create an IValueLink based on a linkStr
        /// </summary>
        public IValueLink GetLink(string linkStr)
        {
            string prefix;
            string fldName;
            string signature;
            string errorText;

            // Every failure below returns an ErrorValueLink carrying the reason, so GetLink never
            // returns null.
            if (!parseLinkStr(linkStr, out prefix, out fldName, out signature, out errorText))
                return new ErrorValueLink(linkStr, errorText);

            // Link strings name fields by Name, whereas the RTD paths look them up by RtdName.
            RecordField field = RecordFieldSet.MasterSet.FindByName(fldName);
            if (field == null)
                return new ErrorValueLink(linkStr, @"Unknown field: " + fldName);

            IOSACalcRecord rec;
            string upperPrefix = prefix.ToUpper(CultureInfo.InvariantCulture);
            // Exceptions from the factory, such as an unparsable signature, become an error link
            // instead of propagating to the caller.
            try
            {
                if (upperPrefix == "OSF")
                    rec = myCalcRecordFactory.GetOrCreateFuturesRecord(signature);
                else if (upperPrefix == "OSO")
                    rec = myCalcRecordFactory.GetOrCreateOptionRecord(signature);
                else
                    return new ErrorValueLink(linkStr, "Unknown prefix: " + prefix);
            }
            catch (Exception e)
            {
                return new ErrorValueLink(linkStr, "Error parsing signature: " + e.Message);
            }
            // Each proxy holds one factory record and gives it back through Release when it is
            // disposed.
            return new OSAValueLinkProxy(this, linkStr, rec, field);
        }

        /// <summary>
        /// Check whether rtdFunction is supported by this source as a RTD function for
        /// a QSRV/SSRV link.  
        /// </summary>
        public bool IsRtdFunction(string rtdFunction)
        {
            // Must list the same function names that GetRtdLink dispatches on.
            switch (rtdFunction)
            {
                case "QOSO":
                case "SOSO":
                case "QOSF":
                case "SOSF":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Create a link string for RTD, as viewed from a SSRV function formula
        /// </summary>
        public string CreateRtdLinkString(bool isSnapshot,OSAFuturesInput fi, RecordField fld)
        {
            // Base record fields link straight to the symbol's own field, with no calculation
            // record.
            if (ValueLinkSource.IsBaseRecordField(fld))
                return ValueLinkSource.GetRtdFieldLinkString(fi.Symbol.Decoded,
                    fld.RtdName, isSnapshot);

            string [] rtdParams = fi.GetRtdParams(fld.RtdName);
            // The snapshot flag selects the S form and the live flag the Q form of the same
            // function. Both are prefixed with '*'.
            return ValueLinkSource.GetRtdLinkString(isSnapshot ? "*SOSF" : "*QOSF", rtdParams);
        }

        /// <summary>
        /// Create a link string for RTD, as viewed from a SSRV function formula
        /// </summary>
        public string CreateRtdLinkString(bool isSnapshot, OSAOptionInput oi, RecordField fld)
        {
            if (ValueLinkSource.IsBaseRecordField(fld))
                return ValueLinkSource.GetRtdFieldLinkString(oi.OptionSymbol.Decoded,
                    fld.RtdName, isSnapshot);

            string [] rtdParams = oi.GetRtdParams(fld.RtdName);
            return ValueLinkSource.GetRtdLinkString(isSnapshot ? "*SOSO" : "*QOSO", rtdParams);
        }

        /// <summary>
        /// Get an option link via RTD params
        /// </summary>
        public IValueLink GetOptionRtdLink(string creationString, string[] rtdParams)
        {
            try
            {
                string signature;
                string fldName;
                OSAOptionInput.RtdParamsToSignature(rtdParams, out signature, out fldName);
                IOSACalcRecord rec = myCalcRecordFactory.GetOrCreateOptionRecord(signature);
                RecordField fld = RecordFieldSet.MasterSet.FindByRtdName(fldName);
                if (fld == null)
                    throw new Exception("Field " + fldName + " not found");
                return new OSAValueLinkProxy(this, creationString, rec, fld);
            }
            catch (Exception e)
            {
                return new ErrorValueLink(creationString, e.Message);
            }
        }

        /// <summary>
        /// Get a futures link via RTD params
        /// </summary>
        public IValueLink GetFuturesRtdLink(string creationString, string[] rtdParams)
        {
            try
            {
                string signature;
                string fldName;
                OSAFuturesInput.RtdParamsToSignature(rtdParams, out signature, out fldName);
                IOSACalcRecord rec = myCalcRecordFactory.GetOrCreateFuturesRecord(signature);
                RecordField fld = RecordFieldSet.MasterSet.FindByRtdName(fldName);
                if (fld == null)
                    throw new Exception("Field " + fldName + " not found");
                return new OSAValueLinkProxy(this, creationString, rec, fld);
            }
            catch (Exception e)
            {
                return new ErrorValueLink(creationString, e.Message);
            }
        }

        /// <summary>
        /// Create an IValueLink for RTD in a QSRV/SSRV function formula.
        /// </summary>
        public IValueLink GetRtdLink(string creationString, string rtdFunction, string[] rtdParams)
        {
            switch (rtdFunction)
            {
                case "QOSO":
                case "SOSO":
                    return GetOptionRtdLink(creationString, rtdParams);
                case "QOSF":
                case "SOSF":
                    return GetFuturesRtdLink(creationString, rtdParams);
                default:
                    // Unlike the other lookups, an unsupported function returns null rather than
                    // an error link.
                    return null;
            }
        }

        /// <summary>
        /// Invoked when IOSACalcRecords are going 'idle' (so that the factory can release them)
        /// </summary>
        internal void Release(IOSACalcRecord calcRecord)
        {
            myCalcRecordFactory.Release(calcRecord);
        }


        private bool parseLinkStr(string linkStr, 
            out string prefix, out string fldName, out string signature, out string errorText)
        {
            // All out parameters are assigned before any early return, as C# requires.
            prefix = fldName = signature = null;
            errorText = null;

            DalleZo.Utility.Parser p = new DalleZo.Utility.Parser(linkStr);
            // A null result means no ':' delimiter was found, for example in "osf" alone.
            prefix = p.GetUpToDelimiter(':', false);
            if (prefix == null)
            {
                errorText = "Link prefix not recognized";
                return false;
            }
            fldName = p.GetUpToDelimiter(':', false);
            if (fldName == null)
            {
                errorText = "Field name not recognized";
                return false;
            }
            // Everything after the second ':' is taken unchanged as the signature, including any
            // further colons.
            signature = p.GetRemainingContent(false);
            return true;
        }

        private RecordField getField(string fldName)
        {
            RecordField fld = OSFields.GetRecordFieldByName(fldName);
            if (fld == null)
                fld = myCalcRecordFactory.GetField(fldName);
            return fld;
        }

        /// <summary>
        /// Singleton instance
        /// </summary>
        public static OSAValueLinkSource Instance
        {
            get
            {    
                // Not locked, so this lazy creation assumes access from a single thread.
                if (ourInstance == null)
                    ourInstance = new OSAValueLinkSource();
                return ourInstance;
            }
        }

        private static Kit Kit
        {
            get
            {
                // Yields null if the undo context holds no Kit, because of the 'as' cast.
                return UndoBuffer.Get.GetImbuedContext()[typeof(Kit)] as Kit;
            }
        }


        private OSACalcRecordFactory myCalcRecordFactory;
    }
}
