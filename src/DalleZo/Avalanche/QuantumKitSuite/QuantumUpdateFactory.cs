using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Reader of the updates along with some factory methods
	/// that could be used to create an update appropriate
	/// for the received code.
	/// </summary>
	abstract class QuantumUpdateFactory
	{
		/// <summary>
		/// Every update code needs a case here; any other code is treated as a server problem and
		/// throws. The kit must not be null.
		/// </summary>
		internal static AbstractUpdate CreateUpdateFor(UpdateCode code, QuantumKit kit)
		{
			Param.NotNull(kit);
			switch (code)
			{
				case UpdateCode.PRICE:
					return new QuantumUpdate(kit);
				case UpdateCode.NEWS:
					return new QuantumNewsUpdate(kit, false);
				case UpdateCode.NEWS_BODY:
					return new QuantumNewsBodyUpdate(kit);
				case UpdateCode.PRICE_CORRECTION:
					return new QuantumCorrection(kit);
				case UpdateCode.NEWS_INFO:
					return new QuantumNewsInfoUpdate(kit);
				case UpdateCode.TIME:
					return new QuantumTimeUpdate(kit);
				case UpdateCode.SYMBOL_EXPIRATION:
					return new SymbolExpirationUpdate(kit);
				case UpdateCode.TIME_ZONE_OFFSET_CHANGE:
					return new TimeZoneOffsetChangedUpdate(kit);
				case UpdateCode.NEWS_SERVER_UP_DOWN:
					return new QuantumNewsServerUpOrDownUpdate(kit);
				default:
					throw new ServerProblemException("Illegal update code sent by the server"); 
			}
		}
	}
}
