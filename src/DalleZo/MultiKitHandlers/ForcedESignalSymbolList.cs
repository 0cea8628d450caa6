/*
 * Keeps an in-memory, uppercased set of symbols read from essl.tab in the WinROSS file path and
 * answers membership checks against it. The static constructor loads the file and starts a
 * System.Threading.Timer that reloads it every 300000 ms (five minutes), but only when the file's
 * last write time has moved forward. Each reload builds a fresh collection and swaps it in under
 * the type lock that IsESSymbol also takes, so a reader sees either the whole old list or the
 * whole new one.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Threading;


namespace DalleZo.MultiKitHandlers
{
	/// <summary>
	/// This deals with the syncup with the master symbol lists at WinROSS.
	/// </summary>
	public class ForcedESignalSymbolList
	{
		private const long ESignalTimerPeriod = 300000L;
		
		/// <summary>
		/// When false, IsESSymbol answers false for every symbol without looking at the list.
		/// </summary>
		public static bool UseForcedESignalSymbolList = true;

		private static string ourESignalSymbolListFileName = null;
		private static DateTime ourLoadedESignalFileTime = DateTime.MinValue;
		private static StringCollection ourESignalSymbols = new StringCollection();
		private static Timer ourESignalTimer = null;

		public static bool IsESSymbol(string symbolNameStr)
		{
			lock(typeof(ForcedESignalSymbolList)) //we have to because of the timer update...
			{
				// The input is trimmed and uppercased with the invariant culture, the same way
				// LoadKnownESignalSymbols stores entries, so " abc " matches a file line "abc".
				if (UseForcedESignalSymbolList)
					return (ourESignalSymbols.Contains(symbolNameStr.Trim().ToUpper(CultureInfo.InvariantCulture)));
				else
					return false;
			}
		}

		static ForcedESignalSymbolList()
		{
			ourESignalSymbolListFileName = Path.Combine(WinrosIniReader.FilePath, "essl.tab");
			//
			ourESignalTimer = new Timer(new TimerCallback(onESTimer), null, ESignalTimerPeriod, ESignalTimerPeriod);
			updateESignalSymbolList();
		}
		
		
		//
		private static void onESTimer(Object notUsed)
		{
			updateESignalSymbolList();
		}
		
		private static void updateESignalSymbolList()
		{
			if (!File.Exists(ourESignalSymbolListFileName)) 
				return;
			//
			DateTime t = File.GetLastWriteTimeUtc(ourESignalSymbolListFileName);
			// The first check always passes, because the stored time starts at DateTime.MinValue.
			if (t <= ourLoadedESignalFileTime) 
				return;
			//
			StringCollection esSymbols = LoadKnownESignalSymbols();
			if (esSymbols == null)
				return;
			// The stored time moves forward only after a successful read, so a failed read is
			// tried again on the next timer tick.
			ourLoadedESignalFileTime = t;
			//
			lock(typeof(ForcedESignalSymbolList)) //Later we may use a ReaderWriterLock
			{
				ourESignalSymbols = esSymbols;
			}
			
		}
		
		private static StringCollection LoadKnownESignalSymbols()
		{
			StringCollection list = new StringCollection();
			// A read failure yields null so the current list is kept.
			try
			{
				StreamReader reader = new StreamReader(ourESignalSymbolListFileName);
				while(true) 
				{
					string line = reader.ReadLine();
					if (line == null) break;
					//
					string symbolName = line.Trim().ToUpper(CultureInfo.InvariantCulture);
					if (symbolName.Length > 0) 
					{
						// Blank lines are dropped and a repeated symbol is kept once.
						if (!list.Contains(symbolName)) list.Add(symbolName);
					}
				}
				reader.Close();
			}
			catch { return null; }
			//
			return list;
		}

	}
}
