using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using DalleZo.Utility;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.ExtDataKitSuite.DataDirectService;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	/// <summary>
	/// Hands out the records and time series of the economic data symbols of the repository, keeps
	/// them while they live, and fills them with the report data the ZEDataManager fetches. An
	/// observation shows in the field its mapping names, or in a field of its own named after it.
	/// </summary>
	public class ZEDataRecordManager
	{
		private const string OBSERVATION_INFO_FILE_NAME = "ZEObservationInfo.txt";

		private static ZEDataRecordManager ourInstance;

		private List<ZEDataRecord> myRecords = new List<ZEDataRecord>();
		private List<ZEDataTimeSeries> myTimeSeries = new List<ZEDataTimeSeries>();
		private Dictionary<string, RecordField> myRecordFields = new Dictionary<string, RecordField>();
		private Dictionary<string, TimeSeriesField> myTimeSeriesFields = new Dictionary<string, TimeSeriesField>();
		private List<ZEDataObservationInfo> myObservationInfos;
		private RecordField[] myKnownRecordFields = StandardRecordFields.All;

		private ZEDataRecordManager()
		{
		}

		public static ZEDataRecordManager Instance
		{
			get
			{
				if (ourInstance == null)
					ourInstance = new ZEDataRecordManager();
				return ourInstance;
			}
		}

		#region Symbols

		/// <summary>
		/// The repository's economic data symbol of that name (with or without the ZE@ prefix), or
		/// null.
		/// </summary>
		public ZEDataSymbol GetZeSymbol(string symbolName)
		{
			string name = symbolName != null && symbolName.StartsWith(ExtDataSymbolBase.ZEPrefix)
				? symbolName.Substring(ExtDataSymbolBase.ZEPrefix.Length) : symbolName;
			if (name == null || !ExtDataSymbolRepository.Instance.Contains(name))
				return null;
			return ExtDataSymbolRepository.Instance[name] as ZEDataSymbol;
		}

		private IEnumerable<ZEDataSymbol> allZeSymbols
		{
			get { return ExtDataSymbolRepository.Instance.GetSymbols(false).OfType<ZEDataSymbol>(); }
		}

		/// <summary>
		/// Moves the values of the live records and series of a symbol to the fields of its new
		/// mappings.
		/// </summary>
		public void ChangeSymbol(ZEDataSymbol newSymbol, ZEDataSymbol oldSymbol)
		{
			foreach (ZEDataRecord record in myRecords.ToArray())
				if (GetZeSymbol(record.Symbol.Value) == newSymbol)
					record.ChangeMapping(newSymbol.ObservationMapping, oldSymbol.ObservationMapping);
			foreach (ZEDataTimeSeries series in myTimeSeries.ToArray())
				if (GetZeSymbol(series.Symbol.Value) == newSymbol)
					series.ChangeMapping(newSymbol.ObservationMapping, oldSymbol.ObservationMapping);
		}

		#endregion

		#region Fields

		/// <summary>
		/// The record fields of the program that a mapping may name; the standard fields until the
		/// program hands over its full set.
		/// </summary>
		public void SetRecordFields(RecordField[] fields)
		{
			myKnownRecordFields = fields;
		}

		/// <summary>
		/// The known record field the mapping names, or else the field named after the observation
		/// (ZE_ and its name), of the observation's type (double when unknown).
		/// </summary>
		public RecordField GetRecordField(ZEObservationMapping mapping)
		{
			if (!string.IsNullOrEmpty(mapping.FieldName))
			{
				RecordField standard = myKnownRecordFields.FirstOrDefault(f => f.Name == mapping.FieldName);
				if (standard != null)
					return standard;
			}
			string name = mapping.Observation.FSName;
			RecordField field;
			if (!myRecordFields.TryGetValue(name, out field))
			{
				Type type = mapping.Observation.ObservationType;
				field = new RecordField(name, name, type == null || type == typeof(object) ? typeof(double) : type);
				myRecordFields.Add(name, field);
			}
			return field;
		}

		/// <summary>
		/// The standard series field the mapping names, or else the field named after the
		/// observation; series values are numbers.
		/// </summary>
		public TimeSeriesField GetTimeSeriesField(ZEObservationMapping mapping)
		{
			if (!string.IsNullOrEmpty(mapping.FieldName))
			{
				TimeSeriesField standard = StandardFields.AsArray.FirstOrDefault(f => string.Equals(f.Name, mapping.FieldName, StringComparison.OrdinalIgnoreCase));
				if (standard != null)
					return standard;
			}
			return rawTimeSeriesField(mapping.Observation.FSName);
		}

		private TimeSeriesField rawTimeSeriesField(string fsName)
		{
			string name = fsName.ToUpper();
			TimeSeriesField field;
			if (!myTimeSeriesFields.TryGetValue(name, out field))
			{
				field = new TimeSeriesField(name, typeof(double), fsName);
				myTimeSeriesFields.Add(name, field);
			}
			return field;
		}

		private static IEnumerable<ZEObservationMapping> mappingsOf(ZEDataSymbol symbol)
		{
			return symbol == null || symbol.ObservationMapping == null
				? Enumerable.Empty<ZEObservationMapping>() : symbol.ObservationMapping.Where(m => m != null && m.Observation != null);
		}

		public List<RecordField> GetRecordFieldsForZESymbol(string symbolName)
		{
			List<RecordField> fields = new List<RecordField> { StandardRecordFields.TYPE, StandardRecordFields.IS_BIDASKLESSCURRENT };
			foreach (ZEObservationMapping mapping in mappingsOf(GetZeSymbol(symbolName)))
			{
				RecordField field = GetRecordField(mapping);
				if (!fields.Contains(field))
					fields.Add(field);
			}
			return fields;
		}

		public List<RecordField> GetAllRecordFields()
		{
			List<RecordField> fields = new List<RecordField> { StandardRecordFields.TYPE, StandardRecordFields.IS_BIDASKLESSCURRENT };
			foreach (ZEDataSymbol symbol in allZeSymbols)
				foreach (ZEObservationMapping mapping in mappingsOf(symbol))
				{
					RecordField field = GetRecordField(mapping);
					if (!fields.Contains(field))
						fields.Add(field);
				}
			return fields;
		}

		public List<TimeSeriesField> GetAllTimeSeriesFields()
		{
			List<TimeSeriesField> fields = new List<TimeSeriesField>();
			foreach (ZEDataSymbol symbol in allZeSymbols)
				foreach (ZEObservationMapping mapping in mappingsOf(symbol))
				{
					TimeSeriesField field = GetTimeSeriesField(mapping);
					if (!fields.Contains(field))
						fields.Add(field);
				}
			return fields;
		}

		/// <summary>
		/// The field of the symbol's first observation; Close for an unknown symbol.
		/// </summary>
		public TimeSeriesField GetDefaultTimeSeriesField(SymbolName symbol)
		{
			ZEObservationMapping first = mappingsOf(GetZeSymbol(symbol.Value)).FirstOrDefault();
			return first != null ? GetTimeSeriesField(first) : StandardFields.Close;
		}

		/// <summary>
		/// The description of a column of a data source from ZEObservationInfo.txt (a line a column,
		/// seven tab-separated fields); null when the file or the line is missing.
		/// </summary>
		public ZEDataObservationInfo GetObservationInfo(string dataSourceName, string columnName)
		{
			if (myObservationInfos == null)
			{
				string text = TextConfigRW.Load(OBSERVATION_INFO_FILE_NAME);
				myObservationInfos = text == null ? new List<ZEDataObservationInfo>()
					: text.Split('\n').Select(l => ZEDataObservationInfo.Parse(l.TrimEnd('\r'))).Where(i => i != null).ToList();
			}
			return myObservationInfos.FirstOrDefault(i => i.DataSourceName == dataSourceName && i.ColumnName == columnName);
		}

		#endregion

		#region Records and time series

		public Record GetRecord(SymbolName symbol, bool isSnapshot)
		{
			ZEDataRecord record = new ZEDataRecord(symbol, isSnapshot);
			myRecords.Add(record);
			return record;
		}

		public void RemoveRecord(ZEDataRecord record)
		{
			myRecords.Remove(record);
		}

		/// <summary>
		/// A new series of the symbol, which asks for its data at once.
		/// </summary>
		public TimeSeries GetTimeSeries(SymbolName symbol, TimeSeriesProperties properties)
		{
			ZEDataTimeSeries series = new ZEDataTimeSeries(symbol, properties);
			myTimeSeries.Add(series);
			if (GetZeSymbol(symbol.Value) != null)
				series.RequestNewSeries();
			else
				series.SetStatus(StatusCode.Error, new ZEStatusDescription("Symbol not found"));
			return series;
		}

		public void RemoveTimeSeries(ZEDataTimeSeries series)
		{
			myTimeSeries.Remove(series);
		}

		/// <summary>
		/// Fills the record with the latest row of its symbol's report data.
		/// </summary>
		public void RequestFieldValues(ZEDataRecord record)
		{
			ZEDataSymbol symbol = GetZeSymbol(record.Symbol.Value);
			if (symbol == null)
				return;
			ZEDataManager.Instance.RequestReportData(symbol, default(DateTime), default(DateTime), delegate(mainData data, Exception error)
			{
				if (error != null || data == null)
				{
					record.SetStatus(StatusCode.Error, new ZEStatusDescription(error != null ? error.Message : "No data"));
					return;
				}
				List<ZEObservationMapping> mappings = mappingsOf(symbol).ToList();
				Dictionary<RecordField, object> fields = new Dictionary<RecordField, object>();
				int last = lastRow(data);
				if (last >= 0)
					for (int col = 0; col < mappings.Count && col < data.values[last].Length; col++)
					{
						string name = mappings[col].Observation.FSName;
						fields[new RecordField(name, name, typeof(string))] = data.values[last][col].ToString(CultureInfo.InvariantCulture);
					}
				record.SetFields(fields, mappings);
				record.SetStatus(StatusCode.Ok, new ZEStatusDescription("OK"));
			});
		}

		/// <summary>
		/// Adds to the series the rows of its symbol's report data before the time given (all rows
		/// when it is the default time), a bar a row dated by its row label; the series is then
		/// exhausted.
		/// </summary>
		public void RequestTimeSeries(ZEDataTimeSeries series, DateTime before)
		{
			ZEDataSymbol symbol = GetZeSymbol(series.Symbol.Value);
			if (symbol == null)
				return;
			DateTime end = before == default(DateTime) ? default(DateTime) : before.AddDays(-1);
			ZEDataManager.Instance.RequestReportData(symbol, default(DateTime), end, delegate(mainData data, Exception error)
			{
				if (error != null || data == null)
				{
					series.SetStatus(StatusCode.Error, new ZEStatusDescription(error != null ? error.Message : "No data"));
					return;
				}
				List<ZEObservationMapping> mappings = mappingsOf(symbol).ToList();
				Dictionary<DateTime, Dictionary<TimeSeriesField, object>> rows = new Dictionary<DateTime, Dictionary<TimeSeriesField, object>>();
				for (int row = 0; data.rowLabels != null && row < data.rowLabels.Length && row < data.values.Length; row++)
				{
					DateTime time;
					if (!DateTime.TryParse(data.rowLabels[row], CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
						continue;
					Dictionary<TimeSeriesField, object> values = new Dictionary<TimeSeriesField, object>();
					for (int col = 0; col < mappings.Count && col < data.values[row].Length; col++)
						values[rawTimeSeriesField(mappings[col].Observation.FSName)] = data.values[row][col].ToString(CultureInfo.InvariantCulture);
					rows[time] = values;
				}
				series.IsExhausted = true;
				series.AddData(rows, mappings);
				series.SetStatus(StatusCode.Ok, new ZEStatusDescription("OK"));
			});
		}

		private static int lastRow(mainData data)
		{
			return data.values == null ? -1 : data.values.Length - 1;
		}

		#endregion
	}
}
