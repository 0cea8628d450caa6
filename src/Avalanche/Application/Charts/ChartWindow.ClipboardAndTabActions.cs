using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using LorleZo;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.Expressions;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace Avalanche.Application.Charts
{
	/// <summary>
	/// The ChartWindow.
	/// </summary>
	public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, AddedToWorkspaceListener,
		ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver,
		ISymbolLinkClient
	{
		#region Class members

		/// <summary>
		/// Data supporting the copying of a LayerGroup to the clipboard in Avalanche format
		/// and in symbol format.
		/// </summary>
		private partial class CopyLayerGroupActionHandler
		{
			/// <summary>
			/// Copy the given LayerGroup to the clipboard in Avalanche format
			/// and in symbol format.  If the given LayerGroup does not have a symbol
			/// representation, then just the Avalanche format will be used.  This LayerGroup's
			/// associated Chart is copied in Avalanche format, but not in symbol format.
			/// </summary>
			/// <returns>True if the attempt succeeded.</returns>
			public bool CopyLayerGroup()
			{
				try
				{
					Pane chartPane = myChart.GetPaneThatContains(myLayerGroup);
					SerializedSaveable serializedChartPane = SaveableSerializer.Serialize(chartPane);

					DataObject dataObject = new DataObject();
					dataObject.SetData(DEFormats.DEPaneFormat, serializedChartPane);
					ClipboardWrapper.SetDataObject(dataObject, true);

					// The compound-symbol format is added only when the group has symbol info; the
					// pane format is always present.
					if (myLayerGroupSymbolInfo != null)
					{
						DESymbols desymbols = new DESymbols();
						desymbols.Add(myLayerGroupSymbolInfo);
						dataObject.SetData(DEFormats.DECompoundSymbolFormat, desymbols);
					}

					ClipboardWrapper.SetDataObject(dataObject, true);
					return true;
				}
				catch (ClipboardException)
				{
					DataExchangeExceptionDialog.Execute(myLayerGroup.Host.FindForm());
					return false;
				}
			}
		}

		/// <summary>
		/// Data associated with the copying of a TimeScaleObject to the clipboard.
		/// </summary>
		class CopyTimeScaleObjectActionHandler
		{
			readonly TimeScaleObject myTimeScaleObject;
			readonly ChartWindow myChartWindow;


			/// <summary>
			/// Instantiate a CopyTimeScaleObjectActionHandler.
			/// </summary>
			/// <param name="chartWindow">The enclosing ChartWindow.</param>
			/// <param name="timeScaleObject">The TimeScaleObject to copy.</param>
			public CopyTimeScaleObjectActionHandler(ChartWindow chartWindow, TimeScaleObject timeScaleObject)
			{
				myTimeScaleObject = timeScaleObject;
				myChartWindow = chartWindow;
			}


			/// <summary>
			/// Copy the given TimeScaleObject to the clipboard in Avalanche format.
			/// </summary>
			public void OnCopyTimeScaleObject(object sender, EventArgs e)
			{
				CopyTimeScaleObject();
			}


			/// <summary>
			/// Copy this TimeScaleObject to the clipboard in Avalanche format.
			/// </summary>
			/// <returns>True if the attempt succeeded.</returns>
			public bool CopyTimeScaleObject()
			{
				DataObject dataObject = new DataObject();
				SaveableTimeScaleObject saveable = new SaveableTimeScaleObject(myTimeScaleObject);
				SerializedSaveable serializedLayerObject = SaveableSerializer.Serialize(saveable);
				String name = myTimeScaleObject.GetName();
				DETimeScaleObjectInfo timeScaleObjectInfo = new DETimeScaleObjectInfo(serializedLayerObject, name);
				dataObject.SetData(DEFormats.DETimeScaleObjectFormat, timeScaleObjectInfo);

				try
				{
					// Passing true asks Windows Forms to keep the data on the clipboard after the
					// application exits.
					ClipboardWrapper.SetDataObject(dataObject, true);
					return true;
				}
				catch (ClipboardException)
				{
					DataExchangeExceptionDialog.Execute(myChartWindow);
					return false;
				}
			}
		}

		/// <summary>
		/// Data supporting copying a single LayerObject to the clipboard.
		/// </summary>
		class CopyLayerObjectActionHandler
		{
			readonly LayerObject myLayerObject;
			readonly VisualObject myVisualObject;
			readonly ChartWindow myChartWindow;


			/// <summary>
			/// Instantiate a CopyLayerObjectActionHandler.
			/// </summary>
			/// <param name="chartWindow">The enclosing ChartWindow.</param>
			/// <param name="layerObject">The LayerObject to copy.</param>
			/// <param name="visualObject">The VisualObject associated with the LayerObject.</param>
			public CopyLayerObjectActionHandler(ChartWindow chartWindow, LayerObject layerObject,
				VisualObject visualObject)
			{
				myLayerObject = layerObject;
				myVisualObject = visualObject;
				myChartWindow = chartWindow;
			}


			/// <summary>
			/// Copy the given LayerObject to the clipboard in Avalanche format.
			/// </summary>
			public void OnCopyLayerObject(object sender, EventArgs e)
			{
				CopyLayerObject();
			}


			/// <summary>
			/// Copy this LayerObject to the clipboard in Avalanche format.
			/// </summary>
			/// <returns>True if the attempt succeeded.</returns>
			public bool CopyLayerObject()
			{
				LayerObject layerObject = myLayerObject;
				DataObject dataObject = new DataObject();

				// The symbol and quote-row formats are added only when the object converts to a
				// symbol. The layer-object format is always added.
				DESymbolInfo deSymbolInfoToCopy =
					myChartWindow.ConvertLayerObjectToDESymbol(layerObject, myVisualObject);
				if (deSymbolInfoToCopy != null)
				{
					DESymbols deSymbolsToCopy = new DESymbols();
					deSymbolsToCopy.Add(deSymbolInfoToCopy);
					dataObject.SetData(DEFormats.DESymbolFormat, deSymbolsToCopy);

					DEQuoteRows deQuoteRows = new DEQuoteRows();
					deQuoteRows.Add(new DEQuoteRowInfo(deSymbolInfoToCopy.RecordExpression,
						layerObject is Symbol ? QuoteRowType.Symbol : QuoteRowType.TimeSeries));
					dataObject.SetData(DEFormats.DEQuoteRowFormat, deQuoteRows);
				}

				SaveableLayerObject saveable = new SaveableLayerObject(layerObject);
				SerializedSaveable serializedLayerObject = SaveableSerializer.Serialize(saveable);
				String name = layerObject.GetLongName();
				DELayerObjectInfo layerObjectInfo =
					new DELayerObjectInfo(serializedLayerObject, name, layerObject is ChartDataSourceProvider);
				dataObject.SetData(DEFormats.DELayerObjectFormat, layerObjectInfo);

				try
				{
					ClipboardWrapper.SetDataObject(dataObject, true);
					return true;
				}
				catch (ClipboardException)
				{
					DataExchangeExceptionDialog.Execute(myChartWindow);
					return false;
				}
			}
		}

		/// <summary>
		/// Data for the methods to respond to events related to a LayerObject.
		/// </summary>
		class LayerObjectHandler
		{
			readonly LayerObjectFunction myF;
			readonly LayerObject myLayerObject;


			/// <summary>
			/// Instantiate a LayerObjectHandler.
			/// </summary>
			/// <param name="f">Function to respond to.</param>
			/// <param name="layerObject">LayerObject associated with the event.</param>
			public LayerObjectHandler(LayerObjectFunction f, LayerObject layerObject)
			{
				myF = f;
				myLayerObject = layerObject;
			}


			/// <summary>
			/// Take a specified action at a specified LayerObject.
			/// </summary>
			public void Handler(object sender, EventArgs args)
			{
				// Binds one LayerObject to a delegate so a menu or event handler with the standard
				// signature can act on it.
				myF(myLayerObject);
			}
		}

		/// <summary>
		/// Handling adding an extra LayerObject supported in Avalanche format in the
		/// clipboard to existing Layers in this Pane.  At most one LayerObject can be added.  Many
		/// symbols can be added (after conversion to the Avalanche format).
		/// </summary>
		public class PasteLayerObjectToLayerActionHandler
		{
			readonly ChartWindow myChartWindow;
			readonly Layer myLayer;

			/// <summary>
			/// Instantiate a PasteLayerObjectToLayerActionHandler.
			/// </summary>
			/// <param name="chartWindow">The containing ChartWindow.</param>
			/// <param name="layer">Paste a Symbol or a TimeSeries to this Layer if it is in Avalanche
			/// format in the clipboard.</param>
			public PasteLayerObjectToLayerActionHandler(ChartWindow chartWindow, Layer layer)
			{
				myChartWindow = chartWindow;
				myLayer = layer;
			}


			/// <summary>
			/// Paste a symbol in the clipboard to this Layer in this Pane in this Chart.
			/// </summary>
			public void OnPasteLayerObjectToLayer(object sender, EventArgs e)
			{
				PasteLayerObjectToLayer();
			}


			/// <summary>
			/// Paste a symbol in the clipboard to this Layer in this Pane in this Chart.
			/// </summary>
			public void PasteLayerObjectToLayer()
			{
				Layer layer = myLayer;
				if (ClipboardSupport.IsLayerObjectInClipboard())
				{
					SerializedSaveable serializedObjs = ClipboardSupport.PackagedLayerObjectInClipboard();
					String name = ClipboardSupport.NameInClipboard();

					// A layer object in Avalanche format takes precedence over symbol names on the
					// clipboard.
					myChartWindow.myChartControl.Chart.ExecuteAction(
						new AddNewObjectToExistingLayerAction(layer, serializedObjs, name,
							myChartWindow.myKit, myChartWindow.myChartControl.Chart.TimeSeriesProperties),
						layer.ValueScale);
				}
				else if (ClipboardSupport.AreSymbolNamesInClipboard())
				{
					DESymbols symbols = ClipboardSupport.SymbolNamesInClipboard();
					String actionName = "";
					// Every successful add is grouped into one composite undo step, so a single
					// undo removes all the symbols pasted together.
					UndoBuffer.Get.BeginCompositeAction("");
					SymbolCreationErrorDialog errorDialog = null; // created lazily

					// nSymbols starts at the clipboard count and drops by one for each expression
					// that fails. With 3 symbols and 1 failure it becomes 2.
					int nSymbols = symbols.Count;
					foreach (DESymbolInfo desi in symbols)
					{
						String expr = desi.ChartExpression;
						try
						{
							SerializedSaveable packagedObjects = myChartWindow.CreateAndPackageLayerObjectFromExpression(expr,
								layer.LayerGroup.GetGoodObjectColorWithAlternate(), ChartsTemplate.GetPlotStyleDefaults());

							UserAction add = new AddNewObjectToExistingLayerAction(layer, packagedObjects, expr,
								myChartWindow.myKit, myChartWindow.myChartControl.Chart.TimeSeriesProperties);
							myChartWindow.myChartControl.Chart.ExecuteAction(add, layer.ValueScale);
							actionName = add.GetActionName();
						}
						catch (ExpressionException ee)
						{
							if (errorDialog == null)
							{
								errorDialog = new SymbolCreationErrorDialog();
							}
							errorDialog.AddExpressionException(ee, expr);
							// A failed expression is recorded and skipped; the remaining symbols
							// are still added.
							nSymbols--;
						}
					}
					// The error dialog is shown once, after every symbol has been tried, so all
					// failures are listed together.
					if (errorDialog != null)
					{
						errorDialog.ShowDialog(myChartWindow);
						errorDialog.Dispose();
					}
					// With two or more successes the composite gets a count-based name. With
					// exactly one it keeps that add's own name. With none it stays empty.
					if (nSymbols > 1)
					{
						actionName = "Add " + nSymbols + " symbols to the Chart";
					}
					UndoBuffer.Get.EndCompositeAction(actionName);
				}
				else
				{
					Param.Check(false); // shouldn't be here
				}
			}
		}

		/// <summary>
		/// Data for the methods to respond to events related to a LayerGroup.
		/// </summary>
		class LayerGroupEventHandler
		{
			readonly LayerGroup myLayerGroup;
			readonly LayerGroupFunction myF;


			/// <summary>
			/// Instantiate a LayerGroupEventHandler.
			/// </summary>
			/// <param name="f">Function to respond to.</param>
			/// <param name="layerGroup">LayerGroup associated with the event.</param>
			public LayerGroupEventHandler(LayerGroupFunction f, LayerGroup layerGroup)
			{
				myF = f;
				myLayerGroup = layerGroup;
			}


			/// <summary>
			/// Take a specified action at a specified LayerGroup.
			/// </summary>
			public void Handler(object sender, EventArgs args)
			{
				// Binds one LayerGroup to a delegate so a handler with the standard event
				// signature can act on it.
				myF(myLayerGroup);
			}
		}

		/// <summary>
		/// Delete a TimeScaleObject.
		/// </summary>
		class DeleteTimeScaleObjectActionHandler
		{
			readonly TimeScaleObject myTimeScaleObject;
			readonly ChartWindow myChartWindow;


			/// <summary>
			/// Instantiate a DeleteTimeScaleObjectActionHandler.
			/// </summary>
			/// <param name="chartWindow">The enclosing ChartWindow.</param>
			/// <param name="timeScaleObject">TimeScaleObject to delete.</param>
			public DeleteTimeScaleObjectActionHandler(ChartWindow chartWindow, TimeScaleObject timeScaleObject)
			{
				myTimeScaleObject = timeScaleObject;
				myChartWindow = chartWindow;
			}


			/// <summary>
			/// Delete this TimeScaleObject from the associated TimeScale.
			/// </summary>
			public void OnDeleteTimeScaleObject(object sender, EventArgs e)
			{
				DeleteTimeScaleObject();
			}


			/// <summary>
			/// Delete this TimeScaleObject from the associated TimeScale.
			/// </summary>
			public void DeleteTimeScaleObject()
			{
				// Executed through the undo buffer so the deletion can be undone.
				UndoBuffer.Get.
					Execute(new DeleteTimeScaleObjectAction(myTimeScaleObject));
			}
		}

		/// <summary>
		/// Delete a LayerObject from its Layer.
		/// </summary>
		class DeleteLayerObjectActionHandler
		{
			readonly LayerObject myLayerObject;
			readonly ChartWindow myChartWindow;


			/// <summary>
			/// Instantiate a DeleteLayerObjectActionHandler.
			/// </summary>
			/// <param name="chartWindow">The enclosing ChartWindow.</param>
			/// <param name="layerObject">The LayerObject to delete.</param>
			public DeleteLayerObjectActionHandler(ChartWindow chartWindow, LayerObject layerObject)
			{
				myLayerObject = layerObject;
				myChartWindow = chartWindow;
			}


			/// <summary>
			/// Delete this LayerObject from the associated Layer.
			/// </summary>
			public void OnDeleteLayerObject(object sender, EventArgs e)
			{
				DeleteLayerObject();
			}


			/// <summary>
			/// Delete this LayerObject from the associated Layer.
			/// </summary>
			public void DeleteLayerObject()
			{
				LayerObject layerObject = myLayerObject;
				Layer layer = layerObject.Layer;
				ChartDataSourceProvider[] cdsa = layer.GetChartDataSourceProviders();

				// Deleting the only data source of a layer removes more than the object. If the
				// layer group has one layer and the chart has other panes, the whole pane goes. If
				// the group has more layers, that layer and its value scale go. Otherwise, when
				// this is the last pane, only the object is removed, so the chart keeps at least
				// one pane.
				if (cdsa.Length == 1 && cdsa[0] == layerObject)
				{
					int nLayersInLayerGroup = layer.LayerGroup.Layers.Count;

					if (nLayersInLayerGroup == 1 && myChartWindow.myChartControl.Chart.Panes.Count > 1)
					{
						new DeletePaneActionHandler(myChartWindow, layer.LayerGroup).DeletePane();
						return;
					}
					if (nLayersInLayerGroup > 1)
					{
						new DeleteLayerActionHandler(myChartWindow, layer.ValueScale).DeleteLayer();
						return;
					}
					UndoBuffer.Get.Execute(new DeleteLayerObjectAction(layerObject));
					return;
				}
				UndoBuffer.Get.Execute(new DeleteLayerObjectAction(layerObject));
			}
		}

		/// <summary>
		/// Data and method to delete a LayerGroup.
		/// </summary>
		class DeletePaneActionHandler
		{
			readonly LayerGroup myLayerGroup;
			readonly ChartWindow myChartWindow;


			/// <summary>
			/// Instantiate a DeletePaneActionHandler.
			/// </summary>
			/// <param name="chartWindow">The enclosing chart window.</param>
			/// <param name="layerGroup">The LayerGroup to delete.</param>
			public DeletePaneActionHandler(ChartWindow chartWindow, LayerGroup layerGroup)
			{
				myLayerGroup = layerGroup;
				myChartWindow = chartWindow;
			}


			/// <summary>
			/// Delete this LayerGroup.
			/// </summary>
			public void DeletePane()
			{
				Chart chart = myChartWindow.myChartControl.Chart;
				// The pane is found from the layer group, and deleting it removes the whole pane
				// with its groups, as one undoable action.
				UndoBuffer.Get.Execute(new DeletePaneAction(chart, chart.GetPaneThatContains(myLayerGroup)));
			}


			/// <summary>
			/// Delete this LayerGroup.
			/// </summary>
			public void OnDeletePane(object sender, EventArgs e)
			{
				DeletePane();
			}
		}

		/// <summary>
		/// Delete a Layer.
		/// </summary>
		class DeleteLayerActionHandler
		{
			readonly ValueScale myValueScale;
			readonly ChartWindow myChartWindow;


			/// <summary>
			/// Instantiate a DeleteLayerActionHandler.
			/// </summary>
			/// <param name="chartWindow">Enclosing ChartWindow.</param>
			/// <param name="valueScale">The Layer to delete.</param>
			public DeleteLayerActionHandler(ChartWindow chartWindow, ValueScale valueScale)
			{
				myChartWindow = chartWindow;
				myValueScale = valueScale;
			}


			/// <summary>
			/// Delete this Layer.
			/// </summary>
			public void OnDeleteLayer(object sender, EventArgs e)
			{
				DeleteLayer();
			}


			/// <summary>
			/// Delete this Layer.
			/// </summary>
			public void DeleteLayer()
			{
				// Removes the value scale together with every layer associated with it, as one
				// undoable action.
				UndoBuffer.Get.Execute(new DeleteValueScaleAndAssociatedLayersAction(myChartWindow.myChartControl.Chart, myValueScale));
			}
		}

		[Serializable]
		public class ChangeAggregationAction : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private ChartWindow myChartWindow;
			private Aggregation myNewAg;
			private Aggregation myPrevAg;
			private string myActionName;

			public ChangeAggregationAction(ChartWindow chartWindow, Aggregation newAg, Aggregation prevAg, string actionName)
			{
				myChartWindow = chartWindow;
				myNewAg = newAg;
				myPrevAg = prevAg;
				myActionName = actionName;
			}

			protected override DoAndUndoUserAction Perform()
			{
				myChartWindow.myChartControl.Chart.SimpleTimeSeriesProperties.Aggregation = myNewAg;
				// The toolbar combo is updated here so undo and redo also show the active
				// aggregation.
				myChartWindow.myAggregationCombo.Text = myNewAg.ToString();
				ToolbarTextComboBox comboBox = myChartWindow.myAggregationCombo.CurrentTextComboBox;
				if (comboBox != null)
				{
					WindowsFormsUtils.SelectAllTextInCombo(comboBox);
				}
				myChartWindow.UpdateToolbarAndMenuEnablements();
				// Changing aggregation changes the bar count, so the time scale jumps to the
				// latest time and value scales are rescaled to the new data.
				myChartWindow.Chart.Chart.TimeScale.GoToLastTime();

				foreach (Pane pane in myChartWindow.Chart.Chart.Panes)
				{
					foreach (ValueScale valueScale in pane.ValueScales)
					{
						// Locked value scales keep their set range; only unlocked ones autoscale.
						if (!valueScale.IsLocked)
							valueScale.SetAutoscale();
					}
				}

				// The returned action is the inverse, with new and previous aggregation swapped.
				// The undo buffer performs it to undo, and its own inverse redoes, so both
				// aggregations must be set when it is constructed.
				return new ChartWindow.ChangeAggregationAction(myChartWindow, myPrevAg, myNewAg, myActionName);
			}

			public override string GetActionName()
			{
				return myActionName;
			}
		}

		[Serializable]
		public class ChangeTimeTemplateAction : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private ChartWindow myChartWindow;
			[SerializeReferenceOnly]
			private ChartDataSourceProvider myDataSourceProvider;
			private string myOldTimeTemplate;
			private string myNewTimeTemplate;
			private string myActionName;

			public ChangeTimeTemplateAction(ChartWindow chartWindow, ChartDataSourceProvider cdsp, string newTimeTemplate, string oldTimeTemplate, string actionName)
			{
				myChartWindow = chartWindow;
				myDataSourceProvider = cdsp;
				myNewTimeTemplate = newTimeTemplate;
				myOldTimeTemplate = oldTimeTemplate;
				myActionName = actionName;
			}

			protected override DoAndUndoUserAction Perform()
			{
				ChartDataSourceProxy cdsProxy = myDataSourceProvider.GetImbuedIdentity();
				ChartDataSource innerCDS = cdsProxy.GetInner();
				if (innerCDS is TimeTemplateUser)
				{
					TimeTemplateUser cds = innerCDS as TimeTemplateUser;
					cds.SetTimeTemplate(myNewTimeTemplate, myChartWindow.myKit, myChartWindow.myChartControl.Chart.TimeSeriesProperties);
				}
				// Both reference counts are decremented whether or not the inner source is a
				// TimeTemplateUser, so the counts stay balanced on every path.
				innerCDS.DecrementRefCount();
				cdsProxy.DecrementRefCount();

				// Returns the inverse with the old and new template names swapped, so undo
				// restores the previous time template on the same data source provider.
				return new ChartWindow.ChangeTimeTemplateAction(myChartWindow, myDataSourceProvider, myOldTimeTemplate, myNewTimeTemplate, myActionName);
			}

			public override string GetActionName()
			{
				return myActionName;
			}
		}

		private class ChangeMenuEventHandler
		{
			LayerObject myLayerObject;
			VoidFunctionLayerObject myFunction;

			public ChangeMenuEventHandler(LayerObject layerObject, VoidFunctionLayerObject f)
			{
				myLayerObject = layerObject;
				myFunction = f;
			}

			[SuppressMessage("Microsoft.Performance", "CA1801:ReviewUnusedParameters", MessageId = "args",
				Justification = "Not Used but this is method signature for delegate")]
			public void OnMenuOptionChosen(Object sender, EventArgs args)
			{
				myFunction(myLayerObject);
			}
		}

		private class ExistingLayerMenuEventHandler
		{
			VoidFunctionIntInt myFunction;
			int myPaneNumber;
			int myLayerNumber;

			public ExistingLayerMenuEventHandler(int paneNumber, int layerNumber, VoidFunctionIntInt f)
			{
				myPaneNumber = paneNumber;
				myLayerNumber = layerNumber;
				myFunction = f;
			}


			public void OnMenuOptionChosen(Object sender, EventArgs args)
			{
				// Calls the delegate with the pane and layer numbers stored when the menu item was
				// built.
				myFunction(myPaneNumber, myLayerNumber);
			}
		}

		private class OverlayMenuEventHandler
		{
			VoidFunctionInt myFunction;
			int myPaneNumber;

			public OverlayMenuEventHandler(int paneNumber, VoidFunctionInt f)
			{
				myPaneNumber = paneNumber;
				myFunction = f;
			}


			public void OnMenuOptionChosen(Object sender, EventArgs args)
			{
				myFunction(myPaneNumber);
			}
		}


		[Serializable]
		public class OnSetSymbolAndAggregation : AvalancheFormFactory.FormAction
		{
			private string mySymbol;
			private Aggregation myAggregation;

			public OnSetSymbolAndAggregation(string symbol, string aggregation)
			{
				mySymbol = symbol;
				// An aggregation string that does not parse falls back to Daily. The bare catch
				// handles any exception thrown by Parse.
				try { myAggregation = Aggregation.Parse(aggregation); }
				catch { myAggregation = Aggregation.Daily; }
			}
			public void Do(AvalancheForm form)
			{
				ChartWindow win = form as ChartWindow;
				// Does nothing if the form is not a ChartWindow or no symbol was given.
				if (win != null && mySymbol != null)
				{
					win.AddObjectWithAggregation(mySymbol, myAggregation);
				}
			}
		}

		[Serializable]
		public class ApplyPropertiesToWindow : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private ChartWindow myChartWindow;
			private ChartsProperties myOldcp;
			private ChartsProperties myNewcp;

			public ApplyPropertiesToWindow(ChartWindow window, ChartsProperties newcp)
			{
				myChartWindow = window;
				// The current properties are captured at construction and become the undo state.
				myOldcp = window.GetProperties();
				myNewcp = newcp;
			}

			public string GetActionName()
			{
				return "Change Chart Window Display Settings";
			}

			public UndoAction PerformUserAction()
			{
				// Returning null when ApplyProperties fails means no undo entry is recorded for
				// the attempt.
				if (myChartWindow.ApplyProperties(myNewcp))
				{
					return this;
				}
				return null;
			}

			public UserAction PerformUndoAction()
			{
				myChartWindow.ApplyProperties(myOldcp);
				return this;
			}
		}

		[Serializable]
		private class ReplaceSymbolInMultipleObjectsAction : DoAndUndoUserAction
		{
			[Serializable]
			private struct ReplacableSymbolDomObjectRef
			{
				[SerializeReferenceOnly]
				public ReplacableSymbolDomObject Obj;
			}

			private ReplacableSymbolDomObjectRef[] myObjects;
			private SymbolName[] myOldSymbols;
			private SymbolName[] myNewSymbols;
			[SerializeReferenceOnly]
			private ChartContext myContext;

			public ReplaceSymbolInMultipleObjectsAction(ReplacableSymbolDomObject[] objects, SymbolName[] oldSymbols, SymbolName[] newSymbols, ChartContext context)
			{
				myObjects = new ReplacableSymbolDomObjectRef[objects.Length];
				// Each object is wrapped in a struct so that SerializeReferenceOnly applies to
				// every element. The action then records references to the objects, not copies of
				// them.
				for (int i = 0; i < objects.Length; i++)
				{
					myObjects[i].Obj = objects[i];
				}

				myOldSymbols = oldSymbols;
				myNewSymbols = newSymbols;
				myContext = context;
			}

			protected override DoAndUndoUserAction Perform()
			{
				// The objects are unwrapped into a plain array because the inverse action's
				// constructor takes plain objects.
				ReplacableSymbolDomObject[] objs = new ReplacableSymbolDomObject[myObjects.Length];
				for (int i = 0; i < objs.Length; i++) { objs[i] = myObjects[i].Obj; }

				for (int i = 0; i < objs.Length; i++)
				{
					objs[i].SetSymbol(myNewSymbols[i], myContext.Kit, myContext.TimeSeriesProperties);
				}

				// The inverse swaps the old and new symbol arrays. myObjects, myOldSymbols and
				// myNewSymbols are indexed in parallel and must have the same length; a shorter
				// symbol array throws partway through and leaves earlier objects already changed.
				return new ReplaceSymbolInMultipleObjectsAction(objs, myNewSymbols, myOldSymbols, myContext);
			}

			public override string GetActionName()
			{
				return "Replace Symbol";
			}
		}

		[Serializable]
		private class UpdateSymbolTextBoxAction : DoAndUndoUserAction
		{
			[SerializeReferenceOnly]
			private ChartWindow myChartWindow;

			public UpdateSymbolTextBoxAction(ChartWindow chartWindow)
			{
				myChartWindow = chartWindow;
			}

			protected override DoAndUndoUserAction Perform()
			{
				myChartWindow.UpdateSymbolTextBox();
				return this;
			}

			public override string GetActionName()
			{
				// A null name keeps this step unnamed. Returning itself makes undo and redo both
				// refresh the symbol text box.
				return null;
			}
		}


		[Serializable]
		private class SelectTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private ChartWindow myForm;
			private int myPrevPageIndex;
			private int myNextPageIndex;

			public SelectTabPageAction(ChartWindow chartWindow, int prevPageIndex, int nextPageIndex)
			{
				myForm = chartWindow;
				myPrevPageIndex = prevPageIndex;
				myNextPageIndex = nextPageIndex;
			}

			public string GetActionName()
			{
				return "Change Selected Tab Page";
			}

			public UndoAction PerformUserAction()
			{
				// The selection is changed while myTabSelectionChangesSuspended is true, and the
				// flag is cleared afterwards. Redo selects next with prev as the previous page;
				// undo swaps them.
				myForm.myTabSelectionChangesSuspended = true;
				myForm.SelectTabPage(myNextPageIndex, myPrevPageIndex);
				myForm.myTabSelectionChangesSuspended = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myTabSelectionChangesSuspended = true;
				myForm.SelectTabPage(myPrevPageIndex, myNextPageIndex);
				myForm.myTabSelectionChangesSuspended = false;
				return this;
			}
		}

		[Serializable]
		public class RenameTabPageAction : UserAction, UndoAction
		{
			private string myOldName;
			private string myNewName;
			[SerializeReferenceOnly]
			private ChartWindow myForm;

			public RenameTabPageAction(ChartWindow form, string oldName, string newName)
			{
				myForm = form;
				myOldName = oldName;
				myNewName = newName;
			}

			public string GetActionName()
			{
				return "Rename Tab";
			}

			public UndoAction PerformUserAction()
			{
				myForm.myTabs.SelectedTab.Title = myNewName;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myTabs.SelectedTab.Title = myOldName;
				return this;
			}
		}

		[Serializable]
		public class CreateNewTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private ChartWindow myForm;
			private int myPrevTabIndex;
			private int myPrevPrevTabIndex;
			private int myIndex; // where to insert, or -1 if at the end
			private string myTitle; // title for new tab

			/// <summary>
			/// An index of -1 appends the tab at the end; a non-negative index inserts at that
			/// position using the given title.
			/// </summary>
			public CreateNewTabPageAction(ChartWindow form, int index = -1, string title = null)
			{
				myForm = form;
				myIndex = index;
				myTitle = title;
				// The selected index and the previously selected index are captured at
				// construction, before the new page exists, so that undo can return to the
				// selection that was active before the tab was added.
				myPrevTabIndex = myForm.myTabs.SelectedIndex;
				myPrevPrevTabIndex = myForm.myPrevSelectedTabIndex;
			}

			public string GetActionName()
			{
				return myIndex >= 0 ? "Insert New Tab" : "Add New Tab";
			}
			public UndoAction PerformUserAction()
			{
				// Window properties are read before the new page is added and reapplied after
				// selecting it, so the new tab shows the same display settings.
				ChartsProperties properties = myForm.GetProperties();

				// Add a new page
				ChartControl chartControl = new ChartControl();
				// The new chart shares the current chart's Kit. AppendNewPane gives it one empty
				// pane to start with.
				chartControl.Chart.Kit = myForm.myChartControl.Chart.Kit;
				chartControl.Dock = DockStyle.Fill;
				chartControl.Chart.AppendNewPane();

				if (myIndex >= 0)
				{
					myForm.CreateAndInsertPageWithChartControl(myTitle, chartControl, myIndex);
				}
				else
				{
					myForm.CreateAndAddPageWithChartControl(chartControl);
				}

				// Go to the new page
				bool selectionChangeSuspended = myForm.myTabSelectionChangesSuspended;
				myForm.myTabSelectionChangesSuspended = true;
				myForm.myTabs.SelectedIndex = myIndex >= 0 ? myIndex : myForm.myTabs.TabPages.Count - 1;
				myForm.SelectTabPage(myForm.myTabs.SelectedIndex, myPrevTabIndex);
				myForm.SetSelectionTool(chartControl);
				myForm.SetProperties(properties);
				myForm.myTabSelectionChangesSuspended = selectionChangeSuspended;

				return this;
			}

			public UserAction PerformUndoAction()
			{
				// Only an appended tab (myIndex < 0) rolls back the tab counter; inserting at a
				// position leaves it unchanged.
				if (myIndex < 0)
				{
					myForm.DecrNextTabCounter();
				}
				bool selectionChangeSuspended = myForm.myTabSelectionChangesSuspended;
				myForm.myTabSelectionChangesSuspended = true;
				myForm.myTabs.SelectedIndex = myPrevTabIndex;
				myForm.myPrevSelectedTabIndex = myPrevPrevTabIndex;

				// The control is fetched before its page is removed, because the page index no
				// longer refers to it afterwards. It is disposed only after the menu updates that
				// take its Chart have run.
				int pageIndex = myIndex >= 0 ? myIndex : myForm.myTabs.TabPages.Count - 1;
				ChartControl chartControlToDelete = ((ChartTabPage)(myForm.myTabs.TabPages[pageIndex])).ChartControl;
				myForm.myTabs.TabPages.RemoveAt(pageIndex);
				// The page is looked up through SelectedIndex after the removal, so it reflects
				// the tab that is active once the page is gone.
				ChartControl chartControlInUse = ((ChartTabPage)(myForm.myTabs.TabPages[myForm.myTabs.SelectedIndex])).ChartControl;
				chartControlInUse.Chart.IsActive = true;

				myForm.UpdateMenuEnablementsWhenTabChanged(chartControlToDelete.Chart, chartControlInUse.Chart);
				myForm.UpdateToolbarAndMenuEnablements(chartControlInUse.Chart);

				chartControlToDelete.Dispose();
				myForm.myTabSelectionChangesSuspended = selectionChangeSuspended;
				return this;
			}
		}

		[Serializable]
		public partial class DeleteTabPageAction : UserAction, UndoAction
		{
			private PackagedObjects myPackagedPage;
			private int myPageIndex;
			private string myPageTitle;
			private int myPrevPrevTabIndex;
			[SerializeReferenceOnly]
			private ChartWindow myForm;

			public DeleteTabPageAction(ChartWindow form, int pageIndex)
			{
				myForm = form;
				myPageIndex = pageIndex;
				// The previously selected tab index is captured at construction so that undoing
				// the delete can restore it.
				myPrevPrevTabIndex = myForm.myPrevSelectedTabIndex;
			}
		}
		#endregion
	}
}
