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
			// Matching ignores case. An unknown type throws IOException, which fails the whole
			// reply and not just the one item.
			switch (type.ToLower())
			{
				case "index": 
					return SymbolType.FromTypeCode(SymbolType.INDEX);
				case "index_option": 
					return SymbolType.FromTypeCode(SymbolType.INDEX_OPTION);
				case "future": 
					return SymbolType.FromTypeCode(SymbolType.FUTURE);
				case "future_option": 
					return SymbolType.FromTypeCode(SymbolType.FUTURE_OPTION);
				case "equity": 
					return SymbolType.FromTypeCode(SymbolType.EQUITY);
				case "ssf":
					return SymbolType.FromTypeCode(SymbolType.EQUITY_FUTURE);
				case "equity_option": 
					return SymbolType.FromTypeCode(SymbolType.EQUITY_OPTION);
				case "spread": 
					return SymbolType.FromTypeCode(SymbolType.SPREAD);
				// Both "platts" and "platts_category" map to PlattsCategory, but the reverse
				// mapping always writes "platts_category".
				case "platts": 
				case "platts_category": 
					return SymbolType.FromTypeCode(SymbolType.PLATTS);
				case "termed_supplier":
					return SymbolType.FromTypeCode(SymbolType.TERMED_SUPPLIER);
				case "cashprice":
					return SymbolType.FromTypeCode(SymbolType.CASH_PRICE);
				case "cashbond":
					return SymbolType.FromTypeCode(SymbolType.CASH_BOND);
				case "forex": 
					return SymbolType.FromTypeCode(SymbolType.FOREX);
				case "lme_spread":
					return SymbolType.FromTypeCode(SymbolType.LME_SPREAD);
				case "lme_warehouse":
					return SymbolType.FromTypeCode(SymbolType.LME_WAREHOUSE);
				// An empty type means unclassified, matching UNDEF, which is written as an empty
				// string.
				case "":
					return new SymbolType(SymbolType.NONE);
				default: 
					throw new IOException("cannot convert xml type to SymbolType:" + type);				
			}
		}

		/// <summary>
		/// Generates xml type from the given symbol type.
		/// </summary>
		public static string XmlTypeOfSymbolType(SymbolType symbolType)
		{
			// Types with no XML name throw here, which fails the attempt to post the search
			// request.
			switch (symbolType.TypeCode)
			{
				case SymbolType.NONE:
					return "";
				case SymbolType.INDEX:
					return "index";
				case SymbolType.INDEX_OPTION:   
					return "index_option";
				case SymbolType.FUTURE:
					return "future";
				case SymbolType.FUTURE_OPTION:	
					return "future_option";
				case SymbolType.EQUITY:
					return "equity";
				case SymbolType.EQUITY_FUTURE:
					return "ssf";
				case SymbolType.EQUITY_OPTION:		  
					return "equity_option";
				case SymbolType.PLATTS: 
					return "platts_category";
				case SymbolType.SPREAD:
					return "spread";
				case SymbolType.TERMED_SUPPLIER:
					return "termed_supplier";
				case SymbolType.CASH_PRICE:
					return "cashprice";
				case SymbolType.CASH_BOND:
					return "cashbond";
				case SymbolType.FOREX:
					return "forex";
				case SymbolType.LME_SPREAD:
					return "lme_spread";
				case SymbolType.LME_WAREHOUSE:
					return "lme_warehouse";
				default:
					throw new IOException("cannot convert SymbolType to xml type: " + symbolType.LongName);	
			}
		}
	}
}
