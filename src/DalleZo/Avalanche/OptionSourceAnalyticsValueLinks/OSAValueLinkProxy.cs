using DalleZo.Avalanche.OptionSourceAnalytics;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.OptionSourceAnalyticsValueLinks
{
    /// <summary>
    /// Simple wrapper that wraps IOSACalcRecords and exposes them as value links.
    /// </summary>
    public class OSAValueLinkProxy : ValueLinkBase
    {
        /// <summary>
        /// Back-reference used to hand the record back to the factory on Dispose.
        /// </summary>
        OSAValueLinkSource myParent;
        IOSACalcRecord myCalcRecord;
        RecordField myField;
        /// <summary>
        /// Starts at the enum's default value, so the first result change compares against that,
        /// not against the real initial status.
        /// </summary>
        StatusCode myLastKnownStatusCode;

        /// <summary>
        /// Create using a ready-made source
        /// </summary>
        public OSAValueLinkProxy(OSAValueLinkSource parent, string creationString, 
            IOSACalcRecord rec, RecordField fld) : base(creationString)
        {
            myParent = parent;
            myCalcRecord = rec;
            myField = fld;
            myCalcRecord.ResultChanged += new OSACalcRecordEventHandler(myCalcRecord_ResultChanged);
        }

        /// <summary>
        /// Clean up resources
        /// </summary>
        public override void Dispose()
        {
            if (myCalcRecord != null)
            {
                // Unsubscribe before releasing, so a record the factory keeps or reuses no longer
                // raises events into this disposed link.
                myCalcRecord.ResultChanged -= new OSACalcRecordEventHandler(myCalcRecord_ResultChanged);
                myParent.Release(myCalcRecord);
                // Clearing the field makes a second Dispose skip the release and unsubscribe.
                myCalcRecord = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Value stored in this link, as read from the record, containing the result val.
        /// </summary>
        public override object Value
        {
            get { object res = myCalcRecord.ReadFieldValue(myField); 
                return res; }
        }

        /// <summary>
        /// Status Code maps over into ValueLink status codes
        /// </summary>
        public override StatusCode StatusCode
        {
            get
            {
                // Error is checked before readiness, so a record that is both ready and in error
                // still reports Hard.
                if (myCalcRecord.IsError)
                    return StatusCode.Hard;
                if (myCalcRecord.IsReady)
                    return StatusCode.Ok;
                else
                    return StatusCode.Wait;
            }
        }

        /// <summary>
        /// Status Code description delivered as appropriate to the current status.
        /// </summary>
        public override StatusDescription StatusDescription
        {
            get
            {
                if (myCalcRecord.IsError)
                    return new SimpleStatusDescription(myCalcRecord.ErrorText);
                else
                    return new SimpleStatusDescription(this.StatusCode);
            }
        }


        private void myCalcRecord_ResultChanged(IOSACalcRecord source)
        {
            StatusCode newStatusCode = StatusCode;
            // Status changes are raised only on an actual transition, and before the value change,
            // while the value change is raised on every result change.
            if (newStatusCode != myLastKnownStatusCode)
            {
                myLastKnownStatusCode = newStatusCode;
                OnStatusChanged();
            }
            OnValueChanged();
        }

    }
}
