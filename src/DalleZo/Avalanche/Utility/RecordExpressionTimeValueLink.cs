/*
 * Makes a record expression link time-valued: Value returns the inherited LastTime, and
 * FormattedValue renders that same time through TimeDisplay using the link's TimeZoneOffset.
 */
namespace DalleZo.Avalanche.Utility
{
    public class RecordExpressionTimeValueLink : RecordExpressionValueLink
    {
        #region constructors

        public RecordExpressionTimeValueLink(string creationString, RecordSuite.RecordDataSource recordDataSource)
            : base(creationString, recordDataSource)
        {
        }

        #endregion

        #region overridables

        public override object Value
        {
            get 
            {
                return LastTime;
            }
        }

        public override string FormattedValue
        {
            get { return TimeDisplay.Format(LastTime, this.TimeZoneOffset); }
        }
        #endregion
    }
}
