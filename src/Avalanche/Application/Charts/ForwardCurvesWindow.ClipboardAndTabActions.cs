/*
 * Turns chart context-menu clicks and tab commands into operations on a chart window. Small
 * handler classes capture a layer object, layer group, value scale, time scale object or
 * pane/layer numbers, and call a stored function or undo-buffer action when their menu item fires.
 * Copying puts a layer object on the clipboard in several data-exchange formats. The remaining
 * nested classes are undoable actions for window properties, symbol replacement, and tab page
 * selection, renaming, creation and deletion. The tab actions set the form's
 * myTabSelectionChangesSuspended flag while they change myTabs, then clear or restore it, so the
 * window's own tab-change handling does not run partway through.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Crownwood.Magic.Controls;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.DataExchange;
using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;
using DalleZo.Windows.Forms.Utility;
using Cursor=System.Windows.Forms.Cursor;

namespace Avalanche.Application.Charts
{
	public partial class ForwardCurvesWindow : AvalancheFormBase, EditMenuUpdater, ControlFix, DomObjectContainer, DomObject, ContextMenuOpener, Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer
	{
		/// <summary>
		/// Function type that LayerObjectHandler calls with its captured layer object.
		/// </summary>
		private delegate void LayerObjectFunction(LayerObject layerObject);
		internal delegate void VoidFunctionLayerObject(LayerObject layerObject);
		/// <summary>
		/// Function type that LayerGroupEventHandler calls with its captured layer group.
		/// </summary>
		private delegate void LayerGroupFunction(LayerGroup layerGroup);
		#region Context menu helper classes
		private partial class CopyLayerObjectActionHandler
		{
			private readonly LayerObject myLayerObject;
			private readonly VisualObject myVisualObject;
			private readonly ForwardCurvesWindow myForwardCurvesWindow;

			public CopyLayerObjectActionHandler(ForwardCurvesWindow ForwardCurvesWindow, LayerObject layerObject,VisualObject visualObject)
			{
				myLayerObject = layerObject;
				myVisualObject = visualObject;
				myForwardCurvesWindow = ForwardCurvesWindow;
			}
			public void OnCopyLayerObject(object sender,EventArgs e)
			{
				CopyLayerObject();
			}

			/// <summary>
			/// Builds one DataObject holding every format that applies. Symbol and quote-row data
			/// are added only when the window can convert the object to a symbol. The serialized
			/// layer object is always added. Returns true once the clipboard accepts the data. On a
			/// ClipboardException it shows the data-exchange error dialog and returns false.
			/// </summary>
			public bool CopyLayerObject()
			{
				LayerObject layerObject = myLayerObject;
				DataObject dataObject = new DataObject();
				DESymbolInfo symbol = myForwardCurvesWindow.ConvertLayerObjectToDESymbol(layerObject,myVisualObject);
				if(symbol != null)
				{
					DESymbols symbols = new DESymbols();
					symbols.Add(symbol);
					dataObject.SetData(DEFormats.DESymbolFormat,symbols);

					DEQuoteRows quoteRows = new DEQuoteRows();
					// A Symbol is offered as a quote row. Any other convertible layer object is
					// offered as a calendar row.
					quoteRows.Add(new DEQuoteRowInfo(symbol.RecordExpression,layerObject is Symbol? QuoteRowType.QuoteRow : QuoteRowType.CalendarRow));
					dataObject.SetData(DEFormats.DEQuoteRowFormat,quoteRows);
				}
			    // The long name and the ChartDataSourceProvider flag travel with the serialized
			    // object, so a paste target can label and classify it without deserializing it.
			    SerializedSaveable serializedLayerObject = SaveableSerializer.Serialize(new SaveableLayerObject(layerObject));
				DELayerObjectInfo layerObjectInfo =
                    new DELayerObjectInfo(serializedLayerObject, layerObject.GetLongName(), layerObject is ChartDataSourceProvider);
				dataObject.SetData(DEFormats.DELayerObjectFormat,layerObjectInfo);

				try
				{
					ClipboardWrapper.SetDataObject(dataObject,true);
					return true;
				}
				catch(ClipboardException)
				{
					DataExchangeExceptionDialog.Execute(myForwardCurvesWindow);
					return false;
				}
			}
		}

		/// <summary>
		/// Adapts a LayerObjectFunction to the EventHandler signature by binding the layer object
		/// when the menu is built. The sender and event arguments are ignored.
		/// </summary>
		private class LayerObjectHandler
		{
			private readonly LayerObjectFunction myF;
			private readonly LayerObject myLayerObject;

			public LayerObjectHandler(LayerObjectFunction f, LayerObject layerObject)
			{
				myF = f;
				myLayerObject = layerObject;
			}
			public void Handler(object sender, EventArgs args)
			{
				myF(myLayerObject);
			}
		}

		/// <summary>
		/// Same adapter as LayerObjectHandler, but for functions that act on a layer group.
		/// </summary>
		private class LayerGroupEventHandler
		{
			private readonly LayerGroupFunction myF;
			private readonly LayerGroup myLayerGroup;

			public LayerGroupEventHandler(LayerGroupFunction f, LayerGroup layerGroup)
			{
				myF = f;
				myLayerGroup = layerGroup;
			}
			public void Handler(object sender, EventArgs args)
			{
				myF(myLayerGroup);
			}
		}
		private class DeleteTimeScaleObjectActionHandler
		{
			private readonly TimeScaleObject myTimeScaleObject;
			private readonly ForwardCurvesWindow myForwardCurvesWindow;

			public DeleteTimeScaleObjectActionHandler(ForwardCurvesWindow ForwardCurvesWindow, TimeScaleObject timeScaleObject)
			{
				myTimeScaleObject = timeScaleObject;
				myForwardCurvesWindow = ForwardCurvesWindow;
			}
			public void OnDeleteTimeScaleObject(object sender, EventArgs e)
			{
				DeleteTimeScaleObject();
			}
			/// <summary>
			/// Deletes through the undo buffer, so the deletion can be undone.
			/// </summary>
			public void DeleteTimeScaleObject()
			{
				UndoBuffer.Get.Execute(new DeleteTimeScaleObjectAction(myTimeScaleObject));
			}
		}

		private class DeleteLayerObjectActionHandler
		{
			private readonly LayerObject myLayerObject;
			private readonly ForwardCurvesWindow myForwardCurvesWindow;

			public DeleteLayerObjectActionHandler(ForwardCurvesWindow ForwardCurvesWindow, LayerObject layerObject)
			{
				myLayerObject = layerObject;
				myForwardCurvesWindow = ForwardCurvesWindow;
			}
			public void OnDeleteLayerObject(object sender,EventArgs e)
			{
				DeleteLayerObject();
			}
			/// <summary>
			/// Chooses how much to delete. Example: if the object is the only data source provider
			/// in its layer, and its layer group has 1 layer while the chart has 2 panes, the whole
			/// pane goes. If the group has 3 layers, the layer's value scale and its associated
			/// layers go. With 1 layer and 1 pane, or when the layer has other providers, only the
			/// object is deleted.
			/// </summary>
			public void DeleteLayerObject()
			{
				LayerObject layerObject = myLayerObject;
				//Special Case: A layer contains one visual object
				//Now delete the last visual object. This will implicitly result
				//in the deletion of a layer, possible a ValueScale and maybe even a pane.
				Layer layer = layerObject.Layer;
				ChartDataSourceProvider[] cdsProviders = layer.GetChartDataSourceProviders();
				// Identity comparison: the single provider must be this exact object, not merely
				// an equal one.
				if(cdsProviders.Length == 1 && ReferenceEquals(cdsProviders[0],layerObject))
				{
					int numberOfLayers = layer.LayerGroup.Layers.Count;
					// A pane is removed only while another pane remains, so the chart keeps at
					// least one pane.
					if(numberOfLayers == 1 && myForwardCurvesWindow.myChartControl.Chart.Panes.Count > 1)
					{
						DeletePaneActionHandler deletePane = new DeletePaneActionHandler(myForwardCurvesWindow,layer.LayerGroup);
						deletePane.DeletePane();
					}
					else
						if(numberOfLayers > 1)
					{
						DeleteLayerActionHandler deleteLayer = new DeleteLayerActionHandler(myForwardCurvesWindow,layer.ValueScale);
						deleteLayer.DeleteLayer();
					}
						else
						DeleteLayerObjectInternal(layerObject);
				}
				else
					DeleteLayerObjectInternal(layerObject);
			}
			/// <summary>
			/// If the layer's generation settings produced this object, it is removed from a copy
			/// of those settings as well. The object deletion and the settings change run as one
			/// composite undo step, so undoing restores both together.
			/// </summary>
			private void DeleteLayerObjectInternal(LayerObject layerObject)
			{
				Layer layer = layerObject.Layer;
				if (layer.GenerationSettings != null && layer.GenerationSettings != null &&
					layer.GenerationSettings.IsGenerated(layerObject))
				{
					GenerationSettings oldSettings = layer.GenerationSettings;
					// Works on a copy so oldSettings stays unchanged and can be restored on undo.
					GenerationSettings newSettings = oldSettings.Copy();
					newSettings.Remove(layerObject);
					// Settings left with nothing to generate are replaced by null instead of being
					// kept empty.
					if (newSettings.IsEmpty())
					{
						newSettings = null;
					}
					UndoBuffer.Get.BeginCompositeAction("Delete object");
					UndoBuffer.Get.Execute(new DeleteLayerObjectAction(layerObject));
					UndoBuffer.Get.Execute(new ChangeGenerationSettings(myForwardCurvesWindow.Chart.Chart, layer, oldSettings, newSettings));
					UndoBuffer.Get.EndCompositeAction();
				}
				else
				{
					UndoBuffer.Get.Execute(new DeleteLayerObjectAction(layerObject));
				}
			}
		}
		private class DeletePaneActionHandler
		{
			private readonly LayerGroup myLayerGroup;
			private readonly ForwardCurvesWindow myForwardCurvesWindow;
			public DeletePaneActionHandler(ForwardCurvesWindow ForwardCurvesWindow, LayerGroup layerGroup)
			{
				myLayerGroup = layerGroup;
				myForwardCurvesWindow = ForwardCurvesWindow;
			}
		
			/// <summary>
			/// Finds the pane that holds the captured layer group and deletes that pane as an
			/// undoable action.
			/// </summary>
			public void DeletePane()
			{
				Chart chart = myForwardCurvesWindow.myChartControl.Chart;
				UndoBuffer.Get.Execute(new DeletePaneAction(chart, chart.GetPaneThatContains(myLayerGroup)));
			}
			public void OnDeletePane(object sender,EventArgs e)
			{
				DeletePane();
			}
		}
		private class DeleteLayerActionHandler
		{
			private readonly ValueScale myValueScale;
			private readonly ForwardCurvesWindow myForwardCurvesWindow;
			public DeleteLayerActionHandler(ForwardCurvesWindow ForwardCurvesWindow, ValueScale valueScale)
			{
				myForwardCurvesWindow = ForwardCurvesWindow;
				myValueScale = valueScale;
			}
			public void OnDeleteLayer(object sender,EventArgs e)
			{
				DeleteLayer();
			}
			public void DeleteLayer()
			{
				// Removes the value scale together with all layers tied to it in one undoable
				// action.
				UndoBuffer.Get.Execute(new DeleteValueScaleAndAssociatedLayersAction(myForwardCurvesWindow.myChartControl.Chart, myValueScale));
			}
		}

		/// <summary>
		/// Binds a layer object to a VoidFunctionLayerObject so a menu option can apply the
		/// function to it.
		/// </summary>
		private class ChangeMenuEventHandler
		{
			private LayerObject myLayerObject;    
			private VoidFunctionLayerObject myFunction;
    
			public ChangeMenuEventHandler(LayerObject layerObject, VoidFunctionLayerObject f)
			{
				myLayerObject = layerObject;
				myFunction = f;
			}
			public void OnMenuOptionChosen(object sender, EventArgs args)
			{
				myFunction(myLayerObject);
			}
		}
		/// <summary>
		/// Binds a pane number and a layer number so a menu option can target an existing layer.
		/// </summary>
		private class ExistingLayerMenuEventHandler
		{
			private VoidFunctionIntInt myFunction;
			private int myPaneNumber;
			private int myLayerNumber;
    
			public ExistingLayerMenuEventHandler(int paneNumber, int layerNumber, VoidFunctionIntInt f)
			{
				myPaneNumber = paneNumber;
				myLayerNumber = layerNumber;
				myFunction = f;
			}
			public void OnMenuOptionChosen(object sender, EventArgs args)
			{
				myFunction(myPaneNumber, myLayerNumber);
			}
		}
		/// <summary>
		/// Binds a pane number so a menu option can add an overlay to that pane.
		/// </summary>
		private class OverlayMenuEventHandler
		{
			private VoidFunctionInt myFunction;
			private int myPaneNumber;
    
			public OverlayMenuEventHandler(int paneNumber, VoidFunctionInt f)
			{
				myPaneNumber = paneNumber;
				myFunction = f;
			}
			public void OnMenuOptionChosen(object sender, EventArgs args)
			{
				myFunction(myPaneNumber);
			}
		}
		#endregion

		[Serializable]
		public class ApplyPropertiesToWindow : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private ForwardCurvesWindow myForwardCurvesWindow;
			private ChartsProperties myOldcp;
			private ChartsProperties myNewcp;

			/// <summary>
			/// The old properties are read from the window when the action is created, not when it
			/// is performed.
			/// </summary>
			public ApplyPropertiesToWindow(ForwardCurvesWindow window, ChartsProperties newcp)
			{
				myForwardCurvesWindow = window;
				myOldcp = window.GetProperties();
				myNewcp = newcp;
			}

			public string GetActionName()
			{
				return "Change Chart Window Display Settings";
			}

			/// <summary>
			/// Returns null instead of an undo action when ApplyProperties reports that the new
			/// properties were not applied.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				if(myForwardCurvesWindow.ApplyProperties(myNewcp))
					return this;
				else
					return null;
			}

			public UserAction PerformUndoAction()
			{
				// Undo reapplies the properties captured at construction and ignores the result of
				// ApplyProperties.
				myForwardCurvesWindow.ApplyProperties(myOldcp);
				return this;
			}
		}

		/// <summary>
		/// Uses parallel arrays: objects[i] receives myNewSymbols[i], so both symbol arrays must be
		/// at least as long as the object array.
		/// </summary>
		[Serializable]
		private class ReplaceSymbolInMultipleObjectsAction : DoAndUndoUserAction
		{
			private ReplacableSymbolDomObjectRef[] myObjects;
			private SymbolName[] myOldSymbols;
			private SymbolName[] myNewSymbols;
            [SerializeReferenceOnly]
			private ChartContext myContext;

			public ReplaceSymbolInMultipleObjectsAction(ReplacableSymbolDomObject[] objects, SymbolName[] oldSymbols, 
								SymbolName[] newSymbols, ChartContext context)
			{
				// Each object is wrapped in a ReplacableSymbolDomObjectRef so the field-level
				// SerializeReferenceOnly attribute applies to every element.
				myObjects = new ReplacableSymbolDomObjectRef[objects.Length];
				for(int i = 0; i < objects.Length; ++i)
					myObjects[i].Obj = objects[i];
				myOldSymbols = oldSymbols;
				myNewSymbols = newSymbols;
				myContext = context;
			}

			/// <summary>
			/// Returns a new action with the two symbol arrays swapped, and that action becomes the
			/// undo. Example: objects A,B with old X,Y and new P,Q are set to P,Q. The returned
			/// action has new X,Y, so performing it sets A,B back to X,Y and returns one that
			/// redoes P,Q.
			/// </summary>
			protected override DoAndUndoUserAction Perform()
			{
				ReplacableSymbolDomObject[] objects = new ReplacableSymbolDomObject[myObjects.Length];
				for(int i = 0; i < objects.Length; ++i)
					objects[i] = myObjects[i].Obj;

				for(int i = 0; i < objects.Length; ++i)
					objects[i].SetSymbol(myNewSymbols[i], myContext.Kit, myContext.TimeSeriesProperties);

                return new ReplaceSymbolInMultipleObjectsAction(objects, myNewSymbols, myOldSymbols, myContext);
			}

			[Serializable]
			private struct ReplacableSymbolDomObjectRef
			{
                [SerializeReferenceOnly]
				public ReplacableSymbolDomObject Obj;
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
			private ForwardCurvesWindow myForwardCurvesWindow;

			public UpdateSymbolTextBoxAction(ForwardCurvesWindow ForwardCurvesWindow)
			{
				myForwardCurvesWindow = ForwardCurvesWindow;
			}

			/// <summary>
			/// Refreshes the symbol text box and returns itself, so undo and redo both refresh it
			/// again.
			/// </summary>
			protected override DoAndUndoUserAction Perform()
			{
				myForwardCurvesWindow.UpdateSymbolTextBox();
				return this;
			}
			public override string GetActionName()
			{
				return null;
			}
		}

		[Serializable]
		private class SelectTabPageAction : UserAction, UndoAction
		{
			[SerializeReferenceOnly]
			private ForwardCurvesWindow myForm;
			private int myPrevPageIndex;
			private int myNextPageIndex;

			public SelectTabPageAction(ForwardCurvesWindow ForwardCurvesWindow, int prevPageIndex, int nextPageIndex)
			{
				myForm = ForwardCurvesWindow;
				myPrevPageIndex = prevPageIndex;
				myNextPageIndex = nextPageIndex;
			}

			public string GetActionName()
			{
				return "Change Selected Tab Page";
			}

			/// <summary>
			/// Moves to the next page, passing the previous index as the page being left. Undo
			/// swaps the two indices. The suspend flag is cleared afterwards instead of being
			/// restored to its earlier value.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				myForm.myTabSelectionChangesSuspended = true;
				myForm.SelectTabPage(myNextPageIndex,myPrevPageIndex);
				myForm.myTabSelectionChangesSuspended = false;
				return this;
			}

			public UserAction PerformUndoAction()
			{
				myForm.myTabSelectionChangesSuspended = true;
				myForm.SelectTabPage(myPrevPageIndex,myNextPageIndex);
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
			private ForwardCurvesWindow myForm;

			public RenameTabPageAction(ForwardCurvesWindow form, string oldName, string newName)
			{
				myForm = form;
				myOldName = oldName;
				myNewName = newName;
			}

			public string GetActionName()
			{
				return "Rename Tab";
			}

			/// <summary>
			/// Renames whichever tab is selected when the action runs, not a page captured at
			/// construction, so undo and redo depend on the same tab still being selected.
			/// </summary>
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
			private ForwardCurvesWindow myForm;
			private int myPrevTabIndex;
			private int myPrevPrevTabIndex;
			/// <summary>
			/// Captures the selected index and the form's previous-selection index so undo can
			/// restore both.
			/// </summary>
			public CreateNewTabPageAction(ForwardCurvesWindow form)
			{
				myForm = form;
				myPrevTabIndex = myForm.myTabs.SelectedIndex;
				myPrevPrevTabIndex = myForm.myPrevSelectedTabIndex;
			}

			public string GetActionName()
			{
				return "Add New Tab";
			}

			/// <summary>
			/// Builds the new page from the current window's properties. The new chart shares the
			/// current Kit, fills its page, is stretched, and starts with one pane. The page is
			/// appended last, selected while tab-change handling is suspended, and then given the
			/// saved properties.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				// Save the properties of the old one to create the new one
				ChartsProperties cp = myForm.GetProperties();

				// Start a new page
				ChartControl chartControl = new ChartControl();
				chartControl.Chart.Kit = myForm.myChartControl.Chart.Kit;
				chartControl.Dock = DockStyle.Fill;
				chartControl.Chart.IsStretched = true;
                chartControl.Chart.AppendNewPane();
				myForm.CreateAndAddPageWithChartControl(chartControl);

				bool temp = myForm.myTabSelectionChangesSuspended;
				myForm.myTabSelectionChangesSuspended = true;
				myForm.myTabs.SelectedIndex = myForm.myTabs.TabPages.Count-1; // index of new tab page
				// The new page is passed as both the page selected and the page left.
				myForm.SelectTabPage(myForm.myTabs.SelectedIndex,myForm.myTabs.SelectedIndex);
				myForm.SetSelectionTool(chartControl);
				myForm.SetProperties(cp);
				myForm.myTabSelectionChangesSuspended = temp;
				return this;
			}

			/// <summary>
			/// Assumes the page created by PerformUserAction is still the last tab. It decrements
			/// the form's tab counter, restores the saved selection indices, removes the last tab,
			/// and updates menus and toolbar for the chart now shown.
			/// </summary>
			public UserAction PerformUndoAction()
			{
				myForm.DecrNextTabCounter();
				// suspend updates
				bool temp = myForm.myTabSelectionChangesSuspended;
				myForm.myTabSelectionChangesSuspended = true;
				// select original tab page's index
				myForm.myTabs.SelectedIndex = myPrevTabIndex;
				myForm.myPrevSelectedTabIndex = myPrevPrevTabIndex;
				// delete newly created page
				int indexOfNewPage = myForm.myTabs.TabPages.Count - 1;
				ChartTabPage pageToBeDeleted = (ChartTabPage) myForm.myTabs.TabPages[indexOfNewPage];
				ChartControl chartControlToBeDeleted = pageToBeDeleted.ChartControl;
				myForm.myTabs.TabPages.RemoveAt(indexOfNewPage);
				ChartControl currentChartControl = ((ChartTabPage) myForm.myTabs.TabPages[myForm.myTabs.SelectedIndex]).ChartControl;
				
				myForm.UpdateMenuEnablementsWhenTabChanged(chartControlToBeDeleted.Chart, currentChartControl.Chart);
				myForm.UpdateToolbarAndMenuEnablements(currentChartControl.Chart);
				// Disposed only after the enablement updates, which still read its Chart.
				chartControlToBeDeleted.Dispose();
				// resume updates
				myForm.myTabSelectionChangesSuspended = temp;
				return this;
			}
		}

		[Serializable]
		public class DeleteTabPageAction : UserAction, UndoAction
		{
			/// <summary>
			/// Holds the removed page's serialized aggregation and chart control. PerformUndoAction
			/// rebuilds the page from it.
			/// </summary>
			private PackagedObjects myPackagedPage;
			private int myPageIndex;
			private string myPageTitle;
			private int  myPrevPrevTabIndex;
			[SerializeReferenceOnly]
			private ForwardCurvesWindow myForm;

			public DeleteTabPageAction(ForwardCurvesWindow form, int pageIndex)
			{
				myForm = form;
				myPageIndex = pageIndex;
				myPrevPrevTabIndex = myForm.myPrevSelectedTabIndex;
			}

			public string GetActionName()
			{
				return "Delete Tab";
			}

			/// <summary>
			/// Serializes the page before removing it so undo can rebuild it. Then it removes the
			/// page, updates menus and toolbar for the page that is now selected, and disposes the
			/// removed chart control.
			/// </summary>
			public UndoAction PerformUserAction()
			{
				// Suspend updates to the tab, so that no tab changed logic is carried out while deleting (this is done
				// in PerformUndoAction).
				bool temp = myForm.myTabSelectionChangesSuspended;
				myForm.myTabSelectionChangesSuspended = true;
                ChartTabPage page = (ChartTabPage)myForm.myTabs.TabPages[myPageIndex];
				myPageTitle = page.Title;
				ChartControl chartControl = page.ChartControl;

                // The aggregation is listed before the chart control. PerformUndoAction reads them
                // back in that order inside the ChartPageData element.
                SerializedSaveable hierarchicalSaveablePart = SaveableSerializer.Serialize(new Saveable[]
                                                                                                 {
                                                                                                     chartControl.Chart.
                                                                                                         TimeSeriesProperties
                                                                                                         .
                                                                                                         Aggregation,
                                                                                                     chartControl
                                                                                                 }, "ChartPageData");
			    myPackagedPage = UndoBuffer.Get.Serialize(hierarchicalSaveablePart);

				myForm.myTabs.TabPages.RemoveAt(myPageIndex);
				// SelectedIndex is read after the removal, so it refers to the page that replaced
				// the removed one.
				ChartControl currentChartControl = ((ChartTabPage) myForm.myTabs.TabPages[myForm.myTabs.SelectedIndex]).ChartControl;
				
				// Now update the selected tab.
				myForm.UpdateMenuEnablementsWhenTabChanged(chartControl.Chart, currentChartControl.Chart);
				myForm.UpdateToolbarAndMenuEnablements(currentChartControl.Chart);
				chartControl.Dispose();
				// After the deletion the current page is recorded as the previous one. The old
				// value is kept in myPrevPrevTabIndex for undo.
				myForm.myPrevSelectedTabIndex = myForm.myTabs.SelectedIndex;
				
				// Finally reactivate updates.
				myForm.myTabSelectionChangesSuspended = temp;
				return this;
			}

			/// <summary>
			/// Rebuilds the chart control from both parts of the stored package. The hierarchical
			/// XML supplies the Aggregation and then the chart control's own data. The graph part
			/// is deserialized with CleanXmlFormatter, and its objects are resolved through an id
			/// map. The page is then reinserted at its old index with its old title.
			/// </summary>
			public UserAction PerformUndoAction()
			{
				bool temp = myForm.myTabSelectionChangesSuspended;
				myForm.myTabSelectionChangesSuspended = true;
				// Create ChartControl
				ChartControl chartControl;
				SerializedSaveable s = (SerializedSaveable)UndoBuffer.Get.Deserialize(myPackagedPage);
				IDictionary context = myForm.myChartControl.Chart.CreateContext();
				StringReader stringReader = new StringReader(s.HierarchicalPart);
				XmlTextReader xmlReader = new XmlTextReader(stringReader);
				// The reader must advance to its first node before the ChartPageData block can be
				// opened.
				Param.Check(xmlReader.Read());
				using (XmlReadBlock chartControlElement = new XmlReadBlock(xmlReader, "ChartPageData"))
				{
                    // The aggregation must be read first, because it becomes the time series
                    // properties placed in the formatter context before deserialization.
                    Aggregation aggregation = new Aggregation(xmlReader);
				    MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(s.GraphPart));
				    IFormatter formatter = new CleanXmlFormatter();
                    ISurrogateSelector nonSerializedEventsSelector = new NonSerializedEventsSurrogateSelector();
                    ISurrogateSelector refCountingSelector = new RefCountedSurrogateSelector();
                    // Chaining makes the ref-counting selector fall back to the
                    // non-serialized-events selector for types it does not handle.
                    refCountingSelector.ChainSelector(nonSerializedEventsSelector);
				    formatter.SurrogateSelector = refCountingSelector;

				    SimpleTimeSeriesProperties timeseriesProperties = new SimpleTimeSeriesProperties(aggregation);
                    context["TimeSeriesProperties"] = timeseriesProperties;
				    formatter.Context = new StreamingContext(StreamingContextStates.All, context);
				    // The graph part deserializes to an object array. The id map built from it
				    // lets the ChartControl constructor resolve object references found in the
				    // XML.
				    object[] graphPart = (object[]) formatter.Deserialize(stream);
                    stream.Close();
				    ObjectToIdAndBackMapImpl objectIdMap = new ObjectToIdAndBackMapImpl(graphPart);
                    // The Kit is read from the context after deserialization, and a missing Kit
                    // fails the check.
                    Kit kit = (Kit)context[typeof(Kit)];
                    Param.Check(kit != null);
                    chartControl = new ChartControl(kit, xmlReader, objectIdMap, timeseriesProperties);
				    // The formatter is handed back to the undo buffer after use.
				    UndoBuffer.Get.ReturnReadFormatter(formatter);
				}
				chartControl.Dock = DockStyle.Fill;
				myForm.CreateAndInsertPageWithChartControl(myPageTitle, chartControl, myPageIndex);
				// Selects the restored page, passing the index recorded when the page was deleted
				// as the page being left.
				myForm.SelectTabPage(myPageIndex, myPrevPrevTabIndex);
				myForm.SetSelectionTool(chartControl);
				myForm.myTabSelectionChangesSuspended = temp;
				return this;
			}
		}

		/// <summary>
		/// A possible way to easily define a PVForm initializer.
		/// </summary>
        [Serializable]
		public class OnApplyTemplate : AvalancheFormFactory.FormAction
		{
			private string myTemplateName;

			/// <param name="templateName" type="string"> Name and kit of a template.</param>
			public OnApplyTemplate(string templateName)
			{
				myTemplateName = templateName;
			}

			/// <summary>
			/// Does nothing when the form is not a ForwardCurvesWindow or when no template name was
			/// given.
			/// </summary>
			public void Do(AvalancheForm form)
			{
				ForwardCurvesWindow pvForm = form as ForwardCurvesWindow;
				if(pvForm != null && myTemplateName != null)
					pvForm.ApplyTemplate(myTemplateName);
			}
		}

		/// <summary>
		/// Predicate type used to test layer objects.
		/// </summary>
		private delegate bool MatchLayerObject(LayerObject o);

		/// <summary>
		/// Supplies a unique name, a description, and an action that creates a study.
		/// </summary>
		public interface StudyFactory
		{
			string UniqueName { get; }
			string Description { get; }
			StudyFactoryAction GetAction();
		}

		/// <summary>
		/// A user action that also carries a description.
		/// </summary>
		public interface StudyFactoryAction : UserAction
		{
			string Description { get; }
		}

		#region Context menu creation and handling methods

		/// <summary>
		/// Categories for chart context menu entries, numbered 0 to 2.
		/// </summary>
		enum ChartContextMenuCategorization { Action = 0, What = 1, Where = 2 }

		#endregion
	}
}
