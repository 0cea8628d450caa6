/*
 * Static methods for the snapshoting of the symbols. Handles the static requests that do not
 * need QuantumKit and, therefore, QuantumSeries
 */

using System;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Entry points that build a snapshot, configure it and send its request, then return at once
	/// with the download still pending.
	/// </summary>
	public class QuantumSeriesSnapshotFacet
	{
		public QuantumSeriesSnapshotFacet()
		{
		}

		/// <summary>
		/// The returned snapshot is IN_PROGRESS or FAILURE until the reply is parsed. Subscribe to
		/// StatusChangedEvent to learn when it is ready.
		/// </summary>
		internal static TimeSeriesSnapshot GetRange(ServerConnection serverConnection, SymbolName symbol, Aggregation aggregation,
			DateTime from, DateTime to)
		{
			QuantumSeriesSnapshot series = new QuantumSeriesSnapshot(symbol, aggregation);
			series.SetDateRange(from, to);
			series.SendRequest(serverConnection);
			return series;
		}

		internal static TimeSeriesSnapshot GetTail(ServerConnection serverConnection, SymbolName symbol, Aggregation aggregation, int count)
		{
			QuantumSeriesSnapshot series = new QuantumSeriesSnapshot(symbol, aggregation);
			series.SetMaxCount(count);
			series.SendRequest(serverConnection);
			return series;
		}
	}
}
