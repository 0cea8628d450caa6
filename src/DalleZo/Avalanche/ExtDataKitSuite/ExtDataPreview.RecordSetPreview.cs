/*
 * Shows the contents of an external data source in a modal preview window. Preview chooses a setup
 * that reads all columns for workbook sheets, or a default setup for the link's separator. It
 * reads the whole collection through ExtDataCollectionReader and passes it on.
 * PreviewExtDataRecordSet wraps the setup and records in a PreviewControl configured for either
 * ticks or bars, places it in a FormPreview, and shows that form through the owner strategy.
 * Failures during reading or display are reported through the same strategy rather than passed to
 * the caller.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.TimeSeriesSuite;
#region DalleZoUtility
using DalleZoUtility = DalleZo.Utility;
#endregion

namespace DalleZo.Avalanche.ExtDataKitSuite
{
	public interface ExtDataPreviewTarget
	{
		ExtDataSetup ExtDataSetup { get; }
		IExtDataRecordCollection ExtDataCollection { get; }
	}

	/// <summary>
	/// Simple method to read an external source data file or excel sheet.
	///
	/// See also ExtDataCollectionReader
	/// </summary>
	public partial class ExtDataPreview
	{
		public static void Preview(IWin32Window owner, ExtDataLink extDataLink)
		{
			// Created before the try block so that the catch block can show the error with the
			// same owner.
			SingleFormOwnerStrategy strategy = new SingleFormOwnerStrategy(owner);

			ExtDataSetup extDataSetup;
			if(extDataLink.IsExcelWorksheetLink)
			{
				extDataSetup = ExtDataSetup.AllColumnsSetupForXLSorXLSX;
			}
			else
			{
				extDataSetup = ExtDataSetup.CreateDefaultSetup(extDataLink.Separator);
			}


			try
			{
				IExtDataRecordCollection recordSet = ExtDataCollectionReader.ReadStaticCollection(extDataLink, extDataSetup);
				
				PreviewExtDataRecordSet(strategy, extDataSetup, recordSet);
			}
			catch(Exception x)
			{
				// The message and stack trace go to debug output, and the user sees the error
				// through the strategy. Preview itself neither throws nor returns a result.
				Debug.WriteLine(x.Message);
				Debug.WriteLine(x.StackTrace);

				strategy.ShowError(x);
			}
		}

		public static DialogResult PreviewExtDataRecordSet(
			IWin32Window owner,
			ExtDataSetup setup,
			IExtDataRecordCollection recordSet
			)
		{
			// Public entry point for callers that hold only a window; it wraps that window in the
			// same strategy that Preview uses.
			SingleFormOwnerStrategy strategy = new SingleFormOwnerStrategy(owner);

			return PreviewExtDataRecordSet(strategy, setup, recordSet);
		}

		private static DialogResult PreviewExtDataRecordSet(
			IFormOwnerStrategy strategy,
			ExtDataSetup setup,
			IExtDataRecordCollection recordSet
			)
		{
			PreviewControl previewControl = new PreviewControl();

			// Exactly one of the two series exists afterwards. A tick setup gets a tick-by-tick
			// series named "TIMESERIES" and no bars; every other setup gets daily bars under the
			// same name.
			if(setup.IsTickCollection)
			{
				previewControl.HasTicks = true;
				previewControl.HasBars = false;
			}
			else
			{
				previewControl.HasTicks = false;
				previewControl.HasBars = true;
			}

			previewControl.ExtDataSetup = setup;
			previewControl.ExtDataCollection = recordSet;

			FormPreview form = new FormPreview();
			form.PreviewControl = previewControl;
			
			DialogResult result = strategy.ShowModalForm(form);

			return result;
		}

		public class PreviewControl : ExtDataSetupPreview, ExtDataPreviewTarget
		{
			private HistoricalTimeSeries ticks;
			private HistoricalTimeSeries bars;

			public HistoricalTimeSeries TicksTimeSeries => ticks;

			public HistoricalTimeSeries BarsTimeSeries => bars;

			/// <summary>
			/// Setting true keeps an existing series and creates one only when none exists; setting
			/// false drops the series.
			/// </summary>
			public bool HasTicks {
				get {
					return ticks != null;
				}
				set {
					if(value)
					{
						if(ticks == null)
						{
							ticks = HistoricalTimeSeries.NewTickTick("TIMESERIES");
						}
					}
					else
					{
						ticks = null;
					}
				}
			}

			public bool HasBars {
				get {
					return bars != null;
				}
				set {
					if(value)
					{
						if(bars == null)
						{
							bars = HistoricalTimeSeries.NewDailyBars("TIMESERIES");
						}
					}
					else
					{
						bars = null;
					}
				}
			}
		}
	}

	public class FormPreview : Form
	{
		public FormPreview()
		{
			// The minimum size equals the initial size, so the window can grow beyond 400 by 400
			// but cannot shrink below it.
			Size sz = new Size(400, 400);

			MinimumSize = sz;

			Size = sz;

			Text = "Preview";

			Icon = ResourceUtil.GetIcon(new System.Resources.ResourceManager("DalleZo.Avalanche.ExtDataKit.Distributable.ArchiveResourceManager", System.Reflection.Assembly.GetExecutingAssembly()), "Preview");

			BackgroundHelper.Instance.BackColorOf(this);
		}

		private ExtDataPreview.PreviewControl previewControl;
		public ExtDataPreview.PreviewControl PreviewControl
		{
			// Write-only: any previous control is removed before the new one is docked to fill the
			// form.
			set
			{
				if(previewControl != null)
				{
					Controls.Remove(previewControl);
				}

				previewControl = value;
				previewControl.Dock = DockStyle.Fill;
				Controls.Add(previewControl);
			}
		}

	}
}
