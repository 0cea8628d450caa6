/*
 * Turns the completion of a BasicAutoSuggestHandler into a string value and a status for the value
 * link machinery. The constructor subscribes to EvCompleted and, if the handler has already
 * completed, runs the completion path at once. Each completion maps the handler's error, ready or
 * pending state through update, which raises status and value change notifications. Subclasses
 * only supply buildValue, which formats the data of a ready handler. Dispose unhooks the event and
 * disposes the handler only when this link owns it.
 */
#region Using directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

using DalleZo.Avalanche;
using DalleZo.Avalanche.ESignalKitSuite;

#endregion

namespace DalleZo.Avalanche.Utility
{
	internal class AutoSuggestValueLinkBase : ValueLinkBase
	{
        #region Overrides for BasicAutoSuggestHandler

        /// <summary>
        /// Each ready value that completes is appended to this fixed log file by
        /// dbgWriteValueToLogFile.
        /// </summary>
        const string LogFilePath = @"C:\Work\Test\Rtd2\AutoSuggestPubLog.txt";

        /// <summary>
        /// The base version yields null, so a ready handler leaves Value null unless a subclass
        /// overrides this.
        /// </summary>
        protected virtual String buildValue(BasicAutoSuggestHandler src)
        {
            return null;
        }

        /// <summary>
        /// Opens the file for append on every call and catches any exception, returning false, so a
        /// logging failure does not escape to the completion path.
        /// </summary>
        protected static bool writeToLog(String s)
        {
            try
            {
                using (StreamWriter w = File.AppendText(LogFilePath))
                {
                    w.Write(s);
                    w.WriteLine();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool dbgWriteValueToLogFile()
        {
            writeToLog("Topic: " + this.CreationString);
            writeToLog("Value: ");          
            writeToLog(myStrValue != null ? myStrValue : "<NULL>");
            writeToLog("=============================");

            return true;
        }


        private void update(String strValue, StatusCode statusCode)
        {
            // Both comparisons run before the fields are overwritten. String.Equals treats two
            // nulls as equal, so a null-to-null update raises nothing. The status notification
            // fires before the value notification, so a value listener already sees the new
            // status.
            bool bValueChanged = !String.Equals(strValue, myStrValue);
            bool bStatusChanged = !StatusCode.Equals(statusCode, myStatus);
            myStrValue = strValue;
            myStatus = statusCode;
            if (bStatusChanged)
            {
                OnStatusChanged();
            }
            if (bValueChanged)
            {
                OnValueChanged();
            }
        }

        private void setError()
        {
            update(String.Empty, StatusCode.OK);
        }

        private void setDownloading()
        {
            update(String.Empty, StatusCode.DOWNLOADING);
        }

        private void setValue(String sValue)
        {
            update(sValue, StatusCode.OK);
        }

        private void myHandler_EvCompleted(BasicAutoSuggestHandler src)
        {
            if (src.IsError)
            {
                setError();
            }
            else if (src.IsReady)
            {
                setValue(buildValue(src));

                dbgWriteValueToLogFile();

            }
            else
            {
                setDownloading();
            }
        }

        #endregion
        #region Public interface

        public AutoSuggestValueLinkBase(String creationString, BasicAutoSuggestHandler asHandler, bool ownsHandler) 
            : base(creationString)
		{
            myHandler = asHandler;
            myOwnsHandler = ownsHandler;

            myHandler.EvCompleted += new global::DalleZo.Avalanche.ESignalKitSuite.BasicAutoSuggestHandler.EvHandler(myHandler_EvCompleted);
            // Covers a handler that completed before the subscription, such as a shared one, by
            // running the completion path immediately.
            if (myHandler.IsCompleted)
            {
                myHandler_EvCompleted(myHandler);
            }
		}

		public override void Dispose()
		{
            if (myHandler != null)
            {
                // Removing a newly built delegate works because delegate equality compares the
                // target and the method.
                myHandler.EvCompleted -= new global::DalleZo.Avalanche.ESignalKitSuite.BasicAutoSuggestHandler.EvHandler(myHandler_EvCompleted);
                if (myOwnsHandler)
                {
                    myHandler.Dispose();
                }
                // Setting the field to null makes a second Dispose call do nothing.
                myHandler = null;
            }
		}

		// ValueLink overrides

		public override object Value
		{
			get 
			{
				return myStrValue;
			}
		}

        public override DalleZo.Avalanche.StatusCode StatusCode
        {
            get
            {
                return myStatus;
            }
        }

        public override DalleZo.Avalanche.StatusDescription StatusDescription
        {
            get
            {
                return new SimpleStatusDescription(myStatus);
            }
        }
		#endregion
        #region Private members
        BasicAutoSuggestHandler myHandler = null;
        String myStrValue = null;
        StatusCode myStatus;
        bool myOwnsHandler = false;
		#endregion
    }
}
