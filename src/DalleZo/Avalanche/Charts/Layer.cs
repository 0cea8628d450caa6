/*
 * Keeps an ordered list of layer objects, two z-ordered lists of visual objects, and parallel
 * header and owner lists, all tied to one value scale. Format definitions and ornaments go
 * straight to the value scale. Timelines, time zones, headers and common header cells are stored
 * locally and forwarded to the layer group only while the layer belongs to one.
 * OnAddedToLayerGroup replays the stored items into the group, and OnRemovedFromLayerGroup
 * withdraws them. Every structural change calls OnDataChanged, which does nothing outside a group.
 * Save and the XML constructor read and write the same element order.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.TimeSeriesSuite.Studies;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// A set of layer objects drawn against one value scale inside a layer group. The layer keeps
    /// the visual objects of its layer objects in z-order (the last one is on top), once above and
    /// once below the grid, and passes what its objects register (timelines, time zones, format
    /// definitions, ornaments, headers) on to its value scale and, while it belongs to one, to its
    /// layer group.
    /// </summary>
    [Serializable]
    public class Layer : DomObjectContainer, DomObject, Saveable, IDisposable {
        /// <summary>
        /// The element name Save writes and the XML constructor expects.
        /// </summary>
        public static readonly string XmlElementName = "Layer";

        #region Event-related declarations

        /// <summary>
        /// Raised only when the layer object list or the generation settings change, not for visual
        /// object changes.
        /// </summary>
        [NonSerializedEvent] public event LayerChanged LayerChanged;

        private void FireLayerChanged() {
            if (LayerChanged != null) {
                LayerChanged(this);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The layer adds itself to the value scale at once; Dispose takes it out again.
        /// </summary>
        public Layer(ValueScale valueScale, ChartContext chartContext) {
            Param.NotNull(valueScale, chartContext);
            myValueScale = valueScale;
            myChartContext = chartContext;
            myValueScale.AddLayer(this);
        }

        /// <summary>
        /// Reads what Save writes. The layer objects are connected to the layer right away, but
        /// the layer joins a layer group only when the caller adds it.
        /// </summary>
        public Layer(RenderingContext renderingContext, Kit kit, ChartContext chartContext, XmlReader reader,
                     IdToObjectMap sharedObjects, ValueScale valueScale, ObjectPathManager pathManager)
            : this(valueScale, chartContext) {
            Param.NotNull(renderingContext, reader, sharedObjects);

            using (XmlReadBlock block = new XmlReadBlock(reader, XmlElementName)) {
                // Only version 1 is accepted, matching what Save writes.
                int version = int.Parse(block.GetAttribute("Version"));
                Param.Check(version == 1);

                if (XmlUtils.ReadBoolElement(reader, "HasGenerationSettings")) {
                    // The type is found by the assembly-qualified name Save writes. It must derive
                    // from GenerationSettings and have a public constructor taking an XmlReader,
                    // which reads the settings' own XML.
                    Type settingsType = Type.GetType(XmlUtils.ReadAttributeOnlyElement(reader, "GenerationSettingsType"));
                    Param.Check(settingsType != null && typeof(GenerationSettings).IsAssignableFrom(settingsType));
                    myGenerationSettings = (GenerationSettings) settingsType.GetConstructor(new Type[] {typeof(XmlReader)})
                                                                            .Invoke(new object[] {reader});
                }

                using (new XmlReadBlock(reader, "LayerObjects")) {
                    // Each SaveableLayerObject reads its whole element, so the loop stops at the
                    // first element not named LayerObject.
                    while (reader.Name == "LayerObject") {
                        LayerObject layerObject = new SaveableLayerObject(renderingContext, kit, chartContext.TimeSeriesProperties,
                                                                          reader, sharedObjects, pathManager).Obj;
                        // This also fires LayerChanged, but OnDataChanged does nothing yet because
                        // the layer has no group at this point.
                        AddLayerObject(layerObject);
                    }
                }
            }
        }

        #endregion

        #region Saving, disposing, DOM

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
            using (new XmlWriteBlock(writer, XmlElementName)) {
                // This must stay in step with the version check in the XML constructor.
                writer.WriteAttributeString("Version", "1");

                // The flag comes before the type and the settings, in the order the XML
                // constructor reads them.
                XmlUtils.WriteBoolElement(writer, "HasGenerationSettings", myGenerationSettings != null);
                if (myGenerationSettings != null) {
                    XmlUtils.WriteAttributeOnlyElement(writer, "GenerationSettingsType", myGenerationSettings.GetType().AssemblyQualifiedName);
                    myGenerationSettings.Save(writer, sharedObjects, pathManager);
                }

                using (new XmlWriteBlock(writer, "LayerObjects")) {
                    foreach (LayerObject layerObject in myLayerObjects) {
                        // Objects are written in list order, so reloading restores the same order
                        // and therefore the same header order.
                        new SaveableLayerObject(layerObject).Save(writer, sharedObjects, pathManager);
                    }
                }
            }
        }

        /// <summary>
        /// Disconnects and disposes every layer object and leaves the value scale.
        /// </summary>
        public void Dispose() {
            // Further calls do nothing.
            if (myIsDisposed) {
                return;
            }
            myIsDisposed = true;

            // The loop runs over a copy because each object is removed from the list inside it.
            // Each object leaves the list before OnDisconnected and Dispose, and no LayerChanged
            // or OnDataChanged is raised.
            foreach (LayerObject layerObject in new ArrayList(myLayerObjects)) {
                myLayerObjects.Remove(layerObject);
                layerObject.OnDisconnected();
                layerObject.Dispose();
            }

            // The layer leaves the value scale only if it is still listed there.
            if (myValueScale.Layers.Contains(this)) {
                myValueScale.RemoveLayer(this);
            }
        }

        public void GetDomSubObjects(DomObjectCollection collection) {
            for (int i = 0; i < myLayerObjects.Count; i++) {
                // DOM entries are named by list position, e.g. "LayerObject #0".
                collection.Add("LayerObject #" + i, (DomObject) myLayerObjects[i]);
            }
        }

        #endregion

        #region Properties

        public LayerGroup LayerGroup {
            get { return myLayerGroup; }
        }

        public ValueScale ValueScale {
            get { return myValueScale; }
        }

        public ChartContext ChartContext {
            get { return myChartContext; }
        }

        public ChartColors ChartColors {
            get { return myChartContext.ChartColors; }
        }

        public SelectionManager SelectionManager {
            get { return myChartContext.SelectionManager; }
        }

        public TimeScale TimeScale {
            // Outside a group, the chart context's time scale is used.
            get { return myLayerGroup != null ? myLayerGroup.TimeScale : myChartContext.TimeScale; }
        }

        /// <summary>
        /// The layer objects in the order they were added (or repositioned).
        /// </summary>
        public IList LayerObjects {
            get { return myLayerObjects; }
        }

        /// <summary>
        /// The visual objects drawn above the grid, bottom first. The same list is returned each
        /// time.
        /// </summary>
        public IList VisualObjects {
            get { return myVisualObjects; }
        }

        public IList VisualObjectsBelowGrid {
            get { return myVisualObjectsBelowGrid; }
        }

        /// <summary>
        /// The settings the layer's objects were generated from, or null.
        /// </summary>
        public GenerationSettings GenerationSettings {
            get { return myGenerationSettings; }
            // A null value is allowed and means the layer is not generated. Listeners hear
            // LayerChanged before the group is told the data changed.
            set {
                myGenerationSettings = value;
                FireLayerChanged();
                OnDataChanged();
            }
        }

        public string GetCommonName() {
            // Without settings, the name is empty.
            return myGenerationSettings != null ? myGenerationSettings.Name : "";
        }

        public bool IsGenerated(LayerObject layerObject) {
            // Without settings, no object counts as generated.
            return myGenerationSettings != null && myGenerationSettings.IsGenerated(layerObject);
        }

        #endregion

        #region Layer objects

        public void AddLayerObject(LayerObject layerObject) {
            InsertLayerObject(layerObject, myLayerObjects.Count);
        }

        /// <summary>
        /// Duplicates are rejected. Index may equal Count, which appends. The object is already in
        /// the list when OnConnected runs.
        /// </summary>
        public void InsertLayerObject(LayerObject layerObject, int index) {
            Param.NotNull(layerObject);
            Param.Check(!myLayerObjects.Contains(layerObject));
            Param.Check(0 <= index && index <= myLayerObjects.Count);

            myLayerObjects.Insert(index, layerObject);
            layerObject.OnConnected(this);

            FireLayerChanged();
            OnDataChanged();
        }

        /// <summary>
        /// A selection or focus on the object, or on one of its visual objects, is cleared first.
        /// </summary>
        public void RemoveLayerObject(LayerObject layerObject) {
            Param.PartOf(myLayerObjects, layerObject);

            if (myLayerGroup != null) {
                VisualObject focused = myLayerGroup.FocusedObject;
                object selected = myLayerGroup.SelectionManager != null ? myLayerGroup.SelectionManager.SelectedObject : null;
                // Focus is cleared if the focused visual object belongs to this object, or if the
                // selection is the object itself or one of its visual objects. Only FocusedObject
                // is set here.
                if ((focused != null && focused.Owner == layerObject) || selected == layerObject
                    || (selected is VisualObject && ((VisualObject) selected).Owner == layerObject)) {
                    myLayerGroup.FocusedObject = null;
                }
            }

            // The object leaves the list before OnDisconnected runs, mirroring InsertLayerObject.
            myLayerObjects.Remove(layerObject);
            layerObject.OnDisconnected();

            FireLayerChanged();
            OnDataChanged();
        }

        public int GetLayerObjectIndex(LayerObject layerObject) {
            return myLayerObjects.IndexOf(layerObject);
        }

        public int FindPositionOfLayerObject(LayerObject layerObject) {
            // Same as GetLayerObjectIndex; -1 when the object is not in the layer.
            return GetLayerObjectIndex(layerObject);
        }

        /// <summary>
        /// Moves the object to the given index of the layer object list (clamped to the list).
        /// </summary>
        public void RepositionLayerObject(LayerObject layerObject, int position) {
            Param.PartOf(myLayerObjects, layerObject);

            // The object is removed first, so the position counts only the other objects. For
            // example, with 4 objects, 10 becomes 3 (the end) and -2 becomes 0.
            myLayerObjects.Remove(layerObject);
            position = Math.Max(0, Math.Min(position, myLayerObjects.Count));
            myLayerObjects.Insert(position, layerObject);
            // Headers follow their objects' order, so they are sorted again.
            RearrangeAllHeaders();

            FireLayerChanged();
            OnDataChanged();
        }

        /// <summary>
        /// The objects that draw a chart data source: symbols, expressions, forward curves.
        /// </summary>
        public ChartDataSourceProvider[] GetChartDataSourceProviders() {
            ArrayList providers = new ArrayList();
            foreach (LayerObject layerObject in myLayerObjects) {
                if (layerObject is ChartDataSourceProvider) {
                    providers.Add(layerObject);
                }
            }
            // Providers keep their list order.
            return (ChartDataSourceProvider[]) providers.ToArray(typeof(ChartDataSourceProvider));
        }

        /// <summary>
        /// Studies and drawn objects count as analytics; the data sources they are drawn over do
        /// not.
        /// </summary>
        private static bool IsAnalytics(LayerObject layerObject) {
            // Anything that is not a data source provider counts as analytics, and so does a Study
            // even though it is one. A plain symbol provider is the only kind that does not count.
            return !(layerObject is ChartDataSourceProvider) || layerObject is Study;
        }

        public IList AnalyticsLayerObjects {
            get {
                // A new list is built on every call, so changing it does not change the layer.
                ArrayList result = new ArrayList();
                foreach (LayerObject layerObject in myLayerObjects) {
                    if (IsAnalytics(layerObject)) {
                        result.Add(layerObject);
                    }
                }
                return result;
            }
        }

        public bool HasAnalytics() {
            foreach (LayerObject layerObject in myLayerObjects) {
                if (IsAnalytics(layerObject)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A layer can have both analytics and non-analytics, so HasAnalytics and HasNonAnalytics
        /// can both be true.
        /// </summary>
        public bool HasNonAnalytics() {
            foreach (LayerObject layerObject in myLayerObjects) {
                if (!IsAnalytics(layerObject)) {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Visual objects

        public void AddVisualObject(VisualObject visualObject) {
            AddVisualObjectTo(myVisualObjects, visualObject);
        }

        public void AddVisualObjectBelow(VisualObject visualObject) {
            AddVisualObjectTo(myVisualObjectsBelowGrid, visualObject);
        }

        public void RemoveVisualObject(VisualObject visualObject) {
            RemoveVisualObjectFrom(myVisualObjects, visualObject);
        }

        public void RemoveVisualObjectBelow(VisualObject visualObject) {
            RemoveVisualObjectFrom(myVisualObjectsBelowGrid, visualObject);
        }

        private void AddVisualObjectTo(ArrayList list, VisualObject visualObject) {
            Param.NotNull(visualObject);
            // An object may appear only once across both lists, not just in the target list.
            Param.Check(!myVisualObjects.Contains(visualObject) && !myVisualObjectsBelowGrid.Contains(visualObject));

            // Appending puts the new object on top of its list.
            list.Add(visualObject);
            visualObject.OnConnected(this);
            OnDataChanged();
        }

        private void RemoveVisualObjectFrom(ArrayList list, VisualObject visualObject) {
            Param.PartOf(list, visualObject);

            // Focus on the removed object is cleared before it leaves the list.
            if (myLayerGroup != null && myLayerGroup.FocusedObject == visualObject) {
                myLayerGroup.FocusedObject = null;
            }

            list.Remove(visualObject);
            visualObject.OnDisconnected();
            OnDataChanged();
        }

        /// <summary>
        /// Puts the new object in the old one's place, keeping its z-order.
        /// </summary>
        public void ReplaceVisualObject(VisualObject oldObject, VisualObject newObject) {
            Param.NotNull(oldObject, newObject);
            // The old object must be in one of the two lists; ListOf finds which.
            ArrayList list = ListOf(oldObject);

            if (myLayerGroup != null && myLayerGroup.FocusedObject == oldObject) {
                myLayerGroup.FocusedObject = null;
            }

            int index = list.IndexOf(oldObject);
            oldObject.OnDisconnected();
            // Assigning at the same index keeps the new object's z-position and leaves the rest of
            // the list in place.
            list[index] = newObject;
            newObject.OnConnected(this);
            OnDataChanged();
        }

        /// <summary>
        /// The position of the object in its z-order, 0 for the bottom one.
        /// </summary>
        public int GetObjectZOrderHeight(VisualObject visualObject) {
            // Each list counts separately: the bottom object above the grid gets 0, even though
            // objects below the grid are drawn under it.
            return ListOf(visualObject).IndexOf(visualObject);
        }

        /// <summary>
        /// Moves the object to the given z-order position (clamped to the objects there are).
        /// </summary>
        public void SetObjectZOrderHeight(VisualObject visualObject, int height) {
            ArrayList list = ListOf(visualObject);
            // Removing first means the height is clamped against the other objects. With 5
            // objects, height 7 becomes 4, the top.
            list.Remove(visualObject);
            height = Math.Max(0, Math.Min(height, list.Count));
            list.Insert(height, visualObject);
            OnDataChanged();
        }

        /// <summary>
        /// Moves to the top of the object's own list only; an object below the grid stays below it.
        /// </summary>
        public void BringToTop(VisualObject visualObject) {
            ArrayList list = ListOf(visualObject);
            list.Remove(visualObject);
            list.Add(visualObject);
            OnDataChanged();
        }

        private ArrayList ListOf(VisualObject visualObject) {
            // The above-grid list is checked first. An object in neither list fails Param.PartOf.
            if (myVisualObjects.Contains(visualObject)) {
                return myVisualObjects;
            }
            Param.PartOf(myVisualObjectsBelowGrid, visualObject);
            return myVisualObjectsBelowGrid;
        }

        /// <summary>
        /// The colours the visual objects use, so that a new object can get another one.
        /// </summary>
        public Color[] GetUsedColors() {
            // Only Colored objects that report IsColored contribute. Duplicates are kept,
            // below-grid objects first.
            ArrayList colors = new ArrayList();
            foreach (VisualObject visualObject in AllVisualObjects()) {
                Colored colored = visualObject as Colored;
                if (colored != null && colored.IsColored) {
                    colors.Add(colored.Color);
                }
            }
            return (Color[]) colors.ToArray(typeof(Color));
        }

        private ArrayList AllVisualObjects() {
            // A new list, below-grid objects first, then above: the full bottom-to-top order.
            ArrayList all = new ArrayList(myVisualObjectsBelowGrid);
            all.AddRange(myVisualObjects);
            return all;
        }

        #endregion

        #region Drawing, hit testing, ranges

        public LayerRenderingContext GetLayerRenderingContext(Graphics g, RenderingContext context) {
            return new LayerRenderingContext(g, context, this);
        }

        public void DrawContentBelowGrid(Graphics g, RenderingContext context, bool focused) {
            Draw(myVisualObjectsBelowGrid, g, context, focused);
        }

        public void DrawContentAboveGrid(Graphics g, RenderingContext context, bool focused) {
            Draw(myVisualObjects, g, context, focused);
        }

        /// <summary>
        /// The objects of the layer object under manipulation are left out: the layer group draws
        /// them over its cached image on every paint.
        /// </summary>
        private void Draw(ArrayList list, Graphics g, RenderingContext context, bool focused) {
            // An empty list returns before a rendering context is built.
            if (list.Count == 0) {
                return;
            }
            LayerRenderingContext layerContext = GetLayerRenderingContext(g, context);
            // Outside a group, nothing counts as manipulated.
            ManipulableObject manipulated = myLayerGroup != null ? myLayerGroup.GetManipulatedObject() : null;
            object selected = SelectionManager != null ? SelectionManager.SelectedObject : null;

            // Drawing works on a snapshot, so changes to the list during Draw do not break the
            // loop.
            foreach (VisualObject visualObject in list.ToArray()) {
                if (manipulated != null && visualObject.Owner == manipulated) {
                    continue;
                }
                // Only the visual object that is itself selected is drawn as Selected; selecting a
                // layer object marks none of its visual objects.
                VisualObjectPaintMode mode = (selected == visualObject) ? VisualObjectPaintMode.Selected : VisualObjectPaintMode.Normal;
                try {
                    visualObject.Draw(g, layerContext, mode, focused);
                }
                catch (Exception) {
                    //non-fatal exceptions should be ignored
                }
            }
        }

        /// <summary>
        /// The topmost visual object hit at the point, objects above the grid first; null if none.
        /// </summary>
        public VisualObject GetObjectAt(int x, int y) {
            // The host's Graphics are needed for hit testing, so outside a group nothing can be
            // hit.
            if (myLayerGroup == null) {
                return null;
            }
            using (Graphics g = myLayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext context = GetLayerRenderingContext(g, myLayerGroup.Host.RenderingContext);
                // Above-grid objects are tried before below-grid ones, each list from its last
                // (top) entry down.
                foreach (ArrayList list in new ArrayList[] {myVisualObjects, myVisualObjectsBelowGrid}) {
                    for (int i = list.Count - 1; i >= 0; i--) {
                        VisualObject visualObject = (VisualObject) list[i];
                        if (visualObject.IsHitAt(x, y, g, context)) {
                            return visualObject;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Asks the snappable objects, topmost first, for a snap point near the mouse; the first
        /// one found is kept. snapPoint stays as it is when none is found.
        /// </summary>
        public void GetSnapPoint(int x, int y, ref SnapData snapPoint) {
            if (myLayerGroup == null) {
                return;
            }
            using (Graphics g = myLayerGroup.Host.CreateGraphics()) {
                LayerRenderingContext context = GetLayerRenderingContext(g, myLayerGroup.Host.RenderingContext);
                ArrayList all = AllVisualObjects();
                // The combined list runs from below-grid bottom to above-grid top, so walking it
                // backwards gives the same topmost-first order as GetObjectAt.
                for (int i = all.Count - 1; i >= 0; i--) {
                    Snappable snappable = all[i] as Snappable;
                    if (snappable == null) {
                        continue;
                    }
                    // Each object starts from SnapData.Zero, and any other result counts as found.
                    SnapData found = SnapData.Zero;
                    snappable.GetSnapPointAt(x, y, g, context, ref found);
                    if (found != SnapData.Zero) {
                        snapPoint = found;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// The value range the visual objects show between the left and right edge of the layer
        /// group; undefined when the layer is not in a group or has nothing to show.
        /// </summary>
        public DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context) {
            // NaN at both ends is the undefined range returned when nothing can be measured.
            DoubleRange range = new DoubleRange(double.NaN, double.NaN);
            if (myLayerGroup == null || myLayerGroup.TimeScale == null) {
                return range;
            }

            TimeScaleRenderingContext timeContext = myLayerGroup.TimeScale.GetTimeScaleRenderingContext(g, context);
            // The visible time span runs from pixel 0 to the last pixel column of the layer group,
            // which is width minus 1.
            DateTime from = timeContext.XTODateTime(0);
            DateTime to = timeContext.XTODateTime(context.GetClientSize(myLayerGroup).Width - 1);

            foreach (VisualObject visualObject in AllVisualObjects()) {
                DoubleRange objectRange = visualObject.GetVisibleDataRange(g, context, from, to);
                // The range is widened with each object's range through Value.Min and Value.Max,
                // starting from NaN.
                range.From = Value.Min(range.From, objectRange.From);
                range.To = Value.Max(range.To, objectRange.To);
            }
            return range;
        }

        /// <summary>
        /// The largest margins any visual object needs above and below its data.
        /// </summary>
        public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom) {
            // Both margins are 0 with no visual objects. Otherwise each is the largest any object
            // asks for, not a sum.
            top = bottom = 0;
            foreach (VisualObject visualObject in AllVisualObjects()) {
                float t, b;
                visualObject.GetMargins(g, context, out t, out b);
                top = Math.Max(top, t);
                bottom = Math.Max(bottom, b);
            }
        }

        public void Invalidate() {
            // Unlike OnDataChanged, this also invalidates the value scale.
            OnDataChanged();
            myValueScale.Invalidate();
        }

        public void OnDataChanged() {
            // Outside a group, data changes are not reported anywhere.
            if (myLayerGroup != null) {
                myLayerGroup.OnDataChanged();
            }
        }

        public void OnDataChanged(DateTime from, DateTime to) {
            if (myLayerGroup != null) {
                myLayerGroup.OnDataChanged(from, to);
            }
        }

        #endregion

        #region What the objects register

        public void AddTimeline(Timeline timeline) {
            Param.NotNull(timeline);
            // The timeline is kept locally even without a group, so OnAddedToLayerGroup can pass
            // it on later.
            myTimelines.Add(timeline);
            if (myLayerGroup != null) {
                myLayerGroup.AddTimeline(timeline);
            }
        }

        public void RemoveTimeline(Timeline timeline) {
            Param.PartOf(myTimelines, timeline);
            myTimelines.Remove(timeline);
            if (myLayerGroup != null) {
                myLayerGroup.RemoveTimeline(timeline);
            }
        }

        public void AddTimeZoneOffset(TimeZoneOffset offset, VisualObjectPriority priority) {
            Param.NotNull(offset);
            // The priority is stored with the offset because the group needs it for both adding
            // and removing.
            myTimeZones.Add(offset, priority);
            if (myLayerGroup != null) {
                myLayerGroup.AddTimeZoneOffset(offset, priority);
            }
        }

        public void RemoveTimeZoneOffset(TimeZoneOffset offset, VisualObjectPriority priority) {
            Param.NotNull(offset);
            myTimeZones.Remove(offset, priority);
            if (myLayerGroup != null) {
                myLayerGroup.RemoveTimeZoneOffset(offset, priority);
            }
        }

        /// <summary>
        /// The value scale formats its labels with the highest-priority format definition.
        /// </summary>
        public void AddFormatDef(LiveFormatDef formatDef, VisualObjectPriority priority) {
            // Format definitions go straight to the value scale and are not kept by the layer, so
            // joining a group does not replay them.
            myValueScale.AddFormatDefinition(formatDef, priority);
        }

        public void RemoveFormatDef(LiveFormatDef formatDef, VisualObjectPriority priority) {
            myValueScale.RemoveFormatDefinition(formatDef, priority);
        }

        /// <summary>
        /// Ornaments also go straight to the value scale, keyed by their owning visual object.
        /// </summary>
        public void AddValueScaleOrnament(ValueScaleOrnament ornament, VisualObject owner) {
            myValueScale.AddOrnament(ornament, owner);
        }

        public void RemoveValueScaleOrnament(ValueScaleOrnament ornament, VisualObject owner) {
            myValueScale.RemoveOrnament(ornament, owner);
        }

        #endregion

        #region Headers

        public int NumHeaders {
            get { return myHeaders.Count; }
        }

        public Color GetHeaderBorderColor() {
            // Outside a group, the chart's foreground colour is used.
            return myLayerGroup != null ? myLayerGroup.GetHeaderBorderColor() : ChartColors.Foreground;
        }

        /// <summary>
        /// Adds the header of a layer object; the headers of a layer follow the order of their
        /// objects.
        /// </summary>
        public void AddHeader(Header header, LayerObject owner) {
            Param.NotNull(header, owner);
            Param.Check(!myHeaders.Contains(header));

            // The header is placed after every header whose owner is at or before the owner's
            // index. With owners at object indexes [0, 2, 2], a new owner at 2 lands at position
            // 3, and one at 1 lands at position 1.
            int ownerIndex = myLayerObjects.IndexOf(owner);
            int position = 0;
            while (position < myHeaders.Count && myLayerObjects.IndexOf(myHeaderOwners[position]) <= ownerIndex) {
                position++;
            }

            // The group gets the same position before the local lists change, so its headers for
            // this layer mirror myHeaders.
            if (myLayerGroup != null) {
                myLayerGroup.InsertHeader(header, this, position);
            }
            myHeaders.Insert(position, header);
            myHeaderOwners.Insert(position, owner);
        }

        public void RemoveHeader(Header header) {
            int position = myHeaders.IndexOf(header);
            // The header must be in the layer.
            Param.Check(position >= 0);

            // Both lists lose the same index, which keeps them parallel.
            myHeaders.RemoveAt(position);
            myHeaderOwners.RemoveAt(position);
            if (myLayerGroup != null) {
                myLayerGroup.RemoveHeader(header);
            }
        }

        /// <summary>
        /// Puts the headers back in the order of their layer objects, in the layer group too.
        /// </summary>
        public void RearrangeAllHeaders() {
            Header[] headers = (Header[]) myHeaders.ToArray(typeof(Header));
            LayerObject[] owners = (LayerObject[]) myHeaderOwners.ToArray(typeof(LayerObject));
            // Keys are object index times (n + 1) plus the old position, with n headers. Since the
            // old position is always below n + 1, keys are unique. For owners at [2, 0, 2], n = 3
            // gives keys 8, 1, 10, so the new order is headers 1, 0, 2.
            int[] keys = new int[owners.Length];
            for (int i = 0; i < owners.Length; i++) {
                // The old position breaks ties, which keeps the sort stable.
                keys[i] = myLayerObjects.IndexOf(owners[i]) * (owners.Length + 1) + i;
            }
            // Array.Sort reorders the keys array in place, so the headers are sorted with a copy
            // and the owners then with the original keys.
            Array.Sort((int[]) keys.Clone(), headers);
            Array.Sort(keys, owners);

            // Every header leaves the group before all are inserted again at positions 0 to n-1 in
            // the new order.
            if (myLayerGroup != null) {
                foreach (Header header in myHeaders) {
                    myLayerGroup.RemoveHeader(header);
                }
            }
            myHeaders = new ArrayList(headers);
            myHeaderOwners = new ArrayList(owners);
            if (myLayerGroup != null) {
                for (int i = 0; i < headers.Length; i++) {
                    myLayerGroup.InsertHeader(headers[i], this, i);
                }
            }
        }

        public void AddCellToCommonHeader(HeaderCell cell, bool separatorBefore) {
            Param.NotNull(cell);
            // The cell is stored with its separator flag so both can be replayed to a group joined
            // later.
            myCommonHeaderCells.Add(new CommonHeaderCell(cell, separatorBefore));
            if (myLayerGroup != null) {
                myLayerGroup.AddCellToCommonHeader(cell, separatorBefore);
            }
        }

        public void RemoveCellFromCommonheader(HeaderCell cell, bool separatorBefore) {
            Param.NotNull(cell);
            // Only the first entry with this cell is removed; the separator flag plays no part in
            // the local match.
            for (int i = 0; i < myCommonHeaderCells.Count; i++) {
                if (((CommonHeaderCell) myCommonHeaderCells[i]).Cell == cell) {
                    myCommonHeaderCells.RemoveAt(i);
                    break;
                }
            }
            if (myLayerGroup != null) {
                myLayerGroup.RemoveCellFromCommonHeader(cell, separatorBefore);
            }
        }

        #endregion

        #region Joining and leaving a layer group

        /// <summary>
        /// Called by the layer group once the layer is in its list: what the objects registered
        /// so far is passed on to the group.
        /// </summary>
        public void OnAddedToLayerGroup(LayerGroup layerGroup) {
            Param.NotNull(layerGroup);
            // The layer may be in only one group at a time. The field is set first, then the
            // stored headers go in at positions 0 to n-1, followed by common cells, timelines and
            // time zones.
            Param.Check(myLayerGroup == null);
            myLayerGroup = layerGroup;

            for (int i = 0; i < myHeaders.Count; i++) {
                myLayerGroup.InsertHeader((Header) myHeaders[i], this, i);
            }
            foreach (CommonHeaderCell cell in myCommonHeaderCells) {
                myLayerGroup.AddCellToCommonHeader(cell.Cell, cell.SeparatorBefore);
            }
            foreach (Timeline timeline in myTimelines) {
                myLayerGroup.AddTimeline(timeline);
            }
            foreach (PriorityNode node in myTimeZones.GetNodes()) {
                myLayerGroup.AddTimeZoneOffset((TimeZoneOffset) node.Obj, node.Priority);
            }
        }

        public void OnRemovedFromLayerGroup(LayerGroup layerGroup) {
            // Only the current group can remove the layer. Everything is withdrawn from the group,
            // but the local lists stay, so a later join can replay them.
            Param.Check(myLayerGroup == layerGroup);

            foreach (Header header in myHeaders) {
                myLayerGroup.RemoveHeader(header);
            }
            foreach (CommonHeaderCell cell in myCommonHeaderCells) {
                myLayerGroup.RemoveCellFromCommonHeader(cell.Cell, cell.SeparatorBefore);
            }
            foreach (Timeline timeline in myTimelines) {
                myLayerGroup.RemoveTimeline(timeline);
            }
            foreach (PriorityNode node in myTimeZones.GetNodes()) {
                myLayerGroup.RemoveTimeZoneOffset((TimeZoneOffset) node.Obj, node.Priority);
            }
            myLayerGroup = null;
        }

        #endregion

        /// <summary>
        /// A cell the layer put into the layer group's common header.
        /// </summary>
        [Serializable]
        private class CommonHeaderCell {
            /// <summary>
            /// The flag is kept with the cell because the group's removal call needs it too.
            /// </summary>
            public readonly HeaderCell Cell;
            public readonly bool SeparatorBefore;

            public CommonHeaderCell(HeaderCell cell, bool separatorBefore) {
                Cell = cell;
                SeparatorBefore = separatorBefore;
            }
        }

        #region Private fields

        /// <summary>
        /// The value scale this layer is drawn against; it is fixed for the layer's whole life.
        /// </summary>
        private readonly ValueScale myValueScale;
        private readonly ChartContext myChartContext;
        private LayerGroup myLayerGroup = null;
        private GenerationSettings myGenerationSettings = null;

        /// <summary>
        /// The order here drives header order and the positions in the DOM and the saved XML.
        /// </summary>
        private ArrayList myLayerObjects = new ArrayList();
        /// <summary>
        /// Drawn from first to last, so the last entry is on top.
        /// </summary>
        private ArrayList myVisualObjects = new ArrayList();
        private ArrayList myVisualObjectsBelowGrid = new ArrayList();

        /// <summary>
        /// The headers and myHeaderOwners are parallel lists and always change at the same indexes.
        /// </summary>
        private ArrayList myHeaders = new ArrayList();
        private ArrayList myHeaderOwners = new ArrayList();
        private ArrayList myCommonHeaderCells = new ArrayList();

        /// <summary>
        /// Kept whether or not the layer is in a group, so a group joined later receives them.
        /// </summary>
        private ArrayList myTimelines = new ArrayList();
        private PriorityNodes myTimeZones = new PriorityNodes();

        /// <summary>
        /// Set on the first Dispose so that later calls return at once.
        /// </summary>
        private bool myIsDisposed = false;

        #endregion
    }
}
