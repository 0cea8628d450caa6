using System;
using System.Collections.Generic;

using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.Utility;

namespace DalleZo.Avalanche.InstrumentSuite
{
	/// <summary>
	/// A set of instruments opened from one InstrumentSource, one per symbol (symbols compare
	/// without regard to case), kept in the order they were added. The set owns its instruments
	/// and disposes them in Clear and Dispose. Its status sums up theirs: Downloading while any
	/// is downloading, then Error if any failed, else Ok.
	/// </summary>
	public class InstrumentSet : IDisposable, StatusSource
	{
		public InstrumentSet(InstrumentSource instrumentSource)
		{
			myInstrumentSource = instrumentSource;
		}

		public void Dispose()
		{
			Clear();
		}

		/// <summary>
		/// Opens the instrument of the symbol, or returns the one the set already holds for it.
		/// </summary>
		public Instrument Add(string symbolName)
		{
			Instrument instrument = this[symbolName];
			if (instrument != null)
			{
				return instrument;
			}

			instrument = myInstrumentSource.CreateInstrument(symbolName);
			myInstruments[symbolName] = instrument;
			mySymbols.Add(symbolName);
			instrument.StatusChangedEvent += new StatusChanged(OnInstrumentStatusChanged);
			instrument.ContentChangedEvent += new EventHandler(OnInstrumentContentChanged);

			OnContentChanged();
			OnStatusChanged();
			return instrument;
		}

		public void AddRange(string[] symbolNames)
		{
			foreach (string symbolName in symbolNames)
			{
				Add(symbolName);
			}
		}

		/// <summary>
		/// Closes every instrument of the set.
		/// </summary>
		public void Clear()
		{
			if (mySymbols.Count == 0)
			{
				return;
			}

			foreach (Instrument instrument in GetAllInstruments())
			{
				instrument.StatusChangedEvent -= new StatusChanged(OnInstrumentStatusChanged);
				instrument.ContentChangedEvent -= new EventHandler(OnInstrumentContentChanged);
				instrument.Dispose();
			}
			myInstruments.Clear();
			mySymbols.Clear();

			OnContentChanged();
			OnStatusChanged();
		}

		/// <summary>
		/// The instrument of the symbol, or null when the set has none.
		/// </summary>
		public Instrument this[string symbolName]
		{
			get
			{
				Instrument instrument;
				myInstruments.TryGetValue(symbolName, out instrument);
				return instrument;
			}
		}

		public string[] GetAllSymbols()
		{
			return mySymbols.ToArray();
		}

		public Instrument[] GetAllInstruments()
		{
			Instrument[] result = new Instrument[mySymbols.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = myInstruments[mySymbols[i]];
			}
			return result;
		}

		/// <summary>
		/// The value of the field in the instrument of the symbol; null when the set has no such
		/// instrument or the kit no such field.
		/// </summary>
		public object GetValue(string symbolName, string fieldName)
		{
			Instrument instrument = this[symbolName];
			if (instrument == null)
			{
				return null;
			}
			return instrument.ReadFieldValue(fieldName);
		}

		/// <summary>
		/// The value of the field in each instrument, in the order of the set.
		/// </summary>
		public object[] GetAllValues(RecordField recordField)
		{
			Instrument[] instruments = GetAllInstruments();
			object[] result = new object[instruments.Length];
			for (int i = 0; i < instruments.Length; i++)
			{
				result[i] = instruments[i].ReadFieldValue(recordField);
			}
			return result;
		}

		/// <summary>
		/// Formats a price computed from the instruments of the set (a spread, a ratio ...) with
		/// the finest of their formats, so that no instrument's precision is lost.
		/// </summary>
		public string FormatCombinedPrice(Price p)
		{
			FormatDefinition combined = null;
			foreach (Instrument instrument in GetAllInstruments())
			{
				if (instrument.StatusCode != StatusCode.Ok)
				{
					continue;
				}
				FormatDefinition formatDef = instrument.FormatDefinition;
				if (formatDef != null && (combined == null || formatDef.MinimumPriceMove < combined.MinimumPriceMove))
				{
					combined = formatDef;
				}
			}
			if (combined == null)
			{
				return ((double)p).ToString();
			}
			return combined.Format(p);
		}

		/// <summary>
		/// Counts the instruments that are ready, still downloading and failed.
		/// </summary>
		public void CountStatuses(out int ok, out int busy, out int error)
		{
			ok = 0;
			busy = 0;
			error = 0;
			foreach (Instrument instrument in GetAllInstruments())
			{
				switch (instrument.StatusCode)
				{
					case StatusCode.Ok:
						ok++;
						break;
					case StatusCode.Error:
						error++;
						break;
					default:
						busy++;
						break;
				}
			}
		}

		#region StatusSource
		public StatusCode StatusCode
		{
			get
			{
				int ok, busy, error;
				CountStatuses(out ok, out busy, out error);
				if (busy > 0)
				{
					return StatusCode.Downloading;
				}
				return error > 0 ? StatusCode.Error : StatusCode.Ok;
			}
		}

		/// <summary>
		/// With an error, names the symbols that failed.
		/// </summary>
		public StatusDescription StatusDescription
		{
			get
			{
				StatusCode code = StatusCode;
				if (code != StatusCode.Error)
				{
					return new SimpleStatusDescription(code);
				}
				List<string> failed = new List<string>();
				foreach (string symbolName in mySymbols)
				{
					if (myInstruments[symbolName].StatusCode == StatusCode.Error)
					{
						failed.Add(symbolName);
					}
				}
				return new SimpleStatusDescription("Unable to get " + string.Join(", ", failed.ToArray()));
			}
		}

		public event StatusChanged StatusChangedEvent;
		#endregion

		/// <summary>
		/// Raised when instruments are added or removed, and when the content of one changes.
		/// </summary>
		public event EventHandler ContentChangedEvent;

		private void OnInstrumentStatusChanged(StatusSource source)
		{
			OnStatusChanged();
		}

		private void OnInstrumentContentChanged(object sender, EventArgs e)
		{
			OnContentChanged();
		}

		private void OnStatusChanged()
		{
			if (StatusChangedEvent != null)
			{
				StatusChangedEvent(this);
			}
		}

		private void OnContentChanged()
		{
			if (ContentChangedEvent != null)
			{
				ContentChangedEvent(this, EventArgs.Empty);
			}
		}

		private InstrumentSource myInstrumentSource;
		private Dictionary<string, Instrument> myInstruments = new Dictionary<string, Instrument>(StringComparer.OrdinalIgnoreCase);
		private List<string> mySymbols = new List<string>();
	}
}
