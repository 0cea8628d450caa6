/*
 * Reads a server time of seconds since the Unix epoch after passing it through
 * OHLCVOi.ConvertMDSLong, and Run passes the update to the kit. An undefined value leaves Time at
 * Value.UndefinedDateTime.
 */
using System;
using System.IO;

using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for QuantumTimeUpdate.
	/// </summary>
    internal class QuantumTimeUpdate : AbstractUpdate
	{
		public QuantumTimeUpdate(QuantumKit session)
		{
			mySession = session;
		}
	
		public void Read(BinaryReader input)
		{
			long millis = OHLCVOi.ConvertMDSLong(QuantumReader.ReadInt64(input));
			if (Value.IsDefined(millis))
				myTime = new DateTime(1970, 1, 1) + TimeSpan.FromTicks(millis * TimeSpan.TicksPerSecond);
		}

		public void Run()
		{
			mySession.DispatchTimeUpdate(this);
		}

		public DateTime Time 
		{
			get {return myTime;}
		}

		private QuantumKit mySession;
		private DateTime myTime = Value.UndefinedDateTime;
	}
}
