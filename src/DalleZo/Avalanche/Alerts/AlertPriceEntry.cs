/*
 * AlertPriceEntry is a serializable price alert for one symbol and field, with above and below
 * thresholds kept both as entered text and as doubles. Connect attaches an AlertInstrument. Each
 * content change reads the field, turns a Price, double, float or int into a double and refreshes
 * CurrentValue. If the entry is enabled, the value is compared with both thresholds, the alert is
 * logged and fired once, and the entry disables itself. Deserialization accepts a layout with a
 * single Movement key and one value as well as the two-threshold layout that GetObjectData writes.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

using DalleZo.Avalanche.BooleanExpressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.Alerts
{
	[Serializable()]
	public class AlertPriceEntry : AlertEntry, ISerializable
	{
		public event System.EventHandler FireAlert;

		public string Symbol="";
		public string Field="Last";
		public string CurrentValue = "";

		/// <summary>
		/// If price is greater than this, fire the alert
		/// </summary>
		public string ValueAbove = "";
		/// <summary>
		/// Comparisons use only the double thresholds; the text fields are used for validation and
		/// for display in the alert message.
		/// </summary>
		public double DoubleValAbove = 0;

		/// <summary>
		/// If price is less than this, fire the alert
		/// </summary>
		public string ValueBelow = "";
		public double DoubleValBelow = 0;

		private AlertInstrument myInstrument;

		public AlertPriceEntry()
		{
		}

		/// <summary>
		/// Key names are collected first because SerializationInfo throws SerializationException
		/// for a missing name, so optional keys are read only after a Contains check.
		/// </summary>
		public AlertPriceEntry(SerializationInfo info, StreamingContext context)
		{
			System.Collections.ArrayList validKeys = new System.Collections.ArrayList();
			SerializationInfoEnumerator sv =  info.GetEnumerator();
			while(sv.MoveNext())
			{
				validKeys.Add(sv.Name);
			}
			Symbol = info.GetString("Symbol");
			Field = info.GetString("Field");
			if (validKeys.Contains("Movement"))
			{
				string val = info.GetString("Movement");
				// ">=" maps to an above threshold; any other Movement value is treated as a below
				// threshold.
				if (val == ">=")
				{
					ValueAbove = info.GetString("Value");
					DoubleValAbove = info.GetDouble("DoubleVal");
					ValueBelow = "";
					// Negative infinity can never be reached by a defined value, so only the above
					// side can fire; the branch below uses positive infinity the same way.
					DoubleValBelow = System.Double.NegativeInfinity;
				}
				else
				{
					ValueAbove = "";
					DoubleValAbove = System.Double.PositiveInfinity;
					ValueBelow = info.GetString("Value");
					DoubleValBelow = info.GetDouble("DoubleVal");
				}
			}
			else
			{
				ValueAbove = info.GetString("ValueAbove");
				DoubleValAbove = info.GetDouble("DoubleValAbove");
				ValueBelow = info.GetString("ValueBelow");
				DoubleValBelow = info.GetDouble("DoubleValBelow");
			}			
			Note = info.GetString("Note");
			Enabled = info.GetBoolean("Enabled");
			if (validKeys.Contains("EMailSubject")) 
			{
				EMailSubject = info.GetString("EMailSubject");
			}
			else
			{
				EMailSubject = "";
			}
			if (validKeys.Contains("IsPlaceholder"))
			{
				IsPlaceholder = info.GetBoolean("IsPlaceholder");
			}
			else
			{
				IsPlaceholder = false;
			}
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Symbol",Symbol);
			info.AddValue("Field",Field);
			info.AddValue("ValueAbove",ValueAbove);
			info.AddValue("DoubleValAbove",DoubleValAbove);
			info.AddValue("ValueBelow",ValueBelow);
			info.AddValue("DoubleValBelow",DoubleValBelow);
			info.AddValue("Note",Note);
			info.AddValue("Enabled",Enabled);
			info.AddValue("EMailSubject",EMailSubject);
			info.AddValue("IsPlaceholder",IsPlaceholder);
		}

		public StatusCode StatusCode
		{
			get
			{
				if (myInstrument != null)
				{
					return myInstrument.StatusCode;
				}

				return StatusCode.INVALID_SYMBOL;
			}
		}

		public StatusDescription StatusDescription
		{
			get
			{
				if (myInstrument != null)
				{
					return myInstrument.StatusDescription;
				}

				return new SimpleStatusDescription(Symbol + ": Invalid expression");
			}
		}

		/// <summary>
		/// Valid when the symbol is non-blank and at least one threshold text is non-blank; the
		/// double values are not checked here.
		/// </summary>
		public override bool IsValid()
		{
			if(Symbol.Trim()=="")
			{
				return false;
			}
			if(ValueAbove.Trim() == "" && ValueBelow.Trim() == "")
			{
				return false;
			}
			// It's okay if both thresholds are set; alert triggers if the price is EITHER above the higher one or below the lower one.
			
			return true;
		}
		/// <summary>
		/// Compares symbol, field and the two numeric thresholds; Note, Enabled and the threshold
		/// text are ignored.
		/// </summary>
		public bool Equals(AlertPriceEntry ent)
		{
			return Symbol == ent.Symbol && Field == ent.Field && DoubleValAbove == ent.DoubleValAbove && DoubleValBelow == ent.DoubleValBelow;
		}

		public override void Dispose()
		{
			Disconnect();
		}

		/// <summary>
		/// Connect takes ownership of the instrument, because Disconnect disposes it. The first
		/// refresh runs only when the status is NO_ERROR.
		/// </summary>
		public void Connect(AlertInstrument instrument)
		{
			Disconnect();

			myInstrument = instrument;
			
			myInstrument.ContentChangedEvent +=OnContextChanged;
			myInstrument.StatusChangedEvent += OnStatusChanged;

			if (myInstrument.StatusCode == StatusCode.NO_ERROR)
			{
				InitialRefresh();
			}
		}
        
		public override void Disconnect()
		{
			if (myInstrument != null)
			{
				myInstrument.StatusChangedEvent -= OnStatusChanged;
				myInstrument.ContentChangedEvent -= OnContextChanged;
				myInstrument.Dispose();
				myInstrument = null;
			}
		}

		public override String ToString()
		{
			if (myInstrument != null && myInstrument.IsValidExpression())
			{
				return myInstrument.ErgonomicName;
			}

			return Symbol;
		}
		/// <summary>
		/// Enabling hands the entry back to AlertsManager to be connected; disabling does nothing
		/// here.
		/// </summary>
		protected override void OnEnablementChanged()
		{
			if (Enabled)
			{
				AlertsManager.Instance.ConnectAlertEntry(this);
			}
		}

		/// <summary>
		/// Accepts only defined numeric values and refreshes CurrentValue, raising OnAlertUpdated
		/// when the text changes; it never compares thresholds or fires.
		/// </summary>
		private void InitialRefresh()
		{
			object val = myInstrument.ReadFieldValue(Field);
			if (val == null)
			{
				return;
			}

			if (val.GetType() == typeof(Price))
			{
				try
				{
					double d = (double)(Price)val;
					if (!Value.IsDefined(d))
					{
						return;
					}
				}
				catch
				{
					return;
				}
			}
			else if (val.GetType() == typeof(double))
			{
				try
				{
					double d = (double)val;

					if (!Value.IsDefined(d))
					{
						return;
					}
				}
				catch
				{
					return;
				}
			}
			else if (val.GetType() == typeof(float))
			{
				try
				{
					float f = (float)val;

					if (!Value.IsDefined(f))
					{
						return;
					}
				}
				catch
				{
					return;
				}
			}
			else if (val.GetType() == typeof(int))
			{
				try
				{
					int i = (int)val;

					if (!Value.IsDefined(i))
					{
						return;
					}
				}
				catch
				{
					return;
				}
			}
			else
			{
				return;
			}

			string formattedString = myInstrument.ReadFormattedFieldValue(Field);
			if (formattedString != CurrentValue)
			{
				CurrentValue = formattedString;
				OnAlertUpdated();
			}
		}
		private void OnStatusChanged(StatusSource source)
		{
			OnAlertUpdated();
		}

		/// <summary>
		/// Any non-numeric or undefined value leaves CurrentValue and the alert state untouched.
		/// </summary>
		private void OnContextChanged(object src, System.EventArgs e)
		{
			object val = myInstrument.ReadFieldValue(Field);
			if (val == null)
			{
				return;
			}

			double valAsDouble = 0;

			if (val.GetType() == typeof(Price))
			{
				try
				{
					double d = (double)(Price)val;

					if (!Value.IsDefined(d))
					{
						return;
					}

					valAsDouble = d;
				}
				catch
				{
					return;
				}
			}
			else if (val.GetType() == typeof(double))
			{
				try
				{
					double d = (double)val;

					if (!Value.IsDefined(d))
					{
						return;
					}

					valAsDouble = d;
				}
				catch
				{
					return;
				}
			}
			else if (val.GetType() == typeof(float))
			{
				try
				{
					float f = (float)val;

					if (!Value.IsDefined(f))
					{
						return;
					}

					valAsDouble = f;
				}
				catch
				{
					return;
				}
			}
			else if (val.GetType() == typeof(int))
			{
				try
				{
					int i = (int)val;

					if (!Value.IsDefined(i))
					{
						return;
					}

					valAsDouble = i;
				}
				catch
				{
					return;
				}
			}
			else
			{
				return;
			}

			string formattedString = myInstrument.ReadFormattedFieldValue(Field);

			if (formattedString != CurrentValue)
			{
				CurrentValue = formattedString;
				OnAlertUpdated();
			}

			if (!Enabled)
			{
				return;
			}

			string conditionString = null;
			// Both checks run independently. With Below 10 and Above 5: a value of 4 gives "Below
			// 10", 12 gives "Above 5", and 7 gives "Below 10 and Above 5".
			if(valAsDouble <= DoubleValBelow)
			{
				conditionString = "Below " + ValueBelow;
			}
			if (valAsDouble >= DoubleValAbove)
			{
				if (conditionString == null)
				{
					conditionString = "Above " + ValueAbove;
				}
				else
				{
					conditionString += " and Above " + ValueAbove;
				}
			}

			if (conditionString != null)
			{
				OnFireAlert(conditionString); // this is only a valid call if a condition was met
				Enabled = false; // this alert has now fired, and should not be re-sent until someone comes back through the UI and re-checks the box.
			}
		}

		private void OnFireAlert(string condition)
		{
			string alertString = Field + " of " + myInstrument.ErgonomicName + " is " + condition;
			string valueString = myInstrument.ReadFormattedFieldValue(Field);
			// The detail text is ": " plus the value for the Last field, and " of Bid: " plus the
			// value for a field such as Bid.
			AlertLogEntry logEntry = new AlertLogEntry(LogEntryType.PriceAlert, alertString, Note, this, myInstrument.OffsetFromUTC, Symbol, ((Field != "Last") ? (" of " + Field) : "") + ": " + valueString);

			// The log is capped at 200 entries: at 200 or more, index 199 is removed before the
			// new entry goes in at index 0, so a full log of 200 stays at 200.
			if (AlertsManager.Instance.AlertsLog.Count >= 200)
			{
				AlertsManager.Instance.AlertsLog.RemoveAt(199);
			}

			AlertsManager.Instance.AlertsLog.AddAt(0, logEntry);

			if (FireAlert != null)
			{
				FireAlert(this, new EventArgs());
			}
		}
	}
}
