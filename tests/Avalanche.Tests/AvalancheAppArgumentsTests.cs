/*
 * Tests for the command-line parser AvalancheAppArguments. Switches match in any case, some take
 * the next argument as their value, and a quoted .fsw argument becomes a full workspace path. The
 * port must fall within a fixed range, and conflicting switches make IsParsingOK false with a
 * message naming the first conflict.
 */
using System.IO;
using AvalancheUI;
using Xunit;

namespace Avalanche.Tests
{
	public class AvalancheAppArgumentsTests
	{
		private static AvalancheAppArguments Parse(params string[] args)
		{
			return new AvalancheAppArguments(args);
		}

		[Fact]
		public void SwitchesAreReadWithoutRegardToCaseAndTakeTheirValues()
		{
			// "Work.fsw" arrives with its quotes, which are stripped before the path is made
			// absolute; the unknown switch does not make parsing fail.
			AvalancheAppArguments parsed = Parse("/log", "/NoSwitch", "\"Work.fsw\"", "/blackbox", "rec.xml", "/unknown", "/NOHIBERNATE", "/Kit=XD");

			Assert.True(parsed.IsParsingOK);
			Assert.True(parsed.switchedLogging);
			Assert.True(parsed.switchedNoSymbolTabs);
			Assert.True(parsed.switchedHibernate);
			Assert.False(parsed.switchedDDE);
			Assert.Equal(Path.GetFullPath("Work.fsw"), parsed.userSuppliedCLWorkspace);
			Assert.True(parsed.switchedActionRecording);
			Assert.Equal("rec.xml", parsed.recordedActionsFileName);
			Assert.Equal(-1, parsed.forceUsingPort);

			// With the second argument false, "/kit=" matches "/Kit=XD" and XD comes back; with it
			// true, the case difference leaves no match.
			Assert.Equal("XD", parsed.FindFirstArgumentWithPrefix("/kit=", false, true));
			Assert.Null(parsed.FindFirstArgumentWithPrefix("/kit=", true, true));
		}

		[Fact]
		public void PortIsTakenOnlyFrom18000To18999()
		{
			// The values 18000 and 19000 show that the lower bound is included and the upper bound
			// excluded; an out-of-range or non-numeric value leaves -1.
			Assert.Equal(18500, Parse("/PORT", "18500").forceUsingPort);
			Assert.Equal(18000, Parse("/port", "18000").forceUsingPort);
			Assert.Equal(-1, Parse("/PORT", "19000").forceUsingPort);
			Assert.Equal(-1, Parse("/PORT", "17500").forceUsingPort);
			Assert.Equal(-1, Parse("/PORT", "abc").forceUsingPort);
			// The port after /PORT is not taken for a workspace even when it names one.
			AvalancheAppArguments parsed = Parse("/PORT", "a.fsw");
			Assert.Null(parsed.userSuppliedCLWorkspace);
			Assert.True(parsed.IsParsingOK);
		}

		[Fact]
		public void ConflictingSwitchesAreRefusedWithTheFirstConflict()
		{
			AvalancheAppArguments parsed = Parse("/DataExport", "/DDE");
			Assert.False(parsed.IsParsingOK);
			Assert.Equal("Option /DataExport is not compatible with any non-data export option", parsed.ParsingMessage);

			parsed = Parse("/DDE", "/REPLAY", "actions.xml");
			Assert.False(parsed.IsParsingOK);
			Assert.Equal("Option /DDE is not compatible with action recording or playback", parsed.ParsingMessage);

			parsed = Parse("/BLACKBOX", "a.xml", "/REPLAY", "b.xml");
			Assert.False(parsed.IsParsingOK);
			Assert.Equal("Illegal simultaneous Action Recording and Playback", parsed.ParsingMessage);
			// The second file name replaces the first even though the combination is refused.
			Assert.Equal("b.xml", parsed.recordedActionsFileName);

			parsed = Parse("/RMGEN", "/LOG");
			Assert.False(parsed.IsParsingOK);
			Assert.Equal("/RMGEN cannot be mixed with other switches", parsed.ParsingMessage);

			Assert.True(Parse("/rmgen").IsParsingOK);
			// No arguments at all still parse successfully.
			Assert.True(Parse().IsParsingOK);
		}
	}
}
