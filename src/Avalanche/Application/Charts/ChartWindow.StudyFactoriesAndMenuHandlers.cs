using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Drawing.Printing;
using LorleZo;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche;
using UtilityLibrary;

namespace Avalanche.Application.Charts {
	/// <summary>
	/// A window that shows a chart.
	/// </summary>
	public partial class ChartWindow 
		:	
		AvalancheFormBase,
		EditMenuUpdater,
		AddedToWorkspaceListener,
		ControlFix,
		DomObjectContainer,
		ContextMenuOpener,
		Saveable,
		IPrintable,
		IPrintableHeader,
        ISymbolEditReplacer,
        ISymbolLinkReceiver,
        ISymbolLinkClient
	{

        #region Neat implementations of factory and factory action for studies that need one data source

		private partial class SingleDataSourceStudyFactory : StudyFactory {

			public SingleDataSourceStudyFactory(Kit kit, ChartDataSource input, string inputPropertyName, StudyCreator creator, Layer layer, ChartWindow chart, string description) {
				myKit = kit;
				myInput = input;
				myInputPropertyName = inputPropertyName;
				myCreator = creator;
				myLayer = layer;
				myChart = chart;
				myUniqueName = creator.GetUniqueName();
				myDescription = description;
			}

			public string UniqueName {
				get {return myUniqueName;}
			}

			public string Description {
				get {return myDescription;}
			}

			public StudyFactoryAction GetAction() {
				return new SingleDataSourceStudyFactoryAction(myKit, myInput, myInputPropertyName, myCreator, myLayer, myChart, myDescription);
			}
		}

		[Serializable]
		private class SingleDataSourceStudyFactoryAction : SingleDataSourceStudyFactory, StudyFactoryAction {
			
			public SingleDataSourceStudyFactoryAction(Kit kit, ChartDataSource input, string inputPropertyName, StudyCreator creator, Layer layer, ChartWindow chart, string description) 
				:	base(kit, input, inputPropertyName, creator, layer, chart, description) {
			}

			public string GetActionName() {
				return "Add " + myDescription;
			}

			public UndoAction PerformUserAction() {				
				ChartDataSource input = myInput;
				// The input's reference count is raised only for the duration of study creation
				// and lowered as soon as the studies exist; any lasting hold on the source must
				// come from the created studies themselves.
				input.IncrementRefCount();
				ListDictionary propToDataSourceMap = new ListDictionary();
				propToDataSourceMap[myInputPropertyName] = input;
				Chart chart = myChart.myChartControl.Chart;
				LayerObject[] newLayerObjects = myCreator.CreateStudies(propToDataSourceMap, myKit, chart.TimeSeriesProperties);
				input.DecrementRefCount();

				switch (myCreator.GetPlacement()) {
					
					case StudyPlacement2.OverlayAll:
						foreach (LayerObject newLayerObject in newLayerObjects) {
							myLayer.AddLayerObject(newLayerObject);
						}
						// Studies overlaid on the existing layer create no layers, so an empty
						// layer array is passed and undo removes only the layer objects.
						return new UndoAddLayerObjectsAndLayers(chart, newLayerObjects, new Layer[0], this, GetActionName());

					case StudyPlacement2.AllToSeparatePane:
						// Pane proportions are captured before the new pane is added so the undo
						// action can restore the exact split that existed beforehand.
						int[] paneProportions = chart.GetPaneProportions();
						NewPaneLayerObjectAdder.AddLayerObjectsToNewPane(chart, newLayerObjects);						
						return new RemoveLastPaneUndoAction(chart, GetActionName(), paneProportions, this);

					// Each study gets its own value scale and layer in the same layer group, so
					// studies with very different value ranges do not squash each other on a
					// shared scale.
					case StudyPlacement2.OverlayAllNewLayers:
						LayerGroup lg = myLayer.LayerGroup;
						ArrayList createdLayers = new ArrayList();
						Pane pane = chart.GetPaneThatContains(myLayer.LayerGroup);
						foreach (LayerObject newLayerObject in newLayerObjects) {
							ValueScaleControl newScale = new ValueScaleControl(lg, chart.ChartColors);
							pane.AddScale(newScale);
							Layer newLayer = new Layer(newScale, chart);
							// The new layer is added with the second argument false; the layer
							// object is attached only after the layer is in the group.
							lg.AddLayer(newLayer, false);
							newLayer.AddLayerObject(newLayerObject);
							createdLayers.Add(newLayer);
						}
						// Here the layer objects live inside newly created layers, so undo is
						// handed only the layers and an empty layer object array; removing a layer
						// takes its objects with it.
						return new UndoAddLayerObjectsAndLayers(chart, new LayerObject[0], (Layer[]) createdLayers.ToArray(typeof(Layer)), this, GetActionName());

					// An unrecognised placement adds nothing and returns a null undo action.
					default:
						return null;
				}
							
			}
		}


		[Serializable]
		private class NoDataSourceStudyFactory : StudyFactory {

			protected string myUniqueName;

			protected string myDescription;

			protected StudyCreator myCreator;

			[SerializeReferenceOnly]
			protected ChartWindow myChart;

			[AppDomainLifetimeAttribute]
			protected Kit myKit;

			public NoDataSourceStudyFactory(Kit kit, StudyCreator creator, ChartWindow chart, string description) {
				myKit = kit;
				myCreator = creator;
				myChart = chart;
				myUniqueName = creator.GetUniqueName();
				myDescription = description;
			}

			public string UniqueName {
				get {return myUniqueName;}
			}

			public string Description {
				get {return myDescription;}
			}

			public StudyFactoryAction GetAction() {
				return new NoDataSourceStudyFactoryAction(myKit, myCreator, myChart, myDescription);
			}
		}


		[Serializable]
		private class NoDataSourceStudyFactoryAction : NoDataSourceStudyFactory, StudyFactoryAction {
			
			public NoDataSourceStudyFactoryAction(Kit kit, StudyCreator creator, ChartWindow chart, string description) 
				:	base(kit, creator, chart, description) {
				
				// This action only supports studies placed in a separate pane; the check rejects
				// any other placement at construction time, before anything is added.
				Param.Check(creator.GetPlacement() == StudyPlacement2.AllToSeparatePane);
			}

			public string GetActionName() {
				return "Add " + myDescription;
			}

			public UndoAction PerformUserAction() {
				// The map stays empty because these studies take no data source input.
				ListDictionary propToDataSourceMap = new ListDictionary();
				Chart chart = myChart.myChartControl.Chart;
				LayerObject[] newLayerObjects = myCreator.CreateStudies(propToDataSourceMap, myKit, chart.TimeSeriesProperties);

				// find a pane without data sources
				Pane firstDataSourcelessPane = null;
                foreach (Pane pane in chart.Panes)
				{
					bool foundDataSourceInPane = false;
					foreach (Layer layerInPane in pane.LayerGroup.Layers)
					{
						foreach (LayerObject layerObjectInLayer in layerInPane.LayerObjects)
						{
							if (layerObjectInLayer is ChartDataSourceProvider)
							{
								foundDataSourceInPane = true;
								// This break leaves only the layer-object loop; the outer layer
								// loop keeps running, which is harmless because the flag stays
								// set.
								break;
							}
						}
					}
					if (!foundDataSourceInPane)
					{
						firstDataSourcelessPane = pane;
						break;
					}
				}

				if (firstDataSourcelessPane != null)
				{
					// add first layerobject to top layer
					firstDataSourcelessPane.LayerGroup.TopLayer.AddLayerObject(newLayerObjects[0]);

					// add remainder to new layers in new scales
					Layer[] createdLayers = new Layer[newLayerObjects.Length-1];
					for (int i=1; i<newLayerObjects.Length; ++i)
					{
						ValueScaleControl newScale = new ValueScaleControl(firstDataSourcelessPane.LayerGroup, chart.ChartColors);
						firstDataSourcelessPane.AddScale(newScale);
						Layer newLayer = new Layer(newScale, chart);
						firstDataSourcelessPane.LayerGroup.AddLayer(newLayer, false);
						createdLayers[i-1] = newLayer;
						newLayer.AddLayerObject(newLayerObjects[i]);
					}

					// Undo receives the first study as a bare layer object, since it went into an
					// existing layer, and the rest as whole layers, since each got its own.
					return new UndoAddLayerObjectsAndLayers(chart, new LayerObject[] {newLayerObjects[0]}, createdLayers, this, GetActionName());
				}
				else
				{
					// Captured before the pane is added so undo can restore the prior pane sizes.
					int[] paneProportions = chart.GetPaneProportions();
					NewPaneLayerObjectAdder.AddLayerObjectsToNewPane(chart, newLayerObjects);
					return new RemoveLastPaneUndoAction(chart, GetActionName(), paneProportions, this);
				}
			}
		}

        #endregion

        private class MyStudyMenuItem : MenuItem {
            
            private StudyFactory myFactory;

            /// <summary>
            /// Creates a study menu item that, on performing an action, will perform the action returned by the passed factory
            /// and then add the name to the list of recently used studies.
            /// </summary>
            /// <param name="f"></param>
            public MyStudyMenuItem(StudyFactory f)
                : base(f.Description) {
                myFactory = f;
            }

            /// <summary>
            /// The factory's action runs through the undo buffer so the added study can be undone,
            /// and the description is recorded as a recent study only after the action has
            /// executed.
            /// </summary>
            protected override void OnClick(EventArgs args) {
                base.OnClick(args);
                
                UndoBuffer.Get.Execute(myFactory.GetAction());

                ChartWindow.AddNameToRecentStudies(myFactory.Description);
            }

            /// <summary>
            /// Cloned menus need a MyStudyMenuItem bound to the same factory; the base clone would
            /// lose the click behaviour.
            /// </summary>
            public override MenuItem CloneMenu() {
                return new MyStudyMenuItem(myFactory);
            }

        }

        /// <summary>
		/// Sets the chart tool for this chart.  The chart tool alters the behavior of the chart when a mouse click is detected
		/// within the chart.
		/// </summary>
        private class MyChartToolMenuItem : MenuItem
        {
            private Chart myChart;
			private ChartToolTemplate myChartToolTemplate;

            public MyChartToolMenuItem(Chart chart, ChartToolTemplate chartToolTemplate) : base(chartToolTemplate.Name)
            {
                myChart = chart;
                myChartToolTemplate = chartToolTemplate;
            }

            protected override void OnClick(EventArgs e)
            {
                base.OnClick(e);
                // It is important that each new chart tool gets its own instance of the template, so it must be created with
                // NewTool().
				this.myChart.ChartTool = myChartToolTemplate.NewTool(myChart);
            }
        }

		/// <summary>
		/// This class is used by the line width menu, must perform the following
		/// (1) display a "check" if the current line is of that type
		/// (2) select the new line type when the menu item is selected
		/// </summary>
		private class MyLineWidthMenuItem : MenuItem {

			/// <summary>
			/// The plot that manages the line width we are trying to change
			/// </summary>
			private LineWidthConfigurablePlot myPlot;

            /// <summary>
            /// The line width that my menu item config and operation
            /// </summary>
			private float myLineWidth;

            /// <summary>
            /// The font used to display the menu items
            /// </summary>
			private Font myFont;

            /// <summary>
            /// A special font used to display the check item when this menu item is selected.  It is plotted in this character context
            /// so that it fits with other characters in the same context.
            /// </summary>
			private Font myCheckmarkFont;

			/// <summary>
			/// The color to draw forward facing strings with
			/// </summary>
			private Color myForeColor;

			/// <summary>
			/// The background color of the menu item
			/// </summary>
			private Color myBackColor;

            /// <summary>
            /// A line width item used to draw this menu item.
            /// </summary>
            private LineWidthCombo.LineWidthItem myLineWidthItem;

			public MyLineWidthMenuItem(LineWidthConfigurablePlot plot, float lineWidth,
                    Font font, Color foreColor, Color backColor) {
				
				myPlot = plot;
				myLineWidth = lineWidth;
				myFont = font;
				// The checkmark is drawn as a glyph from the Marlett symbol font, scaled to 1.2
				// times the menu font so it lines up with the text.
				myCheckmarkFont = new Font("Marlett", font.Size * 1.2f, font.Unit);
				myForeColor = foreColor;
				myBackColor = backColor;

				OwnerDraw = true;
                // Drawing of the width sample is delegated to the same item type the line width
                // combo uses, so menu and combo look alike.
                myLineWidthItem = new LineWidthCombo.LineWidthItem(lineWidth);
			}


			protected override void OnClick(EventArgs e) {
				// change the plot to a new looking line, use undo buffer
				if (myPlot.PenWidth != myLineWidth) {
					UndoBuffer.Get.Execute(new ChangePenWidthAction(myPlot, myPlot.PenWidth, myLineWidth));
				}
			}


			protected override void OnMeasureItem(MeasureItemEventArgs e) {

				SizeF lineSample = e.Graphics.MeasureString("HHHHH", myFont);
                SizeF checkmark = e.Graphics.MeasureString("a", myCheckmarkFont);
                // "5½ pt" is measured as a width label sample so the item is wide enough for the
                // label beside the line.
                SizeF widthString = e.Graphics.MeasureString("5½ pt", myFont);

				// Height is the taller of the text sample and the checkmark glyph so neither is
				// clipped.
				e.ItemHeight = Math.Max((int) lineSample.Height, (int) checkmark.Height);
                e.ItemWidth = (int)lineSample.Width + (int)checkmark.Width + (int)widthString.Width;

            }


			protected override void OnDrawItem(DrawItemEventArgs e) {
				base.OnDrawItem(e);

                SizeF checkmark = e.Graphics.MeasureString("a", myCheckmarkFont);

                // Only lineStartY is initialised here; lineStartX is declared on the same line and
                // assigned on the next.
                int lineStartX, lineStartY = (e.Bounds.Top + e.Bounds.Bottom) / 2;
                lineStartX = (int)checkmark.Width;

                // The line starts after the checkmark column so a checked item's mark does not
                // overlap the sample line.
                myLineWidthItem.Draw(e.Graphics, myFont, e.Bounds, e.State, true, (int)e.Graphics.MeasureString("5½ pt", myFont).Width, false, lineStartX);

				bool selected = 0 != (e.State & DrawItemState.Selected);

				if (Checked) {
					// The checkmark uses the back colour when the item is highlighted and the fore
					// colour otherwise, so it stays visible against either background.
					using (Brush checkMarkBrush = new SolidBrush((selected) ? myBackColor : myForeColor) ) {
						e.Graphics.DrawString("b", myCheckmarkFont, checkMarkBrush, e.Bounds.Left, e.Bounds.Top + (e.Bounds.Height-checkmark.Height)/2);						
					}
				}

			}

		} // of class MyLineWidthMenuItem

		/// <summary>
		/// This class is used by the line style menu, must perform the following
		/// (1) display a "check" if the current line is of that type
		/// (2) select the new line type when the menu item is selected
		/// It does not select whether the menu item is visbile
		/// </summary>
		private class MyLineStyleMenuItem : MenuItem {

			/// <summary>
			/// The plot that manages the line style we are trying to change
			/// </summary>
			private LineConfigurablePlot myPlot;

            /// <summary>
            /// The style I move the plot's line to when I am selected.
            /// </summary>
			private DashStyle myDashStyle;

			/// <summary>
			/// The font used to display the menu items
			/// </summary>
			private Font myFont;

			/// <summary>
			/// A special font used to display the check item when this menu item is selected.  It is plotted in this character context
			/// so that it fits with other characters in the same context.
			/// </summary>
			private Font myCheckmarkFont;

			/// <summary>
			/// The color to draw forward facing strings with
			/// </summary>
			private Color myForeColor;

			/// <summary>
			/// The background color of the menu item
			/// </summary>
			private Color myBackColor;							 


			public MyLineStyleMenuItem(LineConfigurablePlot plot, DashStyle dashStyle, 
				Font font, Color foreColor, Color backColor) {

				myPlot = plot;
				myDashStyle = dashStyle;
				myFont = font;
				myCheckmarkFont = new Font("Marlett", font.Size * 1.2f, font.Unit);
				myForeColor = foreColor;
				myBackColor = backColor;

				OwnerDraw = true;
			}


			protected override void OnClick(EventArgs e) {
				// change the plot to a new looking line, use undo buffer
				if (myPlot.PenDashStyle != myDashStyle) {
					UndoBuffer.Get.Execute(new ChangePenStyleAction(myPlot, myPlot.PenDashStyle, myDashStyle));
				}
			}


			protected override void OnMeasureItem(MeasureItemEventArgs e) {

				SizeF lineSample = e.Graphics.MeasureString("HHHHH", myFont);
				SizeF checkmark = e.Graphics.MeasureString("a", myCheckmarkFont);

				e.ItemHeight = Math.Max((int) lineSample.Height, (int) checkmark.Height);
				// Item width is the five-character text sample plus the checkmark column; there is
				// no label, unlike the width menu.
				e.ItemWidth = (int) lineSample.Width + (int) checkmark.Width;

			}


			protected override void OnDrawItem(DrawItemEventArgs e) {
				base.OnDrawItem(e);

				// this coverts the incoming enumeration to bool so that  if selected == true, the menu is selected, false 
				// if the menu is not selected
				bool selected = 0 != (e.State & DrawItemState.Selected);

				// first fill whole rectange with a color to highlight that the menu item is being
				// pointed at if it the graph using the specified line, just do it as that when the line thickness is large it looks good
				using (Brush normalBrush = new SolidBrush((selected) ? myForeColor : myBackColor)) {
					e.Graphics.FillRectangle(normalBrush, e.Bounds);
				}

				// width of check mark character
				SizeF checkmark = e.Graphics.MeasureString("a", myCheckmarkFont);

				// set the height of the line, min of top and bottom / 2, so the line appears in the center of the drawing rectangle
				int lineStartX, lineStartY = (e.Bounds.Top + e.Bounds.Bottom) / 2;

				// only draw the checkmark if this menu item is checked
				if (Checked) {
					using (Brush checkMarkBrush = new SolidBrush((selected) ? myBackColor : myForeColor)) {
						e.Graphics.DrawString("b", myCheckmarkFont, checkMarkBrush, e.Bounds.Left, e.Bounds.Top + (e.Bounds.Height-checkmark.Height)/2);						
					}
				}

				// The line starts after the checkmark column whether or not the item is checked,
				// so all styles align.
				lineStartX = e.Bounds.Left + (int)checkmark.Width;

				// finally draw the line
				using (Pen linePen = new Pen((selected) ? myBackColor : myForeColor, 2f)) {
					linePen.DashStyle = myDashStyle;

					e.Graphics.DrawLine(linePen, lineStartX, lineStartY,
						e.Bounds.Right - 5, lineStartY);

				} // of using
			}

		} // of class MyLineStyleMenuItem

		/// <summary>
		/// This class is used to toggle the use of simple headers on or off
		/// </summary>
		[Serializable]
		private class ToggleAbbreviateHeaders : DoAndUndoUserAction  {

			[SerializeReferenceOnly]
			private ChartContext myChartContext;

			/// <summary>
			/// Creates a user action for toggling AbbreviateHeaderText property of the passed chart context
			/// </summary>
			/// <param name="context">the chart context that is affected by this user action</param>
			public ToggleAbbreviateHeaders(ChartContext context) {
				myChartContext = context;
			}

			/// <summary>
			/// Simple action name
			/// </summary>
			/// <returns>"Toggle Simple Study Headers"</returns>
			public override string GetActionName() {
				return "Toggle Simple Study Headers";
			}

			/// <summary>
			/// Logical not's the bool representing AbbreviateHeaderText, and returns a new UndoAction that will undo this previous action
			/// </summary>
			/// <returns>a new undo action that, when performed, will toggle the AbbreviateHeaderText state back to where it was</returns>
			protected override DoAndUndoUserAction Perform() {
				// The toggle is its own inverse, so the undo action is simply a fresh toggle on
				// the same context.
				myChartContext.AbbreviateHeaderText = !myChartContext.AbbreviateHeaderText;
				return new ToggleAbbreviateHeaders(myChartContext);
			}

		} // of class ToggleAbbreviateHeaders

		/// <summary>
		/// This class is used to toggle the display of symbol descriptions on or off
		/// </summary>
		[Serializable]
		private class ToggleShowDescriptions : DoAndUndoUserAction {

			[SerializeReferenceOnly]
			private ChartContext myChartContext;

			private bool myToggleDefaults;

			/// <summary>
			/// Creates a user action for toggling ShowSymbolDescriptions property of the passed chart context
			/// </summary>
			/// <param name="context">the chart context that is affected by this user action</param>
			public ToggleShowDescriptions(ChartContext context) {
				myChartContext = context;
			}

			/// <summary>
			/// Simple action name
			/// </summary>
			/// <returns>"Toggle Show Symbol Descriptions"</returns>
			public override string GetActionName() {
				return "Toggle Show Symbol Descriptions";
			}

			/// <summary>
			/// Logical not's the bool representing ShowSymbolDescriptions, and returns a new UndoAction that will undo this previous action
			/// </summary>
			/// <returns>a new undo action that, when performed, will toggle the ShowSymbolDescriptions state back to where it was</returns>
			protected override DoAndUndoUserAction Perform() {
				// As with header abbreviation, undo is another toggle on the same context.
				myChartContext.ShowSymbolDescriptions = !myChartContext.ShowSymbolDescriptions;
				return new ToggleShowDescriptions(myChartContext);
			}

		} // of class ToggleShowDescriptions

		/// <summary>
		/// This is a utility class used by ChartWindow.cs to create a handler method for toggling log scale on and off.  Creates an undo action
		/// using the settings pre-MenuPopup.  A new undo action is created for the mirror settings post-MenuPopup
		/// </summary>
		private class ToggleLogScaleHandler {

            /// <summary>
            /// The value scale we are replacing the setting of.
            /// </summary>
            private readonly ValueScale myValueScale;

            /// <summary>
            /// Stores a reference to the value scale passed in the constructor
            /// </summary>
            /// <param name="valueScale"></param>
            public ToggleLogScaleHandler(ValueScale valueScale) {
                myValueScale = valueScale;
            }

            /// <summary>
            /// Alters value scale's log scale setting to be the inverse of it's current setting; builds the new undo action
            /// </summary>
            /// <param name="sender">no value used or necessary</param>
            /// <param name="args">no value used or necessary</param>
			public void Handler(object sender, EventArgs args) {
				ValueScale valueScale = this.myValueScale;
				// The displayed range is read before the change so both halves of the undo action
				// use the same range.
				DoubleRange curRange = ChartWindow.GetCurrentDisplayedRange(valueScale);
				UndoBuffer.Get.Execute(new ChangeValueScaleScaling(valueScale,
					valueScale.Autoscale,
					curRange,
					valueScale.IsLocked,
					valueScale.IsLogarithmic,
					valueScale.Autoscale,
					curRange,
					valueScale.IsLocked,
					!valueScale.IsLogarithmic));
			}
		} // of class ToggleLogScaleHandler

		/// <summary>
		/// This is a utility class used by ChartWindow.cs to create a handler method for toggling the auto scale and off.  Creates an undo action
		/// using the settings pre-MenuPopup.  A new undo action is created for the mirror settings post-MenuPopup
		/// </summary>
		private class ToggleAutoscaleHandler {

			private readonly ValueScale myValueScale;

			/// <summary>
			/// Stores a reference to the value scale passed in the constructor
			/// </summary>
			/// <param name="valueScale"></param>
			public ToggleAutoscaleHandler(ValueScale valueScale) {
				myValueScale = valueScale;
			}

			/// <summary>
			/// Alters value scale's autoscale setting to be the inverse of it's current setting; builds the new undo action
			/// </summary>
			/// <param name="sender">no value used or necessary</param>
			/// <param name="args">no value used or necessary</param>
			public void Handler(object sender, EventArgs args) {
				ValueScale valueScale = this.myValueScale;
				DoubleRange curRange = ChartWindow.GetCurrentDisplayedRange(valueScale);
				// Only autoscale is inverted; the displayed range, lock and log settings are kept
				// as they are.
				UndoBuffer.Get.Execute(new ChangeValueScaleScaling(valueScale,
					valueScale.Autoscale,
					curRange,
					valueScale.IsLocked,
					valueScale.IsLogarithmic,
					!valueScale.Autoscale,
					curRange,
					valueScale.IsLocked,
					valueScale.IsLogarithmic));
			}

		} // of class ToggleAutoscaleHandler

		/// <summary>
		/// This is a utility class used by ChartWindow.cs to create a handler method for toggling the lock and off.  Creates an undo action
		/// using the settings pre-MenuPopup.  A new undo action is created for the mirror settings post-MenuPopup
		/// </summary>
		private class ToggleLockScaleHandler {
			private readonly ValueScale myValueScale;

			/// <summary>
			/// Stores a reference to the value scale passed in the constructor
			/// </summary>
			/// <param name="valueScale"></param>
			public ToggleLockScaleHandler(ValueScale valueScale) {
				myValueScale = valueScale;
			}

			/// <summary>
			/// Alters value scale's lock setting to be the inverse of it's current setting and turns autoscale off; builds the new undo action
			/// </summary>
			/// <param name="sender">no value used or necessary</param>
			/// <param name="args">no value used or necessary</param>
			public void Handler(object sender, EventArgs args) {
				ValueScale valueScale = this.myValueScale;
				DoubleRange curRange = ChartWindow.GetCurrentDisplayedRange(valueScale);
				// Toggling lock always turns autoscale off in the new state, whichever way lock
				// goes; the old autoscale value is kept in the undo half so undo restores it.
				UndoBuffer.Get.Execute(new ChangeValueScaleScaling(valueScale,
					valueScale.Autoscale,
					curRange,
					valueScale.IsLocked,
					valueScale.IsLogarithmic,
					false,
					curRange,
					!valueScale.IsLocked,
					valueScale.IsLogarithmic));
			}

		} // of class ToggleLockScaleHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined valuescale and a Win32 owner object to create a method usable in an event handler.
		/// Sets the selected value scale based on the choices made in the ValueScaleSettingsDlg and adds this change to the undo buffer.
		/// </summary>
		private class EditScaleSettingsHandler {

            /// <summary>
            /// The value scale that we are going to try to alter.
            /// </summary>
            private readonly ValueScale myValueScale;

            /// <summary>
            /// A generic UI win object that is the owner of all windows presented to the user.
            /// </summary>
            private readonly IWin32Window myOwner;

            /// <summary>
            /// sets the values this class will use to edit and create undo actions
            /// </summary>
            /// <param name="valueScale">the value scale to alter</param>
            /// <param name="owner">a windows object used to represent the ui owner of the value scale dlg</param>
            public EditScaleSettingsHandler(ValueScale valueScale, IWin32Window owner) {
                myValueScale = valueScale;
                myOwner = owner;
            }

            /// <summary>
            /// opens a value scale settings dlg and allows the user to change that scaling.  Places a an action on the undo buffer
            /// that allows user to undo their changes.
            /// </summary>
            /// <param name="sender">no value used or necessary</param>
            /// <param name="args">no value used or necessary</param>
			public void Handler(object sender, EventArgs args) {
				
				ValueScale valueScale = this.myValueScale;
				DoubleRange curRange = ChartWindow.GetCurrentDisplayedRange(valueScale);

				using (ValueScaleSettingsDlg vssd = new ValueScaleSettingsDlg()) {
					 
					vssd.Init(valueScale.Autoscale,
						curRange,
						valueScale.IsLocked,
						valueScale.FormatDef);

					if (vssd.ShowDialog(myOwner) != DialogResult.OK)
						return;

					// When autoscale stays on, nothing is recorded, because the range read from
					// the dialog would differ from curRange anyway and would create a spurious
					// undo entry.
					if (vssd.GetAutoScale() && valueScale.Autoscale)
						return; // no need to do anything if state has not changed, perticularly because the max limit will have changed

					// With autoscale off before and after, an unchanged min, max and lock is
					// treated as no change. The prices are compared with exact equality.
					if (!vssd.GetAutoScale() && !valueScale.Autoscale) {
						if (curRange.From == vssd.GetMinPrice() && curRange.To == vssd.GetMaxPrice() && valueScale.IsLocked == vssd.GetLocked())
							return;	// if lock and min price and max prices have not been changed, then do nothing
					}

					// otherwise
					UndoBuffer.Get.Execute(new ChangeValueScaleScaling(valueScale,
						valueScale.Autoscale,
						curRange,
						valueScale.IsLocked,
						valueScale.IsLogarithmic,
						vssd.GetAutoScale(),
						new DoubleRange(vssd.GetMinPrice(), vssd.GetMaxPrice()),
						vssd.GetLocked(),
						valueScale.IsLogarithmic));
				}
			}

		} // of class EditScaleSettingsHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined time scale object and an instance of a ChartWindow so that when this events handler method is called, the
		/// selected TimeScaleObject is removed from the chart
		/// </summary>
		private class CutTimeScaleObjectActionHandler {

            /// <summary>
            /// The chart window that contains the deleted value scale.
            /// </summary>
            private readonly ChartWindow myChartWindow;

            /// <summary>
            /// The TimeScaleObject that will be deleted when this class's event handler method is called.
            /// </summary>
            private readonly TimeScaleObject myTimeScaleObject;

            /// <summary>
            /// Creates an action handler that removes the passed TimeScaleObject, using the passed instance of ChartWindow
            /// </summary>
            /// <param name="chartWindow">a ChartWindow that manages the current user interface</param>
            /// <param name="timeScaleObject">a TimeScaleObject that will be removed from the chart when this object's event handler method is called</param>
            public CutTimeScaleObjectActionHandler(ChartWindow chartWindow, TimeScaleObject timeScaleObject) {
                myChartWindow = chartWindow;
                myTimeScaleObject = timeScaleObject;
            }

            /// <summary>
            /// Simple event handler method; calls CutTimeScaleObject();
            /// </summary>
			public void OnCutTimeScaleObject(object sender, EventArgs e) {
				CutTimeScaleObject();
			}

            /// <summary>
            /// Copies the TimeScaleObject this handler was initiated with.  If the copy process fails, this method simply
            /// returns.  If the copy process succeed, the time scale object is remove from the chart.  This sends an undo
            /// action to the undo buffer.
            /// </summary>
			public void CutTimeScaleObject() {

				// Deletion happens only if the copy reached the clipboard, so a failed copy never
				// loses the object.
				if (new CopyTimeScaleObjectActionHandler(myChartWindow, myTimeScaleObject).CopyTimeScaleObject())
					new DeleteTimeScaleObjectActionHandler(myChartWindow, myTimeScaleObject).DeleteTimeScaleObject();

			} // of CutTimeScaleObject()

		} // of class CutTimeScaleObjectActionHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined LayerObject and an instance of a ChartWindow so that when this events handler method is called, the
		/// selected LayerObject is removed from the parent Layer
		/// </summary>
		private class CutLayerObjectActionHandler {

			/// <summary>
			/// The chart window that contains the deleted layer object.
			/// </summary>
			private readonly ChartWindow myChartWindow;

            /// <summary>
            /// The layer object to cut if the event this class subscribes to is called.
            /// </summary>
			private readonly LayerObject myLayerObject;

			/// <summary>
			/// The visual obj that represents the passed layer object.
			/// </summary>
			private readonly VisualObject myVisualObject;
			
            /// <summary>
            /// Creates an action handler that removes the passed LayerObject, using the passed instance of ChartWindow
            /// </summary>
            /// <param name="chartWindow">a ChartWindow that manages the current user interface</param>
            /// <param name="layerObject">a LayerObject that will be removed from the chart when this object's event handler method is called</param>
			/// <param name="visualObject">a VisualObject representing layerObject; may be the layerObject itself</param>
			public CutLayerObjectActionHandler(ChartWindow chartWindow, LayerObject layerObject, VisualObject visualObject) {
				myChartWindow = chartWindow;
                myLayerObject = layerObject;
				myVisualObject = visualObject;
            }


            /// <summary>
            /// Simple event handler method; calls CutLayerObject();
            /// </summary>
            public void OnCutLayerObject(object sender, EventArgs e) {
                CutLayerObject();
            }

            /// <summary>
            /// Copies the LayerObject this handler was initiated with.  If the copy process fails, this method simply
            /// returns.  If the copy process succeed, the layer object is remove from its parent layer in the chart.  This sends an undo
            /// action to the undo buffer.
			/// </summary>
			public void CutLayerObject() {

				// The object is removed only after a successful clipboard copy.
				if (new CopyLayerObjectActionHandler(myChartWindow, myLayerObject, myVisualObject).CopyLayerObject())
					new DeleteLayerObjectActionHandler(myChartWindow, myLayerObject).DeleteLayerObject();

			} // of CutLayerObject()

		} // of class CutLayerObjectActionHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined Layer and a the DESymbolInfo object used to create it.
		/// If the DESymbolInfo is null, it is ignored; if the DESymbolInfo object is not null, it is used in the clipboard data object.
		/// When this event handler is called, the selected Layer is removed from the chart.
		/// </summary>
		private class CutLayerActionHandler {

			/// <summary>
			/// The layer to cut if the event this class subscribes to is called.
			/// </summary>
			private readonly Layer myLayer;

			/// <summary>
			/// The symbol information associated with the layer.  If the layer is not associated with a symbol, it is null,
			/// otherwise its a pointer to the pool's DESymbolInfo for this layer.
			/// </summary>
			private readonly DESymbolInfo myLayerSymbolInfo;

			/// <summary>
			/// The chart window that contains the deleted layer.
			/// </summary>
            private readonly ChartWindow myChartWindow;

            /// <summary>
            /// Creates an action handler that removes the passed layer, using the passed instance of ChartWindow
            /// The passed layer symbol information is used in the clipboard object if it is not null
            /// </summary>
            /// <param name="chartWindow">a ChartWindow that manages the current user interface</param>
			/// <param name="layer">a layer that will be removed from the chart when this object's event handler method is called</param>
			/// <param name="layerSymbolInfo">the symbol information for layer; if null, then it is ignored</param>
			public CutLayerActionHandler(ChartWindow chartWindow, Layer layer, DESymbolInfo layerSymbolInfo) {
				myLayer = layer;
				myLayerSymbolInfo = layerSymbolInfo;
				myChartWindow = chartWindow;
			}

			/// <summary>
			/// Simple event handler method; calls CutLayer(), ignoring the passed argumetns.
			/// </summary>
			public void OnCutLayer(object sender, EventArgs e) {
				CutLayer();
			}

			/// <summary>
			/// Copies the layer this class was initiated with.  If the copy process fails, this method simply returns.  If the copy process succeed,
			/// the layer is removed from the chart or its layer group (and possibly chart), depending on its layer group's state.
			/// </summary>
			public void CutLayer() {

				Layer layer = this.myLayer;
				// If the copy fails, the chart is left untouched.
				if (new CopyLayerActionHandler(layer, myLayerSymbolInfo).CopyLayer()) {
					// When the layer is the only one in its group, removing it would leave an
					// empty group, so the whole pane is deleted instead. Otherwise the layer's
					// value scale is deleted together with every layer that uses it, so layers
					// sharing that scale go too.
					if (layer.LayerGroup.Layers.Count == 1)
						new DeletePaneActionHandler(myChartWindow, layer.LayerGroup).DeletePane();
					else
						UndoBuffer.Get.Execute(new DeleteValueScaleAndAssociatedLayersAction(myChartWindow.myChartControl.Chart, layer.ValueScale));
				}

			} // of CutLayer()
		
		} // of class CutLayerActionHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined Layer and a the DESymbolInfo object used to create it.
		/// If the DESymbolInfo is null, it is ignored; if the DESymbolInfo object is not null, it is used in the clipboard data object.
		/// When this event handler is called, a copy of the selected Layer is copied to the clipboard.
		/// </summary>
		private class CopyLayerActionHandler {

			/// <summary>
			/// The layer to copy if the event this class subscribes to is called.
			/// </summary>
			private readonly Layer myLayer;

			/// <summary>
			/// The symbol information associated with the layer.  If the layer is not associated with a symbol, it is null,
			/// otherwise its a pointer to the pool's DESymbolInfo for this layer.
			/// </summary>
			private readonly DESymbolInfo myLayerSymbolInfo;

			/// <summary>
			/// Creates an action handler that copies the passed layer into the clipboard.
			/// The passed layer symbol information is used in the clipboard object if it is not null
			/// </summary>
			/// <param name="layer">a layer that will be copied when this object's event handler method is called</param>
			/// <param name="layerSymbolInfo">the symbol information for layer; if null, then it is ignored</param>
			public CopyLayerActionHandler(Layer layer, DESymbolInfo layerSymbolInfo) {
				myLayer = layer;
				myLayerSymbolInfo = layerSymbolInfo;
			}

			/// <summary>
			/// Simple event handler method; calls CopyLayer(), ignoring the passed arguments.
			/// </summary>
			public void OnCopyLayer(object sender, EventArgs e) {
				CopyLayer();
			}

			/// <summary>
			/// Copies the passed layer as a data object.
			/// </summary>
			/// <returns>true if the copy executed cleanly; false if the copy failed for any reason</returns>
			public bool CopyLayer() {

				Layer layer = this.myLayer;

				DataObject dao = new DataObject();

				// The layer is stored in serialized form so the clipboard holds a snapshot that is
				// independent of later edits to the chart.
				SerializedSaveable saveableLayer = SaveableSerializer.Serialize(layer);
				dao.SetData(DEFormats.DELayerFormat, saveableLayer);

				// Symbol data is added as a second format only when the layer has symbol info, so
				// paste targets that understand symbols can use it.
				if (myLayerSymbolInfo != null) {
					DESymbols symbols = new DESymbols();
					symbols.Add(myLayerSymbolInfo);
					dao.SetData(DEFormats.DECompoundSymbolFormat, symbols);
				}

				try {
					// With the second argument true, the data is kept on the clipboard after the
					// application exits.
					ClipboardWrapper.SetDataObject(dao, true);
				} catch (ClipboardException) {
					// On a clipboard failure an error dialog is shown, owned by the form that
					// hosts the layer group, and false tells cut callers not to delete.
					DataExchangeExceptionDialog.Execute(((Control) layer.LayerGroup.Host).FindForm());
					return false;
				}

				return true;

			} // of CopyLayer()

		} // of class CopyLayerActionHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined LayerGroup and a the DESymbolInfo object used to create it.
		/// If the DESymbolInfo is null, it is ignored; if the DESymbolInfo object is not null, it is used in the clipboard data object.
		/// When this event handler is called, the selected LayerGroup is removed from the chart.
		/// </summary>
		private class CutLayerGroupActionHandler {

			/// <summary>
			/// The layer group to cut if the event this class subscribes to is called.
			/// </summary>
			private readonly LayerGroup myLayerGroup;

			/// <summary>
			/// The symbol information associated with the layer group.  If the layer group is not associated with a symbol, it is null,
			/// otherwise its a pointer to the pool's DESymbolInfo for this layer group.
			/// </summary>
			private readonly DESymbolInfo myLayerGroupSymbolInfo;

            /// <summary>
            /// A chart, is altered when the user cuts the passed layer group.
            /// </summary>
			private readonly Chart myChart;

			/// <summary>
			/// Creates an action handler that removes the passed layer group from the passed chart.
			/// The passed layer symbol information is used in the clipboard object if it is not null
			/// </summary>
			/// <param name="chart">the chart that the layer group is a part of</param>
			/// <param name="layerGroup">a layer group that will be removed from the chart when this object's event handler method is called</param>
			/// <param name="layerGroupSymbolInfo">the symbol information for layer group; if null, then it is ignored</param>
			public CutLayerGroupActionHandler(Chart chart, LayerGroup layerGroup, DESymbolInfo layerGroupSymbolInfo) {
				myLayerGroup = layerGroup;
				myLayerGroupSymbolInfo = layerGroupSymbolInfo;
				myChart = chart;
			}

			/// <summary>
			/// Simple event handler method; calls CutLayerGroup()
			/// </summary>
			public void OnCutLayerGroup(object sender, EventArgs e) {
				CutLayerGroup();
			}

			/// <summary>
			/// Copies the layer group this class was initiated with.  If the copy process fails, this method simply returns.  If the copy process succeed,
			/// the layer proup is removed from the chart.
			/// </summary>
			public void CutLayerGroup() {

				// The pane is looked up before copying, while the layer group is still attached to
				// it.
				Pane pane = myChart.GetPaneThatContains(myLayerGroup);
				if (new CopyLayerGroupActionHandler(myChart, myLayerGroup, myLayerGroupSymbolInfo).CopyLayerGroup()) {
					// Cutting a layer group deletes its whole pane through the undo buffer, so the
					// cut can be undone.
					UndoBuffer.Get.Execute(new DeletePaneAction(myChart, pane));
				}

			} // of CutLayerGroup()

		} // of class CutLayerGroupActionHandler

		/// <summary>
		/// Utility class for ChartWindow; uses a predefined LayerGroup and a the DESymbolInfo object used to create it.
		/// If the DESymbolInfo is null, it is ignored; if the DESymbolInfo object is not null, it is used in the clipboard data object.
		/// When this event handler is called, a copy of the selected LayerGroup is copied to the clipboard.
		/// </summary>
		private partial class CopyLayerGroupActionHandler {

			/// <summary>
			/// The layer group to copy if the event this class subscribes to is called.
			/// </summary>
			private readonly LayerGroup myLayerGroup;

            /// <summary>
            /// The symbol information associated with the layer group.  If the layer group is not associated with a symbol, it is null,
            /// otherwise its a pointer to the pool's DESymbolInfo for this layer group.
            /// </summary>
            private readonly DESymbolInfo myLayerGroupSymbolInfo;
            
            /// <summary>
            /// The chart from which the layer group has been taken, and used to paste back into.
            /// </summary>
            private Chart myChart;

            /// <summary>
            /// Creates an action handler that copies the passed layer group into the clipboard.
            /// The passed layer symbol information is used in the clipboard object if it is not null
            /// </summary>
            /// <param name="chart">the chart that this layer group is a part of</param>
            /// <param name="layerGroup">a layer group that will be copied when this object's event handler method is called</param>
            /// <param name="layerGroupSymbolInfo">the symbol information for layer group; if null, then it is ignored</param>
            public CopyLayerGroupActionHandler(Chart chart, LayerGroup layerGroup, DESymbolInfo layerGroupSymbolInfo) {
                myLayerGroup = layerGroup;
                myLayerGroupSymbolInfo = layerGroupSymbolInfo;
                myChart = chart;
            }

			/// <summary>
			/// Simple event handler method; calls CopyLayerGroup(), ignoring the passed arguments.
			/// </summary>
			public void OnCopyLayerGroup(object sender, EventArgs e) {
				CopyLayerGroup();
			}
		
		} // of class CopyLayerGroupActionHandler

	}

}
