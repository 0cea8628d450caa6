/*
 * Pairs a symbol name with an ergonomic name fetched from the kit, and re-raises that name's
 * change event as the parameterless NameChanged callback until Dispose unsubscribes and releases
 * it.
 */
using DalleZo.Utility;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Utility.CrashReporting;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.MarketProfile
{
	/// <summary>
	///  Middleman for grouping a symbolname and an ErgonomicName together.
	/// </summary>
	class Symbol
	{
		public VoidFunction NameChanged;
		private ErgonomicName myErgonomicName;
		private SymbolName mySymbolName;

		public Symbol(Kit kit, SymbolName symbol)
		{
			Param.NotNull(kit);
			// The kit must also implement SymbolInfoFacet, or this cast throws
			// InvalidCastException.
			SymbolInfoFacet symbolManager = (SymbolInfoFacet)kit;
			mySymbolName = symbol;
			myErgonomicName = symbolManager.GetErgonomicNameFor(symbol);
			myErgonomicName.ErgonomicNameChanged += OnNameChanged;
		}
		public void Dispose()
		{
			myErgonomicName.ErgonomicNameChanged -= OnNameChanged;
			myErgonomicName.DecrementRefCount();
			// After Dispose the field is null, so ErgonomicName and GetErgonomicName can no longer
			// be used.
			myErgonomicName = null;
		}
		private void OnNameChanged(ErgonomicName ename)
		{
			if (NameChanged != null)
			{
				NameChanged();
			}
		}
		public override string ToString()
		{
			return mySymbolName.ToString();
		}
		public string ErgonomicName
		{
			get
			{
				return myErgonomicName.LongName;
			}
		}
		public ErgonomicName GetErgonomicName()
		{
			// Each caller gets its own added reference and must decrement it when done.
			myErgonomicName.IncrementRefCount();
			return myErgonomicName;
		}
	}

}
