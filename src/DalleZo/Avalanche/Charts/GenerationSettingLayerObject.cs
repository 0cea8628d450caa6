/*
 * Gives a layer a header that holds one cell built from the layer, and has no visual objects of
 * its own. OnConnected creates the header with its own component host and registers it with the
 * layer. It then shows the cell only if the layer's group is active and showing headers.
 * OnDisconnected reverses those steps. SetChartActiveAndHeadersShown remembers the last state in a
 * flag, so repeated calls with the same value do nothing. XML persistence stores only a version
 * number, and binary deserialization restores the rendering context to the screen context.
 */
namespace DalleZo.Avalanche.Charts {
    using System;
    using System.Runtime.Serialization;
    using System.Xml;
    using DalleZo.Avalanche.KitSupport;
    using DalleZo.Avalanche.TimeSeriesSuite;
    using DalleZo.Avalanche.Utility;
    using DalleZo.Utility;
    using DalleZo.Utility.Undo;

    public class GenerationSettingLayerObject :
        LayerObjectWithHeader, LayerObject, IDisposable, DomObject, Saveable,
        ManipulableObject, WithHeaderCellLifecycleManagement, IDeserializationCallback {
        /// <summary>
        /// True after OnHeaderShown ran and false after OnHeaderHidden; it starts false, so a first
        /// SetChartActiveAndHeadersShown with false does nothing.
        /// </summary>
        private bool myAreHeaderCellsCreated;
        [NonSerialized]
        private RenderingContext myRenderingContext;
        private Layer myLayer;
        private Header myHeader;
        /// <summary>
        /// Null while the cell is hidden; InvalidateHeaders checks it before use.
        /// </summary>
        private HeaderCellWithAssociatedGenerationSettings myHeaderCell;

        public GenerationSettingLayerObject(RenderingContext renderingContext) {
            this.myRenderingContext = renderingContext;
        }

        public GenerationSettingLayerObject(RenderingContext renderingContext, Kit kit,
            TimeSeriesProperties timeSeriesProperties, XmlReader reader,
            IdToObjectMap sharedObjects, ObjectPathManager pathManager) {
            this.myRenderingContext = renderingContext;
            using (XmlReadBlock block = new XmlReadBlock(reader, "GenerationSettingLayerObject")) {
                // Only a version attribute is read and it must be 1; the header and layer are
                // rebuilt afterwards by OnConnected, not from the file.
                int version = int.Parse(block.GetAttribute("Version"));
                Param.Check(version == 1);
            }
        }

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects,
            ObjectPathManager pathManager) {
            using (XmlWriteBlock block = new XmlWriteBlock(writer, "GenerationSettingLayerObject")) {
                writer.WriteAttributeString("Version", "1");
            }
        }

        void IDeserializationCallback.OnDeserialization(object sender) {
            // Restores the context skipped by binary serialization so NewHost can create component
            // hosts again.
            this.myRenderingContext = ScreenRenderingContext.Instance;
        }

        public Header Header {
            get { return this.myHeader; }
        }

        public string GetCommonName() {
            return this.myLayer.GetCommonName();
        }
        
        public void OnConnected(Layer layer) {
            this.myLayer = layer;
            this.myHeader = new Header(NewHost(), layer.GetHeaderBorderColor);
          
            this.myLayer.AddHeader(this.myHeader, this);
            // A layer without a group cannot be active, so its cell stays hidden.
            if (this.myLayer.LayerGroup != null) {
                this.SetChartActiveAndHeadersShown(this.myLayer,
                    this.myLayer.LayerGroup.IsActive && this.myLayer.LayerGroup.ShowingHeaders);
            } else {
                this.SetChartActiveAndHeadersShown(this.myLayer, false);
            }
        }

        public void OnDisconnected() {
            // The cells are hidden while the header still exists, because OnHeaderHidden calls
            // RemoveAllCells on it; only then is the header disposed and both fields cleared.
            this.myLayer.RemoveHeader(this.myHeader);
            this.SetChartActiveAndHeadersShown(this.myLayer, false);
            this.myHeader.Dispose();
            this.myHeader = null;
            this.myLayer = null;
        }

        public void OnSelected() {
            this.InvalidateHeaders();
        }

        private void InvalidateHeaders() {
            // Uses myHeader without a check, so selection events are expected only while
            // connected.
            this.myHeader.Invalidate();
            if (this.myLayer != null && this.myHeaderCell != null) {
                this.myHeaderCell.Invalidate();
            }
        }

        public void OnDeselected() {
            this.InvalidateHeaders();
        }

        public VisualObject[] GetVisualObjects() {
            // Returns an empty array rather than null.
            return new VisualObject[0];
        }

        public Layer Layer {
            get { return this.myLayer; }
        }

        public string GetShortName() {
            return this.myLayer.GetCommonName();
        }

        public string GetLongName() {
            return this.myLayer.GetCommonName();
        }

        public bool HasFirstTime {
            get { return false; }
        }

        public void Dispose() {
        }

        private ComponentHost NewHost() {
            return this.myRenderingContext.CreateNewComponentHost();
        }

        public void OnHeaderShown(Layer layer) {
            // Each call makes a fresh cell with its own host; the flag in
            // SetChartActiveAndHeadersShown keeps a second cell from being added.
            this.myHeaderCell = 
                new HeaderCellWithAssociatedGenerationSettings(NewHost(), this.myLayer);
            this.myHeader.AddCell(this.myHeaderCell);
        }

        public void OnHeaderHidden(Layer layer) {
            // Clears every cell of the header, not just the one stored here.
            this.myHeader.RemoveAllCells();
            this.myHeaderCell = null;
        }

        public void SetChartActiveAndHeadersShown(Layer layer, bool createHeaderCells) {
            // Example: connecting to an active group that shows headers turns the flag from false
            // to true and adds one cell; a second call with true returns here.
            if (this.myAreHeaderCellsCreated == createHeaderCells) {
                return;
            }
            this.myAreHeaderCellsCreated = createHeaderCells;
            if (createHeaderCells) {
                this.OnHeaderShown(layer);
            } else {
                this.OnHeaderHidden(layer);
            }
        }
    }
}
