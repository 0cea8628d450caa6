using System;
using System.IO;
using DalleZo.FixedPages;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class FixedPagesTests
	{
		[Fact]
		public void EncodedPagesRoundTripAndDecodeBeforeConversion()
		{
			string page = "GRAINS SUMMARY \u00e9\r\n  see p123 for corn <detail>\r\n";
			string encoded = FixedPagesXmlEncoder.Encode(page);
			Assert.True(FixedPagesXmlEncoder.IsEncoded(encoded));
			Assert.True(FixedPagesXmlEncoder.IsEncoded("  " + encoded));
			Assert.False(FixedPagesXmlEncoder.IsEncoded(page));
			Assert.False(FixedPagesXmlEncoder.IsEncoded(null));
			Assert.Equal(page, FixedPagesXmlEncoder.Decode(encoded));
			Assert.Equal("", FixedPagesXmlEncoder.Decode(FixedPagesXmlEncoder.Encode("")));
			Assert.Throws<FormatException>(() => FixedPagesXmlEncoder.Decode("<EncodedFixedPage>AAAA"));

			// An encoded plain text page is decoded, wrapped in a pre tag and gets page links.
			string html = FpParser.ConvertToHtmlBody(encoded);
			Assert.StartsWith("<pre>", html);
			Assert.Contains("<a href=\"page://p123\">p123</a>", html);
			Assert.Equal(FpParser.ConvertToHtmlBody(page), html);

			string damaged = "<EncodedFixedPage encoding=\"deflate-base64\">////</EncodedFixedPage>";
			Assert.Contains("Error in encoded fixed page", FpParser.ConvertToHtmlBody(damaged));
		}

		[Fact]
		public void ThemesStartOnAFreshMachineAndAnAddedThemeIsAnnouncedOnce()
		{
			string savedAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			string appData = Path.Combine(Path.GetTempPath(), "avalanche-themes-" + Guid.NewGuid().ToString("N"));
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
			try
			{
				FpThemeRecordCollection themes = new FpThemeRecordCollection();
				Assert.Equal("Default", themes.DefaultTheme.Name);

				int added = 0;
				themes.ThemeAdded += delegate { added++; };
				Assert.True(themes.AddNewTheme("Night", themes.DefaultTheme.Clone()));
				Assert.Equal(1, added);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedAppData);
				if (Directory.Exists(appData))
					Directory.Delete(appData, true);
			}
		}
	}
}
