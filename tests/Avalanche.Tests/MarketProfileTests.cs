/*
 * Checks MarketProfileForm over a FuturesTestKit. Profile reaches the private MarketProfileControl
 * by reflection to get its HostedMarketProfileControl, which is null until a symbol is set and the
 * form is shown. The first test checks that the profile takes the template's default settings. The
 * second runs the Display Settings dialog, undo and redo through UndoBuffer, and a save and reload
 * through HierarchicalXmlFormatter. It then reads MarketProfileData from SerializationInfo laid
 * out as older and current versions write it.
 */
using System.Collections;
using System.Linq;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.MarketProfile;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using HostedMarketProfile;
using Xunit;
using Assert = Xunit.Assert;

namespace Avalanche.Tests
{
	public class MarketProfileTests
	{
		private static HostedMarketProfileControl Profile(MarketProfileForm form)
		{
			FieldInfo control = typeof(MarketProfileForm).GetField("myMarketProfileControl", BindingFlags.NonPublic | BindingFlags.Instance);
			return ((MarketProfileControl)control.GetValue(form)).HostedControl;
		}

		[Fact]
		public void TheProfileOfTheChosenSymbolGetsTheWindowsDisplaySettings()
		{
			FuturesTestKit kit = new FuturesTestKit();
			kit.Add("CL M7");
			MarketProfileForm form = (MarketProfileForm)MarketProfileTemplate.Instance.NewForm(kit);
			try
			{
				// No hosted profile exists before a symbol is chosen.
				Assert.Null(Profile(form));
				new MarketProfileForm.OnSetSymbol("CL M7").Do(form);
				form.Show();
				// Processes queued window messages so the shown form gets its window and makes the
				// profile.
				System.Windows.Forms.Application.DoEvents();

				Assert.Equal("Market Profile CL M7", form.Caption);
				Assert.Equal(Aggregation.Intraday30min, form.Aggregation);
				// The profile is made once it has a window; then it is handed every setting of the
				// window, the initial balance length among them, and scales itself.
				HostedMarketProfileControl profile = Profile(form);
				MarketProfileData settings = MarketProfileTemplate.DefaultMarketProfileData;
				Assert.Equal(settings.ValueAreaColor, profile.ValueAreaColor);
				Assert.Equal(settings.PointOfControlColor, profile.POCColor);
				Assert.Equal(settings.InitialBalanceColor, profile.IBColor);
				Assert.Equal(settings.IBBars, profile.IBBars);
				Assert.Equal(settings.DisplayTPO, profile.DisplayTPO);
				Assert.True(profile.AutoScale);
			}
			finally
			{
				form.Dispose();
			}
		}

