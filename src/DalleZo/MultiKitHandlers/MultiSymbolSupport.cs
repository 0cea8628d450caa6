namespace DalleZo.MultiKitHandlers
{
	using System;
	using System.ComponentModel;

	using DalleZo.Avalanche;
	using DalleZo.Avalanche.Utility;
	using DalleZo.Avalanche.KitSupport;
	using DalleZo.Avalanche.TimeSeriesSuite;

	
	#region Delegates
	/*==============================================================================
				Delegate:     SymbolResolved
				Description:  This is the delegate signature for the symbol resolved event in SymbolResolver
	*==============================================================================*/
	public delegate void SymbolResolved(SymbolName symbolName, Kit kit);
	#endregion
}
