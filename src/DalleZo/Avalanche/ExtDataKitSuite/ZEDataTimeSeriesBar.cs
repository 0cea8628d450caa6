/*
 * Holds one bar's field values and timestamp, and lets fields be renamed or retyped as a batch.
 * StartChange opens a pending dictionary and a removed list, ChangeField moves an old field's
 * value under a new field converted to that field's type, and EndChange copies untouched values
 * into the pending dictionary and swaps it in. GetValue keeps returning the pre-batch values until
 * EndChange runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public class ZEDataTimeSeriesBar
    {
        #region Data Storage

        private Dictionary<TimeSeriesField, object> myFieldValues { get; set; }
        private Dictionary<TimeSeriesField, object> myTempFieldValues { get; set; }
        private List<TimeSeriesField> myRemovedFields { get; set; }

        #endregion

        #region Fields

        bool myChangeInProgress = false;
        private DateTime myRecordTime = new DateTime();

        #endregion  // Fields

        public ZEDataTimeSeriesBar(Dictionary<TimeSeriesField, object> values, DateTime recordDateTime)
        {
            // The caller's dictionary is stored by reference and used until the first EndChange
            // replaces it.
            myFieldValues = values;
            myRecordTime = recordDateTime;
        }

        #region Data Set Methods

        // Called before changes
        public void StartChange()
        {
            myChangeInProgress = true;
            myTempFieldValues = new Dictionary<TimeSeriesField, object>();
            myRemovedFields = new List<TimeSeriesField>();
        }
        // Called after changes
        public void EndChange()
        {
            // Requires a prior StartChange. With values {A, B} and ChangeField(C, A), the pending
            // values are {C} and the removed list holds A, so the loop adds only B, giving {C, B}.
            foreach (var i in myFieldValues)
            {
                if (!myTempFieldValues.ContainsKey(i.Key) && !myRemovedFields.Contains(i.Key))
                {
                    myTempFieldValues.Add(i.Key, i.Value);
                }
            }

            myFieldValues = myTempFieldValues;

            myChangeInProgress = false;
        }

        // Called during changes
        public bool ChangeField(TimeSeriesField newField, TimeSeriesField oldField)
        {
            // Returns false outside a batch or when the old field has no value, leaving the bar
            // unchanged.
            if (!myChangeInProgress)
            {
                return false;
            }

            object value;
            if (myFieldValues.TryGetValue(oldField, out value))
            {
                myRemovedFields.Add(oldField);
                // Dictionary.Add throws if the same new field is added twice in one batch.
                myTempFieldValues.Add(newField, MiscHelper.ConvertFieldValue(value, newField.FieldType));
                return true;
            }
            return false;
        }

        // Final method to get data field value
        public object GetValue(TimeSeriesField field)
        {
            object value;
            if (myFieldValues.TryGetValue(field, out value))
            {
                return value;
            }
            // A missing field reads as the undefined value for its type rather than null.
            return Value.GetUndefinedFor(field.FieldType);
        }

        public DateTime GetDateTime()
        {
            return myRecordTime;
        }

        #endregion
    }
}