		[Fact]
		public void DisplaySettingsFollowTheDialogUndoAndSavedWindowsAndSettings()
		{
			FuturesTestKit kit = new FuturesTestKit();
			kit.Add("CL M7");
			MarketProfileForm form = (MarketProfileForm)MarketProfileTemplate.Instance.NewForm(kit);
			MarketProfileForm reloaded = null;
			// The form is registered with the shared UndoBuffer before the dialog, and the Undo
			// and Redo below act on that buffer.
			UndoBuffer.Get.AddTopObject(form);
			try
			{
				new MarketProfileForm.OnSetSymbol("CL M7").Do(form);
				form.Show();
				System.Windows.Forms.Application.DoEvents();

				// Display Settings, kept for new windows too: the dialog's edits reach the profile
				// and the defaults; undo takes them back. (Under Mono a modal loop now and then ends
				// before the first answer; the dialog is opened again then.)
				for (int i = 0; i < 20 && Profile(form).IBBars != 5; i++)
					Dialogs.Answering(() => Dialogs.Click(form, "OnMenuProperties"), dialog =>
					{
						// Single requires the dialog to hold exactly one NumericUpDown, which is
						// set to 5 initial balance bars.
						Dialogs.Descendants(dialog).OfType<NumericUpDown>().Single().Value = 5;
						Dialogs.Descendants(dialog).OfType<CheckBox>().Single(c => c.Text == "Use these settings for new windows").Checked = true;
						dialog.DialogResult = DialogResult.OK;
					});
				Assert.Equal(5, Profile(form).IBBars);
				Assert.Equal(5, MarketProfileTemplate.DefaultMarketProfileData.IBBars);
				UndoBuffer.Get.Undo();
				// Undo restores 2 both on the profile and in the defaults for new windows.
				Assert.Equal(2, Profile(form).IBBars);
				Assert.Equal(2, MarketProfileTemplate.DefaultMarketProfileData.IBBars);
				// Redo brings back the 5 that the reloaded window is later checked for.
				UndoBuffer.Get.Redo();

				// A saved window comes back with its symbol, aggregation and settings.
				form.SetDataSource("CL M7", Aggregation.Daily);
				HierarchicalXmlFormatter writer = new HierarchicalXmlFormatter();
				writer.BeginWrite();
				MarketProfileTemplate.Instance.SerializeForm(writer, writer.WriteStream, form);
				writer.EndWrite();
				HierarchicalXmlFormatter reader = new HierarchicalXmlFormatter();
				Hashtable context = new Hashtable();
				// Puts the kit in the streaming context under the key typeof(Kit) before
				// BeginRead.
				context[typeof(Kit)] = kit;
				reader.Context = new StreamingContext(StreamingContextStates.All, context);
				reader.BeginRead(writer.ContentAsXml);
				reloaded = (MarketProfileForm)MarketProfileTemplate.Instance.DeserializeForm(reader, reader.ReadStream);
				reader.EndRead();
				reloaded.Show();
				System.Windows.Forms.Application.DoEvents();
				Assert.Equal("CL M7", reloaded.Symbol);
				Assert.Equal(Aggregation.Daily, reloaded.Aggregation);
				Assert.Equal(5, Profile(reloaded).IBBars);
			}
			finally
			{
				form.Dispose();
				if (reloaded != null)
					reloaded.Dispose();
			}
			// The settings for new windows outlive the windows that were closed.
			((Form)MarketProfileTemplate.Instance.NewForm(kit)).Dispose();
			// The 5 set through the dialog is still the default after every window is disposed.
			Assert.Equal(5, MarketProfileTemplate.DefaultMarketProfileData.IBBars);
			Assert.True(MarketProfileTemplate.DefaultMarketProfileData.TextFont.GetHeight() > 0);
			// Resets the template data after the checks on the changed defaults.
			MarketProfileTemplate.Instance.ResetTemplateData();

			// Settings saved before the colours (no version) keep the default colours; settings
			// saved now load as saved, volume included; those of version 3 still carry their
			// additional settings.
			SerializationInfo old = new SerializationInfo(typeof(MarketProfileData), new FormatterConverter());
			old.AddValue("FontName", "Arial");
			old.AddValue("FontSize", 9f);
			old.AddValue("FontStyle", (int)FontStyle.Bold);
			old.AddValue("TextColor", Color.Navy);
			old.AddValue("BackgroundColor", Color.Ivory);
			old.AddValue("ShowHorizontalAxis", false);
			old.AddValue("ShowVerticalAxis", true);
			MarketProfileData v1 = new MarketProfileData(old, new StreamingContext());
			Assert.Equal(9f, v1.TextFont.Size);
			Assert.Equal(Color.Ivory, v1.BackgroundColor);
			Assert.False(v1.ShowHorizontalAxis);
			Assert.Equal(Color.Magenta, v1.ValueAreaColor);
			Assert.Equal(2, v1.IBBars);
			Assert.Null(v1.AdditionalSettings);

			MarketProfileData current = new MarketProfileData();
			current.IBBars = 3;
			current.DisplayVolume = true;
			current.SnapshotFont = new Font("Arial", 10f);
			SerializationInfo saved = new SerializationInfo(typeof(MarketProfileData), new FormatterConverter());
			// Writes every setting of the current data, its Version entry among them.
			current.GetObjectData(saved, new StreamingContext());
			MarketProfileData loaded = new MarketProfileData(saved, new StreamingContext());
			Assert.True(loaded.DisplayVolume);
			Assert.True(loaded.IsEqual(current));
			SerializationInfo v3 = new SerializationInfo(typeof(MarketProfileData), new FormatterConverter());
			// Copies each entry but sets Version to 3, then adds AdditionalSettings, which that
			// version carries.
			foreach (SerializationEntry entry in saved)
				v3.AddValue(entry.Name, entry.Name == "Version" ? 3 : entry.Value);
			v3.AddValue("AdditionalSettings", "Scale=5");
			Assert.Equal("Scale=5", new MarketProfileData(v3, new StreamingContext()).AdditionalSettings);
		}
	}
}
