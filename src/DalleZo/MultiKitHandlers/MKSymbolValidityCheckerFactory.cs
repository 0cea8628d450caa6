/*
 * Validates "[kitprefix@]symbol" strings against a set of kits. MultiSymbolValidityChecker splits
 * each string with MultiSymbolSegmenter, which matches the prefix to a kit and decodes the rest.
 * The segmenter then asks a MultiSymbolValidator for that kit's own checker, or for a checker that
 * accepts what any kit accepts when no prefix matched. The validator is a static shared by all
 * segmenters and is rebuilt only when the kit set differs from the previous one.
 */
using System;
using System.Reflection;

using DalleZo.Avalanche;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Utility;

namespace DalleZo.MultiKitHandlers
{
	[MultiFacetHandlerClass(typeof(DalleZo.Utility.SymbolValidityCheckerFactory))]
	public class MultiSymbolValidityCheckerFactory
	{
        [MultiFacetHandlerMethod(typeof(DalleZo.Utility.SymbolValidityCheckerFactory))]
        public static Object SymbolValidityCheckerFactoryHandler(Kit[] kits, MethodInfo method, Object[] parameters)
		{
			// Each request gets a new checker over these kits; other members go to the first kit.
			if (method.Name == "GetSymbolValidityChecker")
			{
				return new MultiSymbolValidityChecker(kits);
			}
			else
			{
				return method.Invoke(kits[0], parameters);
			}
		}
	}

	/// <summary>
	/// Keeps one checker per kit, at the same index as in myKits, plus an any-of checker over all
	/// of them for symbols that carry no kit id.
	/// </summary>
	class MultiSymbolValidator
	{
		private SymbolValidityChecker[] myUnderlyingValidityCheckers;
		private SymbolValidityChecker myDefaultValidityChecker;
		private Kit[] myKits;

		public MultiSymbolValidator(Kit[] kits)
		{
			myKits = kits;
			this.myUnderlyingValidityCheckers = new SymbolValidityChecker[kits.Length];
			for (int i = 0; i < kits.Length; ++i)
			{
				// A kit that is not a SymbolValidityCheckerFactory is passed to CreateFrom as
				// null.
				myUnderlyingValidityCheckers[i] = SymbolValidityCheckerUtility.CreateFrom(kits[i] as DalleZo.Utility.SymbolValidityCheckerFactory);
			}
			this.myDefaultValidityChecker = new SymbolValidityChecker_AnyOf(myUnderlyingValidityCheckers);
		}		

		public bool IsValidSymbolBeginning(String kitId, String decodedSymbolBeginning)
		{
			SymbolValidityChecker checker = getValidityChecker(kitId);
			// A kit id that names no kit yields no checker, so the symbol counts as invalid and no
			// exception is raised.
			return checker != null && checker.IsValidSymbolBeginning(decodedSymbolBeginning);
		}

		public bool IsValidSymbol(String kitId, String decodedSymbol)
		{
			SymbolValidityChecker checker = getValidityChecker(kitId);
			return checker != null && checker.IsValidSymbol(decodedSymbol);
		}

		/// <summary>
		/// Kit sets count as equal only when they have the same length and the same prefixes in the
		/// same order: [A,B] against [B,A] gives false, which forces a rebuild.
		/// </summary>
		public bool IsKitSet(Kit[] kits)
		{
			if (myKits.Length != kits.Length)
				return false;
			for (int i = 0; i < myKits.Length; ++i)
				if (myKits[i].KitPrefix != kits[i].KitPrefix)
					return false;
			return true;
		}

		public Kit[] Kits
		{
			get {
				return myKits;
			}
		}

		private int getKitIndex(String kitId) 
		{
			for (int i = 0; i < myKits.Length; ++i)
				if (kitId == myKits[i].KitPrefix)
					return i;
			return -1;
		}

