/*
 * Covers time templates from a single entry out to files: the TimeTemplateEntry that TimeTemplate
 * picks for an aggregation, XML round trips through TimeTemplatesCollection, and export and import
 * of user data archives through the forms. TimeTemplatesManager.Instance is shared across the
 * process. Each test that loads into it reloads an empty "<TimeTemplates/>" file in finally, and
 * the import test also puts back the user's TimeTemplates.xml. Temporary folders get a Guid in
 * their name and are deleted at the end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using AvalancheUI;
using DalleZo.Avalanche;
using DalleZo.Avalanche.TimeSeriesSuite;
using DataExport;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Avalanche.Tests
{
	public class TimeTemplateTests
	{
		[Fact]
		public void TimeTemplatePicksTheEntryOfAnAggregation()
		{
			TimeTemplate template = new TimeTemplate("Day Session");
			// The constructor takes the aggregation in minutes (0 here, -1 for daily), a count,
			// whether the count is in bars rather than days, start and end in minutes from
			// midnight, a flag and the auto sessions.
			TimeTemplateEntry defaultEntry = new TimeTemplateEntry(0, 5, false, 570, 960, false, EAutoSessions.EASNone);
			TimeTemplateEntry fiveMinutes = new TimeTemplateEntry(5, 200, true, 510, 975, false, EAutoSessions.EASNone);
			TimeTemplateEntry daily = new TimeTemplateEntry(-1, 365, false, 0, 0, false, EAutoSessions.EASAllData);
			template.Entries.Add(defaultEntry);
			template.Entries.Add(fiveMinutes);
			template.Entries.Add(daily);

			Assert.Same(fiveMinutes, template.GetEntryForAggregation(Aggregation.Intraday5min));
			// There is no entry of its own for 15 minutes, so the entry with 0 serves it.
			Assert.Same(defaultEntry, template.GetEntryForAggregation(Aggregation.Intraday15min));
			Assert.Same(daily, template.GetEntryForAggregation(Aggregation.Daily));
			// Without an own entry, only intraday aggregations fall back to the default entry.
			Assert.Null(template.GetEntryForAggregation(Aggregation.Weekly));
			Assert.Null(template.GetEntryForAggregation(Aggregation.Tick));

			// 570 minutes is 9:30 and 960 is 16:00. A count of 5 with the bars flag off shows as
			// Days.
			Assert.Equal("[5 Days, 9:30-16:00]", defaultEntry.ToString());
			// With the bars flag on the count shows as Bars, and 510 and 975 give 8:30 and 16:15.
			Assert.Equal("[200 Bars, 8:30-16:15]", fiveMinutes.ToString());
			Assert.Equal("[365 Days]", daily.ToString());

			// Removing an entry from the copy makes the two differ, which shows Clone gives the
			// copy its own entry list.
			TimeTemplate copy = template.Clone();
			Assert.True(copy.IsEqual(template));
			copy.Entries.RemoveAt(1);
			Assert.False(copy.IsEqual(template));
		}

		[Fact]
		public void ExportedTimeTemplatesFollowTheFilter()
		{
			string folder = Path.Combine(Path.GetTempPath(), "TimeTemplateTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			string empty = Path.Combine(folder, "empty.xml");
			// The empty file is what finally loads to reset the shared manager.
			File.WriteAllText(empty, "<TimeTemplates/>");
			try
			{
				TimeTemplatesCollection templates = new TimeTemplatesCollection();
				templates.Add(new TimeTemplate("Day Session"));
				string file = Path.Combine(folder, "templates.xml");
				File.WriteAllText(file, templates.Xml);
				// Puts "Day Session" into the shared manager, where the export form lists it.
				TimeTemplatesManager.Instance.LoadTemplatesData(file);

				// Export User Data: Use Filter, then Uncheck All on the time templates page.
				string archive = Path.Combine(folder, "userdata.zip");
				using (UserDataExportForm form = new UserDataExportForm(false, false, true))
				{
					// Dialogs.Descendants walks the form's controls, and Single throws unless
					// exactly one cbFilterData exists.
					Dialogs.Descendants(form).OfType<CheckBox>().Single(c => c.Name == "cbFilterData").Checked = true;
					TimeTemplatesControl page = Dialogs.Descendants(form).OfType<TimeTemplatesControl>().Single();
					// The private click handler is invoked by reflection, standing in for a click
					// on Uncheck All.
					typeof(TimeTemplatesControl).GetMethod("btnUncheckAll_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
					// Export returns true on success. With every template unchecked, the written
					// entry holds no template.
					Assert.True(form.Export(archive));
				}
				using (ZipFile zip = new ZipFile(archive))
				using (StreamReader entry = new StreamReader(zip.GetInputStream(zip.GetEntry(UserDataExportForm.TIME_TEMPLATES_ENTRY))))
					Assert.DoesNotContain("Day Session", entry.ReadToEnd());
			}
			finally
			{
				TimeTemplatesManager.Instance.LoadTemplatesData(empty);
				Directory.Delete(folder, true);
			}
		}

		[Fact]
		public void SavedTimeTemplatesReadBackTheirSessionsAndRefuseAWrongRoot()
		{
			TimeTemplatesCollection templates = new TimeTemplatesCollection();
			TimeTemplate template = new TimeTemplate("All Data");
			template.Entries.Add(new TimeTemplateEntry(0, 5, false, 570, 960, false, EAutoSessions.EASAllData));
			template.Entries.Add(new TimeTemplateEntry(5, 200, true, 510, 975, false, EAutoSessions.EASFirstSession));
			templates.Add(template);

			// A collection rebuilt from Xml has to come back valid, with each entry's auto
			// sessions in order.
			TimeTemplatesCollection read = new TimeTemplatesCollection(templates.Xml);
			Assert.True(read.IsInValidState);
			Assert.Equal(new[] { EAutoSessions.EASAllData, EAutoSessions.EASFirstSession },
				read[0].Entries.Cast<TimeTemplateEntry>().Select(e => e.AutoSessions).ToArray());

			// A file of another kind is no valid templates file, so start-up falls back to the
			// program's own.
			Assert.False(new TimeTemplatesCollection("<Workspace/>").IsInValidState);
		}

		[Fact]
		public void ImportedTimeTemplatesAreReadAtTheNextStart()
		{
			string folder = Path.Combine(Path.GetTempPath(), "TimeTemplateTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			// The user's data folder, as start-up makes it.
			string userFile = AvalancheApp.GetApplicationDataFile("TimeTemplates.xml").FullName;
			string before = File.Exists(userFile) ? File.ReadAllText(userFile) : null;
			string empty = Path.Combine(folder, "empty.xml");
			File.WriteAllText(empty, "<TimeTemplates/>");
			// The user's success message is answered as it comes up.
			Timer user = new Timer();
			user.Interval = 50;
			user.Tick += delegate
			{
				foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToArray())
					box.Close();
			};
			try
			{
				// An archive as Export User Data writes it, with one time template.
				TimeTemplatesCollection templates = new TimeTemplatesCollection();
				TimeTemplate template = new TimeTemplate("Imported Session");
				template.Entries.Add(new TimeTemplateEntry(0, 5, false, 570, 960, false, EAutoSessions.EASNone));
				templates.Add(template);
				string archive = Path.Combine(folder, "userdata.zip");
				using (ZipOutputStream zip = new ZipOutputStream(File.Create(archive)))
				{
					byte[] bytes = Encoding.UTF8.GetBytes(templates.Xml);
					// The size is set before writing, so the entry header carries the length.
					zip.PutNextEntry(new ZipEntry(UserDataExportForm.TIME_TEMPLATES_ENTRY) { Size = bytes.Length });
					zip.Write(bytes, 0, bytes.Length);
				}
				// Empties the manager, so the names checked later can only come from the imported
				// file.
				TimeTemplatesManager.Instance.LoadTemplatesData(empty);

				user.Start();
				using (UserDataImportForm form = new UserDataImportForm(archive, false, false, true))
					form.Import();
				user.Stop();

				// A new start has only what start-up reads from the user's data folder.
				TimeTemplatesManager.Instance.LoadTemplatesData(empty);
				// Reads TimeTemplates.xml the way start-up does, so only what Import saved there
				// can appear.
				TimeTemplatesManager.Instance.LoadTemplatesDataWithFallback("TimeTemplates.xml");
				Assert.Equal(new[] { "Imported Session" }, TimeTemplatesManager.Instance.GetTemplatesNames());
			}
			finally
			{
				user.Stop();
				TimeTemplatesManager.Instance.LoadTemplatesData(empty);
				// Restores the user's own file, or deletes the one the test made.
				if (before != null)
					File.WriteAllText(userFile, before);
				else
					File.Delete(userFile);
				Directory.Delete(folder, true);
			}
		}
	}
}
