/*
 * Evaluates an expression whose symbols are value-link signatures, keeping one live value link per
 * symbol and caching the computed result. Setting Expression hands it to ExpressionEvaluator,
 * which calls back into this object to find symbols and to fetch their current values from the
 * link collection. Value, format and last-time changes from the collection invalidate the cached
 * result and raise ContentChangedEvent. Status changes are forwarded as StatusChangedEvent.
 */
using System;
using System.Collections.Specialized;
using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.PlugIn;


namespace DalleZo.Avalanche.Utility
{
	//=======================================================

	public class ValueLinkExpressionEvaluator: ISymbolMatcher, ISymbolEvaluator, IDisposable, StatusSource
	{
		//-----------------------------------
		public event EventHandler ContentChangedEvent;
		//-----------------------------------
		public event StatusChanged StatusChangedEvent;
		//-----------------------------------


		private ValueLinkCollection myValueLinkCollection;
		private ExpressionEvaluator myExpressionEvaluator;
		private string myDefaultFieldName;
		private object mySavedValue;
		/// <summary>
		/// This is false until Value is first read. While it is false, further content changes
		/// raise no event, so listeners get at most one notification per read.
		/// </summary>
		private bool mySavedValueUpToDate;

		public ValueLinkExpressionEvaluator(string defaultFieldName)
		{
			// The evaluator gets this object in both roles: it finds where symbols end and
			// evaluates them.
			myExpressionEvaluator = new ExpressionEvaluator(this, this);

			myValueLinkCollection = new ValueLinkCollection();
			myValueLinkCollection.ValueChangedEvent +=OnValueChanged;
			myValueLinkCollection.StatusChangedEvent +=OnStatusChanged;
			myValueLinkCollection.FormatDefChangedEvent +=OnFormatDefChanged;
			myValueLinkCollection.LastTimeChangedEvent +=OnLastTimeChanged;

			myDefaultFieldName = defaultFieldName;
		}

		//-------------------------------------------------------

		public void Dispose()
		{
			myValueLinkCollection.ValueChangedEvent -=OnValueChanged;
			myValueLinkCollection.StatusChangedEvent -=OnStatusChanged;
			myValueLinkCollection.FormatDefChangedEvent -=OnFormatDefChanged;
			myValueLinkCollection.LastTimeChangedEvent -=OnLastTimeChanged;

			myValueLinkCollection.Dispose();
			myExpressionEvaluator = null;
		}

		//-------------------------------------------------------

		int ISymbolMatcher.MaxSymbolLength { get { return 128; } }

		string ISymbolMatcher.FindLongestMatch(string fromStr)
		{
			AnalyticsSignatureParser sp = new AnalyticsSignatureParser(fromStr);
			string res = sp.GetValueLink(true, true);
			if (res == null)
				res = sp.GetValueLink(true, false); //we also accept the links WITHOUT tailing ";p"
			return res;
		}

		//-------------------------------------------------------

		object ISymbolEvaluator.Evaluate(string symbolString)
		{
			AnalyticsSignatureParser sp = new AnalyticsSignatureParser(symbolString);
			// The link string is built the same way as in the Expression setter, so the lookup
			// finds the link registered there.
			string valueLinkString = sp.GetValueLink(true, myDefaultFieldName);
			return myValueLinkCollection.GetValue(valueLinkString);
		}

		//-------------------------------------------------------

		public string Expression 
		{
			get { return myExpressionEvaluator.Expression;  }
			set 
			{
				// Setting an equal expression keeps the existing links and raises nothing.
				if (myExpressionEvaluator.Expression == value)
					return;

				myExpressionEvaluator.Expression = value;

				// Links of the old expression are dropped, then one link is added for each symbol
				// found in the new expression.
				myValueLinkCollection.Clear();

				StringCollection sc = myExpressionEvaluator.GetSymbols();
				foreach (string s in sc)
				{
					AnalyticsSignatureParser sp = new AnalyticsSignatureParser(s);
					string vl = sp.GetValueLink(true, myDefaultFieldName);
					myValueLinkCollection.AddLink(vl);
				}
				OnContentChanged();
			}
		}

		//-------------------------------------------------------

		public object Value 
		{ 
			get 
			{ 
				// The expression is evaluated at most once between content changes.
				if (! mySavedValueUpToDate)
				{
					mySavedValue = myExpressionEvaluator.Evaluate();
					mySavedValueUpToDate = true;
				}
				return mySavedValue;
			} 
		}

		public string FormattedPriceValue 
		{ 
			get 
			{
				object val = this.Value;
				if (val == null)
				{
					return LastError;
				}
				else
				{
					try
					{
						// A value that is not a boxed double throws here and gives an empty
						// string, as NaN does. A null value shows the evaluator's last error
						// instead.
						double value = (double)val;
						if (double.IsNaN(value))
							return String.Empty;

						Price valP = new Price(value);
						return myValueLinkCollection.FormatDef.Format(valP); 
					}
					catch (Exception)
					{
						return String.Empty;
					}
				}
			} 
		}

		//-------------------------------------------------------

		public DateTime LastTime { get { return myValueLinkCollection.LastTime; } }
		public bool IsLastTimeAvailable { get { return myValueLinkCollection.IsLastTimeAvailable; } }
		public TimeZoneOffset LastTimeZoneOffset { get { return myValueLinkCollection.LastTimeZoneOffset; } }
		public string FormattedLastTime 
		{ 
			get 
			{
				// Without a time zone offset, the time is formatted with a zero offset.
				TimeSpan offsetFromGMT = (LastTimeZoneOffset != null) ? LastTimeZoneOffset.GetOffsetFromUTC(LastTime) : new TimeSpan(0L);
				return TimeDisplay.Format(LastTime, offsetFromGMT); 
			}
		}

		public string LastError { get { return myExpressionEvaluator.LastError; } }

		public StatusCode StatusCode { get { return myValueLinkCollection.StatusCode;} }
		public StatusDescription StatusDescription { get { return myValueLinkCollection.StatusDescription; } }

		void OnStatusChanged(StatusSource s)
		{
			if (StatusChangedEvent != null)
				StatusChangedEvent(this);
		}

		//-------------------------------------------------------

		private void OnValueChanged(IValueLink link)
		{
			OnContentChanged();
		}

		private void OnFormatDefChanged(IFormatDefSource fmtSource)
		{
			OnContentChanged();
		}

		private void OnLastTimeChanged(ILastTimeSource ltSource)
		{
			// Marking the cache current first makes OnContentChanged invalidate it and raise the
			// event, even if Value was not read since the last change.
			mySavedValueUpToDate = true;
			OnContentChanged();
		}

		private void OnContentChanged()
		{
			// Only the first change after a read raises ContentChangedEvent. For example, two
			// value changes with no read in between produce one event.
			if (mySavedValueUpToDate)
			{
				mySavedValueUpToDate = false;
				if (ContentChangedEvent != null)
					ContentChangedEvent(this, null);
			}
		}
		//-------------------------------------------------------

	}
}