		private SymbolValidityChecker getValidityChecker(String kitId) 
		{
			// A null id means the segmenter matched no prefix, so the symbol is valid if any kit
			// accepts it.
			if (kitId == null)
				return myDefaultValidityChecker;

			int kitIndex = getKitIndex(kitId);
			if (kitIndex < 0)
				return null;
			return myUnderlyingValidityCheckers[kitIndex];
		}
	}

	/// <summary>
	/// Takes structure:
	///     [[kitprefix@]codedsymbolname]
	/// and splits it up. The kitprefix may only be empty or
	/// be an actual kitprefix of one of the kits given.
	///
	/// Notice that the boolean properties "IsValidSymbolBeginning" and
	/// "IsValidSymbol" are evaluated with an initialization of the relevant
	/// MultiSymbolValidator.
	/// </summary>
	class MultiSymbolSegmenter
	{
		private Kit myKit;
		private String mySymbolName;

		public MultiSymbolSegmenter(Kit[] kits, String s)
		{
			initMultiSymbolValidator(kits);
			String str = s.Trim();

			// The search starts at index 1, so a leading '@' is not a separator: "@x" gives -1 and
			// the whole string is decoded.
			int sep = str.Length > 0 ? (str.IndexOf("@", 1)) : -1;
			if (sep > 0)
			{
				// The prefix is upper-cased before the comparison, so "abc@x" matches a kit with
				// prefix "ABC", while a kit whose prefix contains lower-case letters never
				// matches.
				String stringkit = str.Substring(0, sep).ToUpper(System.Globalization.CultureInfo.InvariantCulture);
				
				foreach (Kit kit in kits)
				{
					if (kit.KitPrefix == stringkit)
					{
						myKit = kit;
						mySymbolName = SymbolNameEncoder.DecodePart(str.Substring(sep + 1));
						return;
					}
				}
			}

			// A prefix that names no kit stays part of the symbol: for "zz@x", all of "zz@x" is
			// decoded.
			myKit = null;
			mySymbolName = SymbolNameEncoder.DecodePart(str);
		}

		public Kit Kit
		{
			get 
			{
				return myKit;
			}
		}

		public Kit[] AllKits
		{
			get 
			{
				return ourMultiSymbolValidator.Kits;
			}
		}

		public String KitId
		{
			get
			{
				if (myKit != null)
					return myKit.KitPrefix;
				else 
					return null;
			}
		}
		
		public String SymbolName
		{
			get 
			{
				return mySymbolName;
			}
		}

		public bool IsValidSymbolBeginning
		{
			get 
			{
				return ourMultiSymbolValidator.IsValidSymbolBeginning(KitId, SymbolName);
			}
		}

		public bool IsValidSymbol
		{
			get 
			{
				return ourMultiSymbolValidator.IsValidSymbol(KitId, SymbolName);
			}
		}

		private static void initMultiSymbolValidator(Kit[] kits)
		{
			if (ourMultiSymbolValidator != null)
			{
				if (ourMultiSymbolValidator.IsKitSet(kits))
					return;
			}
			
			// Rebuilding replaces the validator for every segmenter, including those created for
			// other kit sets.
			ourMultiSymbolValidator = new MultiSymbolValidator(kits);
		}

		private static MultiSymbolValidator ourMultiSymbolValidator = null;
	}

	/// <summary>
	/// Each query builds a new segmenter, which may rebuild the shared validator if these kits
	/// differ from the last set used.
	/// </summary>
	public class MultiSymbolValidityChecker : DalleZo.Utility.SymbolValidityChecker
	{
		private Kit[] myKits;
		
		public MultiSymbolValidityChecker(Kit[] kits)
		{
			this.myKits = kits; 
		}
		
		public bool IsValidSymbolBeginning(String s)
		{
			MultiSymbolSegmenter seq = new MultiSymbolSegmenter(myKits, s);
			return seq.IsValidSymbolBeginning;
		}

		public bool IsValidSymbol(String s)
		{
			MultiSymbolSegmenter seq = new MultiSymbolSegmenter(myKits, s);
			return seq.IsValidSymbol;
		}
	}
}
