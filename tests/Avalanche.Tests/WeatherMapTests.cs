/*
 * Parses a weather map list from XML, saves it to a temp file, reads that file back, and checks
 * that the map and both of its overlays survive the round trip.
 */
using System;
using System.IO;
using System.Text;
using DalleZo.Avalanche.WeatherMapSuite;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class WeatherMapTests
	{
		[Fact]
		public void ASavedMapListReadsBackWithItsOverlays()
		{
			// The second overlay gives only a Url, so it reads back with Mandatory false.
			string xml =
				"<WeatherMaps><Category Name=\"Radar\"><WeatherMap Name=\"US Radar\">" +
				"<Enablement>WX</Enablement><Url>http://127.0.0.1/radar.gif</Url>" +
				"<RefreshGMT>00:15</RefreshGMT><Size><Width>640</Width><Height>480</Height></Size>" +
				"<Overlays>" +
				"<Overlay Name=\"Borders\" Mandatory=\"true\"><Url>http://127.0.0.1/borders.gif</Url><Layer>3</Layer>" +
				"<RefreshIntervalInMinutes>5</RefreshIntervalInMinutes><SkipTopPixels>12</SkipTopPixels></Overlay>" +
				"<Overlay Name=\"Cities\"><Url>http://127.0.0.1/cities.gif</Url></Overlay>" +
				"</Overlays></WeatherMap></Category></WeatherMaps>";
			WeatherMapInfoCollection maps = WeatherMapInfoUtility.Parse(new MemoryStream(Encoding.UTF8.GetBytes(xml)));

			string path = Path.Combine(Path.GetTempPath(), "WeatherMapTests-" + Guid.NewGuid().ToString("N") + ".xml");
			try
			{
				WeatherMapInfoUtility.SaveToFile(maps, path);
				WeatherMapInfoRecord reread = WeatherMapInfoUtility.ReadFromFile(path)["US Radar"];

				Assert.True(reread.IsEqualTo(maps["US Radar"]));
				Assert.Equal(new[] { "Borders", "Cities" }, reread.Overlays.Names);
				Assert.Equal(new[] { true, false }, reread.Overlays.IsMandatory);
				// The interval is written in minutes and read in milliseconds: 5 minutes gives 5 *
				// 60 * 1000 = 300000.
				Assert.Equal(5 * 60 * 1000, reread.Overlays["Borders"].RefreshIntervalMs);
				Assert.Equal(12, reread.Overlays["Borders"].SkipTopPixels);
			}
			finally
			{
				// Runs even when an assertion fails, so each run's uniquely named file is removed.
				File.Delete(path);
			}
		}
	}
}
