/*
 * Keeps the chart window's shared declarations, an undoable tab deletion, a form action that
 * applies a named template, and a serializable user template. Deleting a tab packages the page's
 * aggregation and chart control into the undo buffer before removing the page. Undo unpacks that
 * package and rebuilds a chart control from its hierarchical XML and its object graph, then
 * reinserts the page at its old index. UserTemplate carries two text parts and a preview image,
 * and writes the image as base64 PNG when serialized.
 */
using System;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Design;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Printing;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Avalanche.Charts;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.CrashReporting;
using DalleZo.Windows.Forms.Utility;

namespace Avalanche.Application.Charts {
    public delegate void ContextMenuOpened(ContextMenuOpenedEventArgs eventArgs);

    /// <summary>
    /// Lets listeners hear about context menus opened from a layer group, a value scale or a time
    /// scale, through three separate events.
    /// </summary>
    public interface ContextMenuOpener {
        event ContextMenuOpened ContextMenuOpenedByLayerGroup;
        event ContextMenuOpened ContextMenuOpenedByValueScale;
        event ContextMenuOpened ContextMenuOpenedByTimeScale;
    }

    /// <summary>
    /// The window for a market analysis chart.
    /// </summary>
    public partial class ChartWindow : AvalancheFormBase, EditMenuUpdater, AddedToWorkspaceListener,
        ControlFix, DomObjectContainer, ContextMenuOpener,
        Saveable, IPrintable, IPrintableHeader, ISymbolEditReplacer, ISymbolLinkReceiver, ISymbolLinkClient {

        public interface StudyFactory {
            string UniqueName { get; }
            string Description { get; }
            ChartWindow.StudyFactoryAction GetAction();
        }

        public interface StudyFactoryAction : UserAction {
            string Description { get; }
        }

        private delegate void LayerGroupFunction(LayerGroup layerGroup);
        private delegate void LayerObjectFunction(LayerObject layerObject);
        private delegate bool MatchLayerObject(LayerObject o);

        internal delegate void VoidFunctionLayerObject(LayerObject layerObject);


        public partial class DeleteTabPageAction : UserAction, UndoAction {

            public string GetActionName() {
                return "Delete Tab";
            }

            /// <summary>
            /// Perform the action. Store this action in a buffer for possible undo
            /// </summary>
            public UndoAction PerformUserAction() {

                // Raises the suspension flag for the whole removal and later restores the earlier
                // value rather than clearing it, so a suspension already in force survives.
                bool suspended = myForm.myTabSelectionChangesSuspended;
                myForm.myTabSelectionChangesSuspended = true;
                ChartTabPage chartTabPage = (ChartTabPage) myForm.myTabs.TabPages [myPageIndex];
                // Kept so undo can recreate the page under the same title.
                myPageTitle = chartTabPage.Title;
            
                ChartControl chartControl = chartTabPage.ChartControl;
                // Aggregation is written before the chart control, and undo reads them back in
                // that order.
                SerializedSaveable ssav = SaveableSerializer.Serialize (
                    new Saveable [2] { chartControl.Chart.TimeSeriesProperties.Aggregation, chartControl }, "ChartPageData");
                myPackagedPage = UndoBuffer.Get.Serialize (ssav);

                myForm.myTabs.TabPages.RemoveAt (myPageIndex);
                // After the removal, the tab control's current selection supplies the page that
                // becomes active.
                ChartControl chartControlNext = ((ChartTabPage) myForm.myTabs.TabPages [myForm.myTabs.SelectedIndex]).ChartControl;
                chartControlNext.Chart.IsActive = true;
                myForm.UpdateMenuEnablementsWhenTabChanged (chartControl.Chart, chartControlNext.Chart);
                myForm.UpdateToolbarAndMenuEnablements (chartControlNext.Chart);
                // Disposed only after its chart has been passed to the menu update above.
                chartControl.Dispose ();
                myForm.myTabSelectionChangesSuspended = suspended;

                // Moves the remembered earlier tab index down by one, never below zero, because a
                // page has left the tab list.
                if (myForm.myPrevSelectedTabIndex > 0)
                    myForm.myPrevSelectedTabIndex--;

                return this;
            }

            public UserAction PerformUndoAction () 
            {
                bool suspended = myForm.myTabSelectionChangesSuspended;
                myForm.myTabSelectionChangesSuspended = true;
                SerializedSaveable ssav = (SerializedSaveable) UndoBuffer.Get.Deserialize (myPackagedPage);
                // The context starts from the current chart and gains the time series properties
                // below; the formatter reads it during deserialization.
                IDictionary context = myForm.myChartControl.Chart.CreateContext ();
                StringReader strrdr = new StringReader (ssav.HierarchicalPart);
                XmlTextReader xtrd = new XmlTextReader (strrdr);
                // The first Read moves onto the root element and must succeed before the
                // "ChartPageData" block is opened.
                Param.Check (xtrd.Read ());
                ChartControl chartControl;
                using (XmlReadBlock block = new XmlReadBlock (xtrd, "ChartPageData"))
                { 
                    Aggregation agg = new Aggregation (xtrd);
                    MemoryStream mstr = new MemoryStream (Encoding.UTF8.GetBytes (ssav.GraphPart));
                    IFormatter cxf = new CleanXmlFormatter ();
                    // Chaining puts the ref-counted selector first and makes the events selector
                    // its fallback.
                    ISurrogateSelector ssel0 = new NonSerializedEventsSurrogateSelector ();
                    ISurrogateSelector ssel1 = new RefCountedSurrogateSelector ();
                    ssel1.ChainSelector (ssel0);
                    cxf.SurrogateSelector = ssel1;
                    SimpleTimeSeriesProperties stmsp = new SimpleTimeSeriesProperties (agg);
                    context ["TimeSeriesProperties"] = stmsp;
                    cxf.Context = new StreamingContext (StreamingContextStates.All, context);            
                    object [] objs = (object []) cxf.Deserialize (mstr);
                    mstr.Close ();
                    IdToObjectMap map = new ObjectToIdAndBackMapImpl (objs);
                        // The kit must be present in the context under its type, or the check
                        // stops the restore.
                        Kit kit = (Kit) context [typeof (Kit)];
                    Param.Check (kit != null);
                    chartControl = new ChartControl (kit, xtrd, map, stmsp);
                    // The formatter goes back to the undo buffer once the graph has been read.
                    UndoBuffer.Get.ReturnReadFormatter (cxf);
                }

                chartControl.Dock = DockStyle.Fill;
                // Reinserts at the stored index, selects it, and restores the stored earlier tab
                // index, which reverses the bookkeeping from the delete.
                myForm.CreateAndInsertPageWithChartControl (myPageTitle, chartControl, myPageIndex);
                myForm.SelectTabPage (myPageIndex, myForm.myTabs.SelectedIndex);
                myForm.SetSelectionTool (chartControl);
                myForm.myPrevSelectedTabIndex = myPrevPrevTabIndex;
                myForm.myTabSelectionChangesSuspended = suspended;
                return this;
            }
        }

        /// <summary>
        /// A simple little action that applies a named template
        /// to a newly opened chart window.
        /// </summary>

        [Serializable]
        public class OnApplyTemplateToNewWindow : AvalancheFormFactory.FormAction {

            private string myTemplateName;

            public OnApplyTemplateToNewWindow (string templateName) {
                myTemplateName = templateName;
            }

            /// <summary>
            /// Applies the template if the form is a chart window.
            /// </summary>
            public void Do (AvalancheForm form) {
                // Any form that is not a chart window, or a null template name, leaves the form
                // unchanged.
                ChartWindow cw = form as ChartWindow;
                if (cw != null && myTemplateName != null)
                {
                    cw.ApplyTemplateToNewWindow (myTemplateName);
                }
            }
        }

        private enum ChartContextMenuCategorization {
            Action, What, Where
        }
    }

