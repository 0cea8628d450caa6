/*
 * Tests the symbol substitution layer. SSProxyKitHolder.Kit wraps the kit set in
 * SSProxyKitHolder.BaseKit and answers for names registered in MacroManager.Instance. Other
 * requests go through to the base kit. BaseKit records each call in Asked, so a test can prove
 * which questions reached it. MacroManager.Instance and SSProxyKitHolder are shared by all tests,
 * so each test sets BaseKit before reading Kit and deletes its macros in finally.
 */
using System;
using System.Collections.Generic;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.SymbolSubstitutionSuite;
using DalleZo.Avalanche.Utility;
using Xunit;

namespace Avalanche.Tests
{
	public class SymbolSubstitutionTests
	{
		// The kit under the substitution layer; it names every symbol after itself and notes what
		// it was asked for.
		private class BaseKit : Kit, SymbolInfoFacet
		{
			/// <summary>
			/// Entries read "quotes X" or "name X" in call order, and tests compare the whole list.
			/// </summary>
			public readonly List<string> Asked = new List<string>();

			public string KitPrefix
			{
				get { return "FS"; }
			}

			public void Dispose()
			{
			}

			public bool IsQuotesOnlySymbol(SymbolName s)
			{
				Asked.Add("quotes " + s);
				return true;
			}

			public LiveFormatDef GetFormatDefFor(SymbolName s)
			{
				return null;
			}

			public LiveFormatDef GetFormatDefFor(SymbolName s, bool isSnapshot)
			{
				return null;
			}

			public ErgonomicName GetErgonomicNameFor(SymbolName s)
			{
				Asked.Add("name " + s);
				// A long name of "base X" marks an answer that came from this kit and not from the
				// substitution layer.
				return new SimpleErgonomicName(s.ToString(), "base " + s);
			}

			public ErgonomicName GetErgonomicNameFor(SymbolName s, bool isSnapshot)
			{
				return GetErgonomicNameFor(s);
			}

			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s)
			{
				return null;
			}

			public TimeZoneOffset GetTimeZoneOffsetFor(SymbolName s, bool isSnapshot)
			{
				return null;
			}
		}

		[Fact]
		public void AMacroNameStandsForItsExpressionAndOtherSymbolsReachTheKit()
		{
			BaseKit baseKit = new BaseKit();
			MacroRecord macro = new MacroRecord("SPRD", "CL-NG", "", "");
			MacroManager.Instance.Add(macro);
			try
			{
				SSProxyKitHolder.BaseKit = baseKit;
				// Kit is read only after BaseKit is set, so it wraps this test's BaseKit.
				SymbolInfoFacet kit = (SymbolInfoFacet)SSProxyKitHolder.Kit;

				// The macro is found whatever the case or spaces it is typed with, and the kit
				// underneath is not asked about it.
				ErgonomicName substituted = kit.GetErgonomicNameFor(new SymbolName(" sprd"));
				Assert.Equal("SPRD", substituted.ShortName);
				Assert.StartsWith("{", substituted.LongName);
				Assert.Contains("NG", substituted.LongName);
				// A second lookup, typed differently, returns the very same object, so the layer
				// keeps the name it made for the macro.
				Assert.Same(substituted, kit.GetErgonomicNameFor(new SymbolName("SPRD")));

				ErgonomicName plain = kit.GetErgonomicNameFor(new SymbolName("GC"));
				Assert.Equal("base GC", plain.LongName);
				// Whether a symbol is quotes-only is always the kit's answer.
				Assert.True(kit.IsQuotesOnlySymbol(new SymbolName("SPRD")));
				// There is no "name SPRD" entry, because both macro lookups were answered above
				// the kit.
				Assert.Equal(new string[] { "name GC", "quotes SPRD" }, baseKit.Asked.ToArray());
			}
			finally
			{
				MacroManager.Instance.Delete(macro);
			}
		}

		[Fact]
		public void AMacroUsedInAnotherKeepsItsOwnPrecedence()
		{
			// SPRD's expression has a binary minus, so using it inside TWICE needs brackets;
			// without them the result would read as 2 * CL - NG.
			MacroRecord spread = new MacroRecord("SPRD", "=CL - NG", "", "");
			MacroRecord twice = new MacroRecord("TWICE", "=2 * SPRD", "", "");
			MacroManager.Instance.Add(spread);
			MacroManager.Instance.Add(twice);
			try
			{
				SSProxyKitHolder.BaseKit = new BaseKit();
				ErgonomicName name = ((SymbolInfoFacet)SSProxyKitHolder.Kit).GetErgonomicNameFor(new SymbolName("TWICE"));
				// The long name is the whole expanded expression in braces, with the bracketed
				// SPRD inside.
				Assert.Equal("{=2 * (CL - NG)}", name.LongName);
			}
			finally
			{
				MacroManager.Instance.Delete(twice);
				MacroManager.Instance.Delete(spread);
			}
		}
	}
}
