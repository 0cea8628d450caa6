using System;
using System.Windows.Forms;
using System.Drawing.Design;


using System.IO;
using System.Runtime.Serialization;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// Chart containing themes.
	/// </summary>
	public class ThemedChart : Chart
	{
		/// <summary>
		/// Construcor.
		/// </summary>
		/// <param name="getDefaultTheme">Default theme getter.</param>
		/// <param name="submitUndo"></param>
		public ThemedChart(ThemeRecordFunction getDefaultTheme, EventHandler externalDisplayPropertiesHandler, VoidFunctionString submitUndo) : base(submitUndo)
		{
			// A default theme getter is required because the constructor applies it at once and
			// SaveDefaultProperties and LoadDefaultProperties call it again.
			if (getDefaultTheme == null)
			{
				throw new ChartException("Default Theme getter must be set!");
			}
                              	
			myGetDefaultTheme = getDefaultTheme;
            myExternalDisplayPropertiesHandler = externalDisplayPropertiesHandler;
            			
			// The theme is applied after both fields are set, so ApplyTheme sees a fully built
			// chart.
			ThemeRecord defaultTheme = myGetDefaultTheme();
			this.ApplyTheme(defaultTheme);
		}

		/// <summary>
		/// Handler used instead of the built-in properties dialog.
		/// </summary>
		public EventHandler ExternalDisplayPropertiesHandler
		{
			get { return myExternalDisplayPropertiesHandler; }
			set { myExternalDisplayPropertiesHandler = value; }
		}

		/// <summary>
		/// Called when user chooses "Properties" from the context menu (double-click on chart as well).
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
        protected override void OnMenuProperties(object sender, EventArgs e)
        {
            // When a handler is set it fully replaces the built-in properties dialog; the base
            // version is not called as well.
            if (myExternalDisplayPropertiesHandler != null)
            {
                myExternalDisplayPropertiesHandler(sender, e);
            }
            else
            {
                base.OnMenuProperties(sender, e);
            }
        }
        
		/// <summary>
		/// Set a theme.
		/// </summary>
		/// <param name="theme"></param>
		public void ApplyTheme(ThemeRecord theme)
		{
			// A null theme is ignored and leaves the current settings unchanged.
			if (theme != null)
			{
				theme.SimulationChart.SetToChartSettings(this.Settings);
                // The zero line is touched only when the flag changes. myZeroLine starts false, so
                // a theme without a zero line adds nothing.
                if (myZeroLine != theme.ZeroLine)
                {
                    myZeroLine = theme.ZeroLine;
                    // A ZeroLine object is created at most once and afterwards only hidden or
                    // shown, so turning the flag off and on again reuses it.
                    if (theme.ZeroLine && !this.VisualObjectManager.ContainsObjectType(typeof(ZeroLine)))
                    {
                        this.VisualObjectManager.AddVisualObject(new ZeroLine(this, new VoidFunction(CancelActiveTool)));
                    }
                    IVisualObject[] zeroLines = this.VisualObjectManager.GetVisualObjects(typeof(ZeroLine));
                    if (zeroLines != null && zeroLines.Length > 0)
                    {
                        zeroLines[0].Visible = theme.ZeroLine;
                    }
                }
			}
        }

		/// <summary>
		/// Serialize the Chart including ExternalDisplayProperties, ChartTool and VisualObjects.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="stream"></param>
		public override void Serialize(IFormatter formatter, Stream stream)
		{
			// Deserialize reads these three blocks back in the same order; changing the order here
			// without changing it there breaks loading.
			this.SerializeChartTool(formatter, stream);
			this.SerializeExternalProperties(formatter, stream);
			this.SerializeVisualObjects(formatter, stream);
		}

		/// <summary>
		/// Deserialize the Chart including ExternalDisplayProperties, ChartTool and VisualObjects.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="stream"></param>
		public override void Deserialize(IFormatter formatter, Stream stream)
		{
			this.DeserializeChartTool(formatter, stream);
			this.DeserializeExternalProperties(formatter, stream);
			this.DeserializeVisualObjects(formatter, stream);
		}

		/// <summary>
		/// Only the "HeadersLayout" key is written.
		/// </summary>
		private void SerializeExternalProperties(IFormatter formatter, Stream stream)
		{
			NamedValues externalProperties = new NamedValues("ExternalProperties");
			externalProperties["HeadersLayout"] = Settings.ShowingHeaders;

			formatter.Serialize(stream, externalProperties);
		}

		private void DeserializeExternalProperties(IFormatter formatter, Stream stream)
		{
			NamedValues externalProperties = (NamedValues)formatter.Deserialize(stream);
			// "HeadersVisibility" holds a bool: true maps to Left, false to Hidden. It is read
			// first so that "HeadersLayout", if also present, takes precedence.
			if (externalProperties.Contains("HeadersVisibility"))
			{
				Settings.ShowingHeaders = (bool)externalProperties["HeadersVisibility"] ? EChartHeadersLayout.Left : EChartHeadersLayout.Hidden;
			}
			if (externalProperties.Contains("HeadersLayout"))
			{
				Settings.ShowingHeaders = (EChartHeadersLayout)externalProperties["HeadersLayout"];
			}
		}

		/// <summary>
		/// Prepares chart to save itself as defaults: gets the theme chart settings from the default
		/// theme record.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="stream"></param>
		public override void SaveDefaultProperties(IFormatter formatter, Stream stream)
		{
			ThemeRecord defaultTheme = myGetDefaultTheme();
			if (defaultTheme != null)
			{	
				// The shared default properties are disposed and replaced with a clone of the
				// theme settings, so the theme keeps its own copy.
				Chart.ourDefaultChartProperties.Dispose();
				Chart.ourDefaultChartProperties = defaultTheme.SimulationChart.Clone();
			}
			// This runs even without a default theme, in which case the existing shared defaults
			// are saved.
			base.SaveDefaultProperties(formatter, stream);
		}

		/// <summary>
		/// Replaces theme chart settings with the loaded ones.
		/// </summary>
		/// <param name="formatter"></param>
		/// <param name="stream"></param>
		public override void LoadDefaultProperties(IFormatter formatter, Stream stream)
		{
			// The base call loads the shared defaults first; the theme then receives a clone of
			// them rather than a shared reference.
			base.LoadDefaultProperties(formatter, stream);
			ThemeRecord defaultTheme = myGetDefaultTheme();
			if (defaultTheme != null)
			{	
				defaultTheme.SimulationChart = Chart.ourDefaultChartProperties.Clone();
			}
		}

		private EventHandler myExternalDisplayPropertiesHandler;
		private ThemeRecordFunction myGetDefaultTheme;
        private bool myZeroLine;
    }
}
