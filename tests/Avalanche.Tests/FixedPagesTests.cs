/*
 * Covers the Fixed Pages window and its helpers. It checks page history navigation against the
 * shared kit fixture, the encoded page format and its conversion to HTML, and a theme collection
 * created in an empty config folder. The window test reaches private toolbar combos by reflection
 * and drives clicks through Dialogs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DalleZo.FixedPages;
using DalleZo.Utility.Undo;
using LorleZo;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	/// <summary>
	/// This class shares one kit fixture with the other tests in its collection. Its service list
	/// and pages load through the message loop.
	/// </summary>
	[Collection("Stand-in FS kit")]
	public class FixedPagesTests
	{
		private readonly StandInFsKit myFs;

		public FixedPagesTests(StandInFsKit fs)
		{
			myFs = fs;
		}

		/// <summary>
		/// Reads a private instance field of FixedPagesForm by name. A wrong name makes GetField
		/// return null, and the GetValue call then fails.
		/// </summary>
		private static ToolbarTextComboBoxProxy Combo(FixedPagesForm form, string name)
		{
			return (ToolbarTextComboBoxProxy)typeof(FixedPagesForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
		}

		// Back and Forward show the visited page, its caption and its number at once.
		[Fact]
		public void BackAndForwardAfterTwoPagesShowTheVisitedPage()
		{
			FixedPagesForm form = (FixedPagesForm)FixedPagesTemplate.Instance.NewForm(myFs.Kit);
			UndoBuffer.Get.AddTopObject(form);
			ToolbarTextComboBoxProxy service = Combo(form, "myServiceCombo"), page = Combo(form, "myPageNumberCombo");
			// The service list fills as messages are pumped, so the test waits for more than one
			// entry before picking a service.
			StandInFsKit.PumpUntil(() => service.Items.Count > 1);
			service.Text = "WSN Fixed Pages";
			foreach (string number in new[] { "100", "101" })
			{
				page.Text = number;
				Dialogs.Click(form, "OnGoButtonClick");
				// The caption changes only once the page has loaded, so the test waits for it
				// before requesting the next page.
				StandInFsKit.PumpUntil(() => form.Caption.StartsWith("Fixed Pages WSN " + number + " "));
			}
			// Single fails unless the form holds exactly one Label, the page header checked below.
			Label header = Dialogs.Descendants(form).OfType<Label>().Single();

			// No pumping follows the click, so caption, header and page number must already show
			// page 100.
			Dialogs.Click(form, "OnBackButtonClick");
			Assert.StartsWith("Fixed Pages WSN 100 ", form.Caption);
			Assert.StartsWith("Page index", header.Text);
			Assert.Equal("100", page.Text);
			Dialogs.Click(form, "OnForwardButtonClick");
			Assert.StartsWith("Fixed Pages WSN 101 ", form.Caption);
			Assert.StartsWith("Energy closing prices", header.Text);
			form.Dispose();
		}

		[Fact]
		public void EncodedPagesRoundTripAndDecodeBeforeConversion()
		{
			string page = "GRAINS SUMMARY \u00e9\r\n  see p123 for corn <detail>\r\n";
			string encoded = FixedPagesXmlEncoder.Encode(page);
			Assert.True(FixedPagesXmlEncoder.IsEncoded(encoded));
			// Leading whitespace before the encoded marker is tolerated. Plain text and null are
			// not treated as encoded.
			Assert.True(FixedPagesXmlEncoder.IsEncoded("  " + encoded));
			Assert.False(FixedPagesXmlEncoder.IsEncoded(page));
			Assert.False(FixedPagesXmlEncoder.IsEncoded(null));
			Assert.Equal(page, FixedPagesXmlEncoder.Decode(encoded));
			// An empty page survives the round trip as "".
			Assert.Equal("", FixedPagesXmlEncoder.Decode(FixedPagesXmlEncoder.Encode("")));
			// A marker with a truncated payload makes Decode throw FormatException.
			Assert.Throws<FormatException>(() => FixedPagesXmlEncoder.Decode("<EncodedFixedPage>AAAA"));

			// An encoded plain text page is decoded, wrapped in a pre tag and gets page links.
			string html = FpParser.ConvertToHtmlBody(encoded);
			// The result matches the plain-text conversion, so the decoding happens before the
			// conversion.
			Assert.StartsWith("<pre>", html);
			Assert.Contains("<a href=\"page://p123\">p123</a>", html);
			Assert.Equal(FpParser.ConvertToHtmlBody(page), html);

			string damaged = "<EncodedFixedPage encoding=\"deflate-base64\">////</EncodedFixedPage>";
			// A payload that can't be decoded gives error text in the HTML instead of an
			// exception.
			Assert.Contains("Error in encoded fixed page", FpParser.ConvertToHtmlBody(damaged));
		}

		[Fact]
		public void ThemesStartOnAFreshMachineAndAnAddedThemeIsAnnouncedOnce()
		{
			// The old value is saved so that the finally block can restore it, or remove the
			// variable if it was unset.
			string savedAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			string appData = Path.Combine(Path.GetTempPath(), "avalanche-themes-" + Guid.NewGuid().ToString("N"));
			// Points the configuration folder at a new, empty temporary path, so the collection
			// starts with only its Default theme.
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
			try
			{
				FpThemeRecordCollection themes = new FpThemeRecordCollection();
				Assert.Equal("Default", themes.DefaultTheme.Name);

				int added = 0;
				themes.ThemeAdded += delegate { added++; };
				// The default theme is cloned, so the new theme doesn't share its object.
				// AddNewTheme returns true and raises ThemeAdded exactly once.
				Assert.True(themes.AddNewTheme("Night", themes.DefaultTheme.Clone()));
				Assert.Equal(1, added);
			}
			finally
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", savedAppData);
				// The folder is deleted only if the collection created it.
				if (Directory.Exists(appData))
					Directory.Delete(appData, true);
			}
		}
	}
}
