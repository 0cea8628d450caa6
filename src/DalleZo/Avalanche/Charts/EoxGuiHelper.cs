/*
 * Maps natural-gas and power partial roots to the region-or-ISO and basis-or-market names shown in
 * a panel, and maps those names back to roots. Load parses two static string tables, each entry in
 * group/name/root form, into four Hashtables that every method shares. Each accessor calls Load
 * first if the map it reads is still null. A typeIndex of 0 selects natural gas and any other
 * value selects power. A caller lists groups with GetRegionsOrIsos, passes one to
 * GetBasisesOrMarkets, then passes both to GetPartialRoot or IsHoursEnabled.
 */
using System;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Data model to be used in opening and editing panels with forward curves generated from Eox data.
	/// 
	/// </summary>
	public class EoxGuiHelper
	{
		/// <summary>
		/// Keyed by the full root as listed in the tables, so power needs its three-character form
		/// such as "AAO"; an unlisted root yields null.
		/// </summary>
		public static string GetRegionOrIso( string partialRoot )
		{
			if ( ourPartialRootToRegionOrIsoMap == null )
			{
				Load();
			}
			return ourPartialRootToRegionOrIsoMap[partialRoot] as string;
		}

		public static string GetBasisOrMarket( string partialRoot )
		{
			if ( ourPartialToBasisOrMarketMap == null )
			{
				Load();
			}
			return ourPartialToBasisOrMarketMap[partialRoot] as string;
		}

		private static System.Collections.ICollection getRegions()
		{
			if ( ourNatGasMap == null )
			{
				Load();
			}
			return ourNatGasMap.Keys;
		}

		/// <summary>
		/// The region must be a key of the natural-gas map, since the cast result is dereferenced
		/// directly.
		/// </summary>
		private static System.Collections.ICollection getBasises( string region )
		{
			if ( ourNatGasMap == null )
			{
				Load();
			}
			return (ourNatGasMap[region] as System.Collections.Hashtable).Keys;
		}

		private static string getNatGasPartialRoot( string region, string basis )
		{
			if ( ourNatGasMap == null )
			{
				Load();
			}
			return (ourNatGasMap[region] as System.Collections.Hashtable)[basis] as string;
		}

		private static System.Collections.ICollection getIsos()
		{
			if ( ourPowerMap == null )
			{
				Load();
			}
			return ourPowerMap.Keys;
		}

		private static System.Collections.ICollection getMarkets( string iso )
		{
			if ( ourPowerMap == null )
			{
				Load();
			}
			return (ourPowerMap[iso] as System.Collections.Hashtable).Keys;
		}

		/// <summary>
		/// Power submaps hold two-character roots for markets quoted both ways, so the hours suffix
		/// is added back here.
		/// </summary>
		private static string getPowerPartialRoot( string iso, string market, int hoursIndex )
		{
			if ( ourPowerMap == null )
			{
				Load();
			}
			string partialRoot = (ourPowerMap[iso] as System.Collections.Hashtable)[market] as string;
			// A three-character root has no hours suffix
			if ( partialRoot.Length == 3 )
				return partialRoot;
			// With hoursIndex 0, a stored "AA" (CAISO/NP_15) becomes "AAP"; with any other index
			// it becomes "AAO".
			return partialRoot + (( hoursIndex == 0 ) ? "P" : "O");
		}

		/// <summary>
		/// Copies into an ArrayList so the default comparer can order the Hashtable keys, which
		/// come out in no fixed order.
		/// </summary>
		private static System.Collections.ICollection sort( System.Collections.ICollection col )
		{
			// Sort them
			System.Collections.ArrayList duh = new System.Collections.ArrayList();
			foreach ( object o in col )
			{
				duh.Add( o );
			}
			duh.Sort();
			return duh;
		}

		/// <summary>
		/// Both this method and GetBasisesOrMarkets return a new sorted list on each call, not the
		/// live key collections.
		/// </summary>
		public static System.Collections.ICollection GetRegionsOrIsos( int typeIndex )
		{
			System.Collections.ICollection col = ( typeIndex == 0 ) ? getRegions() : getIsos();
			return sort( col );
		}

		public static System.Collections.ICollection GetBasisesOrMarkets( int typeIndex, string regionOrIso )
		{
			System.Collections.ICollection col = ( typeIndex == 0 ) ? getBasises( regionOrIso ) : getMarkets( regionOrIso );
			return sort( col );
		}

		/// <summary>
		/// The market must exist under the given ISO, or the length check dereferences null.
		/// </summary>
		public static bool IsHoursEnabled( int typeIndex, string regionOrIso, string basisOrMarket )
		{
			if ( typeIndex == 0 ) // Natgas doesn't support hours at this time
				return false;
			if ( ourPowerMap == null )
			{
				Load();
			}
			System.Collections.IDictionary marketsToPRoots = ourPowerMap[regionOrIso] as System.Collections.Hashtable;
			string pRoot = marketsToPRoots[basisOrMarket] as string;
			// Two characters means Load trimmed a P/O suffix, so the market has both variants;
			// "NNG" keeps three and returns false.
			return (pRoot.Length==2); // Market sans "hours multiple" or "hours seasonal" suffix 
		}

		public static string GetPartialRoot( int typeIndex, string regionOrIso, string basisOrMarket, int hoursIndex )
		{
			if ( typeIndex == 0 )
				return getNatGasPartialRoot( regionOrIso, basisOrMarket );
			return getPowerPartialRoot( regionOrIso, basisOrMarket, hoursIndex );
		}

		/// <summary>
		/// Names and codes are parallel arrays: the same index gives a term's display name and its
		/// code.
		/// </summary>
		private static string[] ngTermNames = { "Monthly", "Calendar", "Winter", "Summer" };
		private static string[] ngTermCodes = { "M", "C", "W", "S" };
		private static string[] pwTermNames = { "Monthly", "Calendar", "Quarter 1", "Quarter 2", "Quarter 3", "Quarter 4", "Winter", "Spring", "Summer" };
		private static string[] pwTermCodes = { "M", "C", "Q1", "Q2", "Q3", "Q4", "W", "X", "S" };

		public static string[] GetTerms( int typeIndex )
		{
			return (typeIndex == 0) ? ngTermNames : pwTermNames;
		}

		/// <summary>
		/// termIndex must lie within the chosen code array (0–3 for gas, 0–8 for power), or
		/// indexing throws.
		/// </summary>
		public static string GetTermCode( int typeIndex, int termIndex )
		{
			return (typeIndex == 0) ? ngTermCodes[termIndex] : pwTermCodes[termIndex];
		}

		/// <summary>
		/// Linear search over the matching code array; power "X" maps to "Spring".
		/// </summary>
		public static string GetTermName( int typeIndex, string termCode )
		{
			string[] codes = (typeIndex == 0) ? ngTermCodes : pwTermCodes;
			string[] names = (typeIndex == 0) ? ngTermNames : pwTermNames;
			for ( int i = 0; i < codes.Length; ++i )
			{
				if ( codes[i] == termCode )
					return names[i];
			}
			// An unknown code, or a code valid only for the other type such as "Q1" with gas,
			// gives an empty string.
			return "";
		}
		
		/// <summary>
		/// Each entry is group/name/root, split on its first two slashes, so names themselves must
		/// not contain a slash.
		/// </summary>
		private static string[] exNgs = {"NYMEX SETTLEMENT/NYMEX/AA",
"GULF COAST/ANR SE/AJ",
"GULF COAST/CARTHAGE/AD",
"GULF COAST/CENTERPOINT/AT",
"GULF COAST/CG MAINLINE/AU",
"GULF COAST/CG ONSHORE/AK",
"GULF COAST/FGT - Z1/CH",
"GULF COAST/FGT - Z2/CI",
"GULF COAST/FGT - Z3/AS",
"GULF COAST/HSC/AB",
"GULF COAST/KATY/AC",
"GULF COAST/NGPL - STX/AF",
"GULF COAST/SONAT/AN",
"GULF COAST/TETCO - ELA/AQ",
"GULF COAST/TETCO - M1_30/CT",
"GULF COAST/TETCO - STX/AE",
"GULF COAST/TETCO - WLA/AR",
"GULF COAST/TGP - 500/AH",
"GULF COAST/TGP - 800/AI",
"GULF COAST/TGP - Z0/AG",
"GULF COAST/TGT - SL/AL",
"GULF COAST/TGT - Z1/CJ",
"GULF COAST/TRANSCO 65/AO",
"GULF COAST/TRANSCO 85/AP",
"GULF COAST/TRANSCO Z1/BZ",
"GULF COAST/TRANSCO Z2/CA",
"GULF COAST/TRUNKLINE - LA/AM",
"MIDWEST/ANR SW/AX",
"MIDWEST/CEN_POINT WEST/CN",
"MIDWEST/CHICAGO/BC",
"MIDWEST/DAWN/BX",
"MIDWEST/DEMARC/BB",
"MIDWEST/MICHCON/BD",
"MIDWEST/NGPL - MIDCON/AY",
"MIDWEST/NGPL - TXOK/AV",
"MIDWEST/NNG MID 8 (TOK)/CM",
"MIDWEST/ONEOK/AZ",
"MIDWEST/PEPL/AW",
"MIDWEST/SOUTHERN STAR/CL",
"MIDWEST/TETCO - ETX/BY",
"MIDWEST/VENTURA/BA",
"NORTHEAST/ALGONQUIN/BJ",
"NORTHEAST/CLARINGTON/CP",
"NORTHEAST/DOMINION/BE",
"NORTHEAST/DRACUT/CD",
"NORTHEAST/IROQUOIS Z1/CU",
"NORTHEAST/IROQUOIS Z2/BK",
"NORTHEAST/LEBANON/CR",
"NORTHEAST/LEIDY/CO",
"NORTHEAST/NIAGARA/CG",
"NORTHEAST/PARKWAY/CS",
"NORTHEAST/TCO/BF",
"NORTHEAST/TETCO - M3/BG",
"NORTHEAST/TGP - Z4/CQ",
"NORTHEAST/TGP - Z6/CC",
"NORTHEAST/TRANSCO Z5/CB",
"NORTHEAST/TRANSCO Z6/BI",
"NORTHEAST/TRANSCO Z6 (NNY)/BH",
"NORTHEAST/WADDINGTON/CF",
"WEST/AECO/BR",
"WEST/CIG/BP",
"WEST/EMPRESS/CE",
"WEST/EP PERMIAN/BM",
"WEST/EP SAN JUAN/BN",
"WEST/KERN RIV. DVLD./BW",
"WEST/MALIN/BT",
"WEST/OPAL/BQ",
"WEST/PG&E CITYGATE/BU",
"WEST/ROCKIES/BO",
"WEST/SOCAL/BV",
"WEST/SUMAS/BS",
"WEST/TW - PERMIAN/CK",
"WEST/WAHA/BL"};

		/// <summary>
		/// Most markets appear twice, with roots ending in O and P, which Load folds into one
		/// two-character submap entry.
		/// </summary>
		private static string[] exPws = {"NYMEX/NATURAL GAS/NNG",
"CAISO/NP_15/AAO",
"CAISO/NP_15/AAP",
"CAISO/SP_15/ABO",
"CAISO/SP_15/ABP",
"ERCOT/HOUSTON/ACO",
"ERCOT/HOUSTON/ACP",
"ERCOT/NORTH/ADO",
"ERCOT/NORTH/ADP",
"ERCOT/SOUTH/AEO",
"ERCOT/SOUTH/AEP",
"ERCOT/WEST_TX/AFO",
"ERCOT/WEST_TX/AFP",
"MISO/INDIANA/AGO",
"MISO/INDIANA/AGP",
"MISO/MICHIGAN/AHO",
"MISO/MICHIGAN/AHP",
"MISO/MINN/AIO",
"MISO/MINN/AIP",
"NEISO/CONN/AJO",
"NEISO/CONN/AJP",
"NEISO/MASS/AKO",
"NEISO/MASS/AKP",
"NYISO/ZONE_A/ALO",
"NYISO/ZONE_A/ALP",
"NYISO/ZONE_C/AMO",
"NYISO/ZONE_C/AMP",
"NYISO/ZONE_F/ANO",
"NYISO/ZONE_F/ANP",
"NYISO/ZONE_G/AOO",
"NYISO/ZONE_G/AOP",
"NYISO/ZONE_J/APO",
"NYISO/ZONE_J/APP",
"NYISO/ZONE_K/AQO",
"NYISO/ZONE_K/AQP",
"PJM/AD/ARO",
"PJM/AD/ARP",
"PJM/EAST/ASO",
"PJM/EAST/ASP",
"PJM/JCPL/ATO",
"PJM/JCPL/ATP",
"PJM/NI/AUO",
"PJM/NI/AUP",
"PJM/PEPCO/AVO",
"PJM/PEPCO/AVP",
"PJM/PPL/AWO",
"PJM/PPL/AWP",
"PJM/PSEG/AXO",
"PJM/PSEG/AXP",
"PJM/WEST/AYO",
"PJM/WEST/AYP",
"WECC/4_CORNERS/AZO",
"WECC/4_CORNERS/AZP",
"WECC/COB/BAO",
"WECC/COB/BAP",
"WECC/MEAD/BBO",
"WECC/MEAD/BBP",
"WECC/MID_C/BCO",
"WECC/MID_C/BCP",
"WECC/PALO_VERDE/BDO",
"WECC/PALO_VERDE/BDP"};

		/// <summary>
		/// Both reverse maps are keyed by full root and hold gas and power entries together.
		/// </summary>
		private static System.Collections.IDictionary ourPartialRootToRegionOrIsoMap;
		private static System.Collections.IDictionary ourPartialToBasisOrMarketMap;
		/// <summary>
		/// Region to Hashtable of basis to root; ourPowerMap has the same shape for ISO to market
		/// to root.
		/// </summary>
		private static System.Collections.IDictionary ourNatGasMap;
		private static System.Collections.IDictionary ourPowerMap;

		/// <summary>
		/// Replaces all four maps at once, so filling one map fills the others an accessor may
		/// later read.
		/// </summary>
		private static void Load()
		{
			ourPartialRootToRegionOrIsoMap = new System.Collections.Hashtable();
			ourPartialToBasisOrMarketMap = new System.Collections.Hashtable();
			ourNatGasMap = new System.Collections.Hashtable();
			ourPowerMap = new System.Collections.Hashtable();

			int slashIndex;
			string region;
			string rest;
			string basis;
			string proot;
			System.Collections.IDictionary submap;

			// Natgas
			foreach ( string theLine in exNgs )
			{
				// The first slash ends the group; the second, searched within the remainder, ends
				// the name, and the rest is the root.
				slashIndex = theLine.IndexOf( "/" );
				region = theLine.Substring( 0, slashIndex );
				rest = theLine.Substring( slashIndex + 1 );

				slashIndex = rest.IndexOf( "/" );
				basis = rest.Substring( 0, slashIndex );
				proot = rest.Substring( slashIndex + 1 );

				// Add a submap for the new region if need be
				if ( !ourNatGasMap.Contains( region ) )
				{
					ourNatGasMap[region] = new System.Collections.Hashtable();
				}

				// Add to the region's submap
				submap = (ourNatGasMap[region] as System.Collections.Hashtable);
				// A repeated basis within a region would overwrite the earlier root.
				submap[basis] = proot;

				// And to the plain maps
				ourPartialRootToRegionOrIsoMap[proot] = region;
				ourPartialToBasisOrMarketMap[proot] = basis;
			}

			// Power
			foreach ( string theLine in exPws )
			{
				slashIndex = theLine.IndexOf( "/" );
				region = theLine.Substring( 0, slashIndex );
				rest = theLine.Substring( slashIndex + 1 );

				slashIndex = rest.IndexOf( "/" );
				basis = rest.Substring( 0, slashIndex );
				proot = rest.Substring( slashIndex + 1 );

				// Add a submap for the new region if need be
				if ( !ourPowerMap.Contains( region ) )
				{
					ourPowerMap[region] = new System.Collections.Hashtable();
				}

				// Add to the region's submap
				// Type them as partials!
				submap = (ourPowerMap[region] as System.Collections.Hashtable);
				// "AAO" and "AAP" both store "AA" under NP_15, the later write winning with the
				// same value.
				submap[basis] = (proot.Length == 3 && proot != "NNG") ? proot.Substring( 0, 2 ) : proot;

				// And to the plain maps
				ourPartialRootToRegionOrIsoMap[proot] = region;
				ourPartialToBasisOrMarketMap[proot] = basis;
			}
		}
	}
}
