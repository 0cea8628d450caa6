/*
 * Converts between the type names used in the symbol-search XML and SymbolType values, in both
 * directions. Text is matched after lower-casing, while SymbolType is matched by its TypeCode.
 * Both directions throw IOException for anything unmapped.
 */
using System;
using System.IO;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Helper class to process symbol search XML protocol.
	/// </summary>
	internal class XmlSupport
	{
		/// <summary>
		/// Generates symbol type from the type given in XML reply.
		/// </summary>
		public static SymbolType SymbolTypeOfXmlType(string type)
		{
			// Lower-casing makes "Future" map to Future, but surrounding spaces still fail to
			// match, which is why callers trim first.
			switch (type.ToLower())
			{
				case "index": 
					return SymbolType.Index;
				case "index_option": 
					return SymbolType.IndexOption;
				case "future": 
					return SymbolType.Future;
				case "future_option": 
					return SymbolType.FutureOption;
				case "equity": 
					return SymbolType.Equity;
				case "ssf":
					return SymbolType.SingleStockFuture;
				case "equity_option": 
					return SymbolType.EquityOption;
				case "spread": 
					return SymbolType.SymbolSpreadInstrument;
				// Both spellings are accepted, but the reverse conversion emits only
				// "platts_category", so "platts" does not round-trip unchanged.
				case "platts": 
				case "platts_category": 
					return SymbolType.PlattsCategory;
				case "termed_supplier":
					return SymbolType.TermedSupplier;
				case "cashprice":
					return SymbolType.CashPrice;
				case "cashbond":
					return SymbolType.CashBond;
				case "forex": 
					return SymbolType.Forex;
				case "lme_spread":
					return SymbolType.LmeOptionSpread;
				case "lme_warehouse":
					return SymbolType.LmeWarehouse;
				// An empty type maps to Unclassified, while UNDEF maps back to the empty string.
				case "":
					return SymbolType.Unclassified;
				// The message carries the original text, not the lower-cased form.
				default: 
					throw new IOException("cannot convert xml type to SymbolType:" + type);				
			}
		}

		/// <summary>
		/// Generates xml type from the given symbol type.
		/// </summary>
		public static string XmlTypeOfSymbolType(SymbolType symbolType)
		{
			// Matching uses the numeric type code, so any SymbolType instance with that code gets
			// the same name.
			switch (symbolType.TypeCode)
			{
				case SymbolType.UNDEF:
					return "";
				case SymbolType.INDEX_TYPE:
					return "index";
				case SymbolType.INDEXOPTIONS_TYPE:   
					return "index_option";
				case SymbolType.FUTURE_TYPE:
					return "future";
				case SymbolType.FUTUREOPTIONS_TYPE:	
					return "future_option";
				case SymbolType.EQUITY_TYPE:
					return "equity";
				case SymbolType.SINGLESTOCKFUTURE_TYPE:
					return "ssf";
				case SymbolType.EQUITYOPTIONS_TYPE:		  
					return "equity_option";
				case SymbolType.SYMBOLPLATTSINSTRUMENT_TYPE: 
					return "platts_category";
				case SymbolType.SPREAD_TYPE:
					return "spread";
				case SymbolType.TERMED_SUPPLIER_TYPE:
					return "termed_supplier";
				case SymbolType.CASHPRICE_TYPE:
					return "cashprice";
				case SymbolType.CASHBOND_TYPE:
					return "cashbond";
				case SymbolType.FOREXPRICE_TYPE:
					return "forex";
				case SymbolType.LMEOPTSPREAD_TYPE:
					return "lme_spread";
				case SymbolType.LMEWARE_TYPE:
					return "lme_warehouse";
				// Codes with no protocol name throw IOException, and the message uses the type's
				// long name.
				default:
					throw new IOException("cannot convert SymbolType to xml type: " + symbolType.LongName);	
			}
		}
	}
}
