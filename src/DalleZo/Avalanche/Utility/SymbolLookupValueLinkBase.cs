/*
 * Turns the completion of a symbol lookup handler into a string value and a status that listeners
 * of the value link base can observe. Each completion maps to one of three outcomes: error, ready
 * value or downloading. Subclasses supply the text for the first two through buildErrorDesc and
 * buildValue.
 */
using System;
using DalleZo.Avalanche;
using DalleZo.Avalanche.ESignalKitSuite;
using DalleZo.Avalanche.MivoLinSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.Utility
{
	internal class SymbolLookupFilterInfo
	{
		public SymbolLookupFilterInfo(BasicSymbolLookupHandler src)
		{
		}

	}
	//***************************************************************
	internal class SymbolLookupValueLinkBase: ValueLinkBase
	{
		private string myStrValue;
		private StatusCode myStatus;
		private bool myOwnsHandler;
		private BasicSymbolLookupHandler myHandler;

		//----------------------------------------------------------
		public SymbolLookupValueLinkBase(string creationString, BasicSymbolLookupHandler slHandler, bool ownsHandler) : base(creationString)
		{
			myHandler = slHandler;
			myOwnsHandler = ownsHandler;
			myHandler.EvCompleted += myHandler_EvCompleted;
			// A handler that finished before this subscription raises no further event, so its
			// result is applied here at once.
			if (myHandler.IsCompleted)
			{
				myHandler_EvCompleted(myHandler);
			}
		}
		//-------- IDisposable -------------------------------------

		public override void Dispose()
		{
			if (myHandler != null)
			{
				myHandler.EvCompleted -= myHandler_EvCompleted;
				// The handler is disposed only when this link was given ownership of it; otherwise
				// it stays with its creator.
				if (myOwnsHandler)
					myHandler.Dispose();
				myHandler = null;
			}
		}
		//---------- ValueLinkBase  ---------------------------

		public override object Value 
		{ 
			get { return myStrValue; }
		}

		public override StatusCode StatusCode { get { return myStatus; } }
		public override StatusDescription StatusDescription { get { return new SimpleStatusDescription(myStatus); } }

		//--------------------------------------------------------
		protected virtual string buildValue(BasicSymbolLookupHandler src)
		{
			return null;
		}

		protected virtual string buildErrorDesc(BasicSymbolLookupHandler src)
		{
			return String.Empty;
		}

		//--------------------------------------------------------

		protected static bool writeToLog(string s)
		{
			return false;
		}

		public bool dbgWriteValueToLogFile()
		{
			return false;
		}

		private void update(string strValue, StatusCode statusCode)
		{
			bool valueChanged = (strValue != myStrValue);
			bool statusChanged = (statusCode != myStatus);

			// Fields are set before notifying, so handlers reading Value or StatusCode see the new
			// state. Each event fires only for the part that differs.
			myStrValue = strValue;
			myStatus = statusCode;

			// order is not meaningful here. anyway, changed status means that we have a new value or an error
			if (statusChanged)
				OnStatusChanged();

			if (valueChanged)
				OnValueChanged();
		}

		private void setError(string errDesc)
		{
			update(errDesc, StatusCode.Ok);
		}

		private void setDownloading()
		{
			update(String.Empty, StatusCode.Downloading);
		}

		private void setValue(string sValue)
		{
			update(sValue, StatusCode.Ok);
		}

		private void myHandler_EvCompleted(BasicSymbolLookupHandler src)
		{
			// Error is checked first, so a handler reporting both error and ready yields the error
			// text. A handler reporting neither leaves an empty value with Downloading status.
			if (src.IsError)
			{
				setError(buildErrorDesc(src));
				return;
			}

			if (src.IsReady)
			{
				setValue(buildValue(src));
				dbgWriteValueToLogFile();
			}
			else
			{
				setDownloading();
			}
		}
	}
}
