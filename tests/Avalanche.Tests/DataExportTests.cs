/*
 * Checks the export format table, the export date format, the display-name rules for saved
 * settings, and the splitting of symbol lists into plain symbols and wildcards.
 */
using System;
using DataExport;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class DataExportTests
	{
		[Fact]
		public void ExportFormatsWriteTheirDelimitersAndExtensions()
		{
			Assert.Equal(",", ExportFormat.CommaDelimited.Delimiter);
			Assert.Equal("csv", ExportFormat.CommaDelimited.FileExtension);
			// A format can be looked up by its display name as well as through the static members
			// and GetById.
			Assert.Equal("\t", ExportFormat.GetByName("Tab Delimited").Delimiter);
			Assert.Equal("prn", ExportFormat.GetById(EExportFormat.SpaceDelimited).FileExtension);
			// Legacy has no delimiter, and its extension contains a literal '?'.
			Assert.Null(ExportFormat.Legacy.Delimiter);
			Assert.Equal("?CH", ExportFormat.Legacy.FileExtension);
			// Name lookup is case-sensitive: "comma delimited" in lower case finds nothing and
			// returns null instead of throwing.
			Assert.Null(ExportFormat.GetByName("comma delimited"));
			// AllNames keeps this fixed order, with Legacy first.
			Assert.Equal(new[] { "Legacy", "Space Delimited", "Comma Delimited", "Tab Delimited" }, ExportFormat.AllNames);
			// Dates are written month first, both zero-padded, with a four-digit year, and the
			// 13:30 time is dropped.
			Assert.Equal("06/05/2010", DateFormatter.Default.Format(new DateTime(2010, 6, 5, 13, 30, 0)));

			// A modified flag adds "*" to the base name and a default flag adds " (default)", so
			// "Daily" becomes "Daily* (default)".
			string display = DisplayName.Compose("Daily", true, true);
			Assert.Equal("Daily* (default)", display);
			// GetBaseName strips both marks, and the two flags can still be read back from the
			// composed text.
			Assert.Equal("Daily", DisplayName.GetBaseName(display));
			Assert.True(DisplayName.IsDefault(display) && DisplayName.IsModified(display));
			// An empty base name with neither flag counts as unnamed.
			Assert.True(DisplayName.IsUnnamed(DisplayName.Compose("", false, false)));
			// Both a '*' in the name and the text "No Name" are refused as base names.
			Assert.False(DisplayName.IsBaseNameValid("a*b"));
			Assert.False(DisplayName.IsBaseNameValid("No Name"));
		}

		[Fact]
		public void SymbolListsSplitIntoSymbolsAndWildcards()
		{
			// The list is comma-separated. A trailing '*' marks a wildcard and is removed from
			// Symbol, so "C*" becomes "C". The spaces after the commas may stay, which is why the
			// assertions trim.
			SymbolWildcardParser.ParsedInfo[] parsed = SymbolWildcardParser.Parse("AAA, C*, BBB");
			Assert.Equal(3, parsed.Length);
			Assert.Equal("AAA", parsed[0].Symbol.Trim());
			Assert.False(parsed[0].IsWildcard);
			Assert.Equal("C", parsed[1].Symbol.Trim());
			Assert.True(parsed[1].IsWildcard);
			Assert.Equal("BBB", parsed[2].Symbol.Trim());
			// Input made only of whitespace gives an empty array, not one blank symbol.
			Assert.Empty(SymbolWildcardParser.Parse("   "));
		}
	}
}