    /// <summary>
    /// Uses custom serialization because an Image is written as a base64 PNG string; the two text
    /// parts are stored as they are.
    /// </summary>
    [Serializable]
    public class UserTemplate : ISerializable, IDisposable
    {
        private string myHierarchicalPart;
        private string myGraphPart;
        private Image myPreviewImage;

        public UserTemplate (string hierarchicalPart, string graphPart, Image previewImage)
        {
            myHierarchicalPart = hierarchicalPart;
            myGraphPart = graphPart;
            myPreviewImage = previewImage;
        }

        public string HierarchicalPart {
            get { return myHierarchicalPart; }
        }
        
        public string GraphPart {
            get { return myGraphPart; }
        }
        
        public Image PreviewImage
        {
            get { return myPreviewImage; }
        }

        public UserTemplate (SerializationInfo info, StreamingContext context)
        {
            myHierarchicalPart = info.GetString ("HierarchicalPart");
            myGraphPart = info.GetString ("GraphPart");
            string encodedImage = info.GetString ("PreviewImage");
            // A Bitmap built from a stream depends on that stream, so the image is copied into a
            // new Bitmap before the loaded one is disposed and the stream closed.
            MemoryStream imageStream = new MemoryStream (Convert.FromBase64String (encodedImage));
            using (Bitmap loadedImage = new Bitmap (imageStream))
            {
                myPreviewImage = new Bitmap (loadedImage);
            }
            imageStream.Close ();
        }

        public void GetObjectData (SerializationInfo info, StreamingContext context)
        {
            info.AddValue ("HierarchicalPart", myHierarchicalPart);
            info.AddValue ("GraphPart", myGraphPart);
            
            MemoryStream mstr = new MemoryStream ();
            // The preview image must not be null here; after Dispose the field is null and saving
            // would throw.
            myPreviewImage.Save (mstr, ImageFormat.Png);
            string bits64 = Convert.ToBase64String (mstr.ToArray ());
            info.AddValue ("PreviewImage", bits64);
            mstr.Close ();
        }

        public void Dispose ()
        {
            // Clearing the field makes a second Dispose call do nothing.
            if (myPreviewImage != null)
            {
                myPreviewImage.Dispose ();
                myPreviewImage = null;
            }
        }
    }
}
