/*
 * LayerGroup is a group of value Layers that share the same LayerPanel and the same
 * TimeScale. (In the UI there will be many LayerPanels stacked with a single time scale
 * below them all. The TimeScale and LayerPanels both belong to the same LayerPane).
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// The graphical representation of a set of Layers that should be viewed with same time scale.
    /// </summary>
    public class LayerGroup : ChartingComponent, DomObjectContainer, Saveable {

        #region Event-related declarations

        [NonSerializedEvent] public event LayerGroupChanged LayerGroupChanged;
        [NonSerializedEvent] public event LayersChanged LayerAdded, LayerRemoved;
        [NonSerializedEvent] public event VoidFunction LayerGroupDataChanged;

        /// <summary>
        /// This method fires a LayerGroupChanged event.
        /// </summary>
        protected void FireLayerGroupChanged() {
            if (LayerGroupChanged != null) {
                LayerGroupChanged(this);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a group that is not yet populated. Every argument must be non-null. The headers
        /// flag is copied straight into the field rather than through the ShowingHeaders setter,
        /// because there are no headers yet to add as children.
        /// </summary>
        public LayerGroup(ComponentHost host, TimeScale timeScale, SelectionManager selectionManager,
               ChartColors chartColors, ChartContext chartContext)
            : base(host, chartColors) {

            Param.NotNull(host, timeScale, selectionManager, chartColors, chartContext);

            // Connects to the time scale and hooks the shared events before anything else, so
            // later calls such as AddLayer can raise change notifications.
            CommonInit(timeScale, selectionManager, chartContext);
            myShowingHeaders = chartColors.ShowingHeaders;
        }

        /// <summary>
        /// Rebuilds a group from XML written by Save. The reader must be positioned on a LayerGroup
        /// element. valueScales is a parallel array: entry i is handed to the i-th Layer element
        /// read.
        /// </summary>
        public LayerGroup(Kit kit, ChartContext context, RenderingContext renderingContext,
                          XmlReader reader, IdToObjectMap sharedObjects, SelectionManager selectionManager,
                          ValueScale[] valueScales)
            : base(renderingContext.CreateNewComponentHost(), context.ChartColors) {

            Param.NotNull(context, renderingContext, reader, sharedObjects, selectionManager);

            // This time scale is taken from the chart context, unlike the other constructor, which
            // receives it as an argument.
            CommonInit(context.TimeScale, selectionManager, context);

            using (XmlReadBlock groupBlock = new XmlReadBlock(reader, "LayerGroup")) {
                // Only formats 1 and 2 are accepted; any other Version attribute fails the check.
                int version = int.Parse(groupBlock.GetAttribute("Version"));
                Param.Check(version == 1 || version == 2);

                // Format 2 adds a Properties block holding ShowingHeaders. Format 1 has no such
                // block, so headers default to shown.
                if (version >= 2) {
                    using (new XmlReadBlock(reader, "Properties")) {
                        ShowingHeaders = XmlUtils.ReadBoolElement(reader, "ShowingHeaders");
                    }
                } else {
                    ShowingHeaders = true;
                }

                using (new XmlReadBlock(reader, "Layers")) {
                    int i = 0;
                    // Reads Layer elements one after another until the reader reaches a different
                    // element. i counts them and also indexes valueScales.
                    while (reader.Name == Layer.XmlElementName) {
                        Layer l = new Layer(renderingContext, kit, context, reader, sharedObjects, valueScales[i], UndoBuffer.Get.PathManager);
                        // Header rearrangement is turned off while loading, so the saved header
                        // layout is kept.
                        AddLayer(l, false);
                        i++;
                    }
                    // The number of layers read must equal the number of value scales supplied.
                    // With too few scales the indexing above fails first; with too many this check
                    // fails.
                    Param.Check(i == valueScales.Length);
                }
            }
        }

        /// <summary>
        /// Shared setup for both constructors. Every handler hooked here is unhooked again in
        /// OnDisposed or DisconnectFromOutsideWorld.
        /// </summary>
        private void CommonInit(TimeScale timeScale, SelectionManager selectionManager, ChartContext chartContext) {
            ConnectToTimeScale(timeScale);
            mySelectionManager = selectionManager;
            myChartContext = chartContext;

            // mySelectionManager and myChartContext are assigned before this call. No explicit
            // SelectionChanged subscription is made here, unlike in ConnectTo; OnSelectionChanged
            // carries a ListensTo attribute that names mySelectionManager.
            EventBinder.Bind(this, typeof(LayerGroup));

            TabStop = true;
            // The group's layout depends on its children, which are the headers added in AddHeader
            // and ShowingHeaders.
            LayoutDependsOnChildren = true;

            // Resizing, a change of time display, or a change of colours all lead to a full
            // repaint through OnDataChanged.
            SizeChanged += OnSizeChanged;
            TimeDisplay.TimeDisplayChanged += OnTimeDisplayChanged;

            // The cleaner is built with a two-hour span. Render calls Touch on it after each
            // cached paint, and its CleanCache event drops the bitmap cache.
            myCacheCleaner = new CacheCleaner(TimeSpan.FromHours(2));
            myCacheCleaner.CleanCache += CleanCache;

            // Changing aggregation or other series properties alters the alternate shading in
            // IsAlternate, so a full repaint is requested.
            chartContext.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent += OnTimeSeriesPropertiesChanged;
        }

        private void OnTimeDisplayChanged() {
            OnDataChanged();
        }

        void OnSizeChanged(object sender, System.EventArgs args) {
            OnDataChanged();
        }

        protected override void OnChartColorsChanged() {
            base.OnChartColorsChanged();
            OnDataChanged();
        }

        #endregion
        #region Saving, deconstructing, connecting etc.

        /// <summary>
        /// Writes format version 2, which the XML constructor reads back. The order is
        /// ShowingHeaders inside Properties, then each layer in list order from bottom to top. The
        /// constructor depends on that same order to pair layers with value scales.
        /// </summary>
        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
            using (new XmlWriteBlock(writer, "LayerGroup")) {
                writer.WriteAttributeString("Version", "2");

                using (new XmlWriteBlock(writer, "Properties")) {
                    XmlUtils.WriteBoolElement(writer, "ShowingHeaders", ShowingHeaders);
                }

                using (new XmlWriteBlock(writer, "Layers")) {
                    foreach (Layer l in myLayers) {
                        l.Save(writer, sharedObjects, pathManager);
                    }
                }
            }
        }

        /// <summary>
        /// Undoes the external wiring that ConnectTo sets up. A time scale must be connected, or
        /// DisconnectFromTimeScale fails its state check. Clearing ChartColors is left to the base
        /// class.
        /// </summary>
        public void DisconnectFromOutsideWorld() {
            DisconnectFromTimeScale();

            mySelectionManager.SelectionChanged -= OnSelectionChanged;
            mySelectionManager = null;

            myChartContext.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= OnTimeSeriesPropertiesChanged;
            myChartContext = null;

            ChartColors = null;
        }

        /// <summary>
        /// Counterpart of DisconnectFromOutsideWorld. Unlike CommonInit, it subscribes to
        /// SelectionChanged explicitly. The group must currently be disconnected from any time
        /// scale.
        /// </summary>
        public void ConnectTo(TimeScale timeScale, SelectionManager selectionManager, ChartColors chartColors, ChartContext chartContext) {
            ConnectToTimeScale(timeScale);

            mySelectionManager = selectionManager;
            mySelectionManager.SelectionChanged += OnSelectionChanged;

            myChartContext = chartContext;
            ChartColors = chartColors;

            myChartContext.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent += OnTimeSeriesPropertiesChanged;
        }

        /// <summary>
        /// Removes everything this group registered with the time scale, including its own
        /// timelines and time zone offsets. The local lists are kept, so a later ConnectToTimeScale
        /// can register them again.
        /// </summary>
        public void DisconnectFromTimeScale() {
            Param.Check(myTimeScale != null, "Invalid state; not currently connected to a time scale.");

            myTimeScale.TimeScaleChanged -= OnDataChanged;
            myTimeScale.RemoveLayerGroup(this);

            // Only the time scale's registrations are removed here. myTimelines and myTimeZones
            // stay intact on purpose.
            foreach (Timeline t in myTimelines) {
                myTimeScale.RemoveTimeline(t);
            }

            foreach (PriorityNode tzo in myTimeZones.GetNodes()) {
                myTimeScale.RemoveTimeZoneOffset((TimeZoneOffset) tzo.Obj, tzo.Priority);
            }

            myTimeScale = null;
        }

        /// <summary>
        /// Fails if the group is already connected. Each timeline and time zone offset added
        /// through AddTimeline or AddTimeZoneOffset while disconnected is pushed to the new scale
        /// here, with its priority kept.
        /// </summary>
        public void ConnectToTimeScale(TimeScale timeScale) {
            Param.NotNull(timeScale);
            Param.Check(myTimeScale == null, "Invalid state; already connected to a time scale.");

            myTimeScale = timeScale;
            myTimeScale.TimeScaleChanged += OnDataChanged;
            myTimeScale.AddLayerGroup(this);

            foreach (Timeline t in myTimelines) {
                myTimeScale.AddTimeline(t);
            }

            foreach (PriorityNode tzo in myTimeZones.GetNodes()) {
                myTimeScale.AddTimeZoneOffset((TimeZoneOffset) tzo.Obj, tzo.Priority);
            }
        }

        /// <summary>
        /// Exposes layers under names built from their index, so position 0 (the bottom layer) is
        /// named "Layer #0".
        /// </summary>
        public void GetDomSubObjects(DomObjectCollection collection) {
            for (int i = 0; i < myLayers.Count; i++) {
                Layer subobject = (Layer) myLayers[i];
                collection.Add("Layer #" + i, subobject);
            }
        }

        #endregion

        #region Event handers and other selection- and focus-related functions

        [ListensTo("mySelectionManager", "SelectionChanged")]
        public void OnSelectionChanged(Object before, Object after) {
            ProcessSelectionChange(before);
            ProcessSelectionChange(after);

            LayerObject bel = GetSelectedLayerObjectFor(before);
            LayerObject ael = GetSelectedLayerObjectFor(after);

            // If two visual objects share the same owner, the owner is neither deselected nor
            // selected again.
            if (bel != ael) {
                if (bel != null) {
                    bel.OnDeselected();
                }

                if (ael != null) {
                    ael.OnSelected();
                }
            }

            // The new selection becomes the focused object of the group that owns it, which may be
            // a different group from this one.
            if (after is VisualObject) {
                ((VisualObject) after).Owner.Layer.LayerGroup.FocusedObject = (VisualObject) after;
            }
        }

        /// <summary>
        /// Repaints this group when the given object lives in one of its layers. A TimeScaleObject
        /// is shared across the time scale, so every group in the chart context repaints.
        /// </summary>
        private void ProcessSelectionChange(object obj) {
            if (obj is VisualObject) {
                if (((VisualObject) obj).Owner.Layer.LayerGroup == this) {
                    OnDataChanged();
                }
            } else if (obj is LayerObject) {
                if (((LayerObject) obj).Layer.LayerGroup == this) {
                    OnDataChanged();
                } else if (obj == this) {
                    FireFocusableAndSelectableChanged();
                }
            } else if (obj is TimeScaleObject) {
                //this LayerGroup or a chart may have been selected or deselected.
                foreach (LayerGroup x in this.ChartContext.LayerGroups) {
                    x.OnDataChanged();
                }
            }
        }

        /// <summary>
        /// Hit-tests from the last layer back to the first, so the topmost layer wins. A layer
        /// whose hit test throws is skipped and the search continues below it. Returns null when
        /// nothing is hit.
        /// </summary>
        public VisualObject GetObjectAt(int x, int y) {
            int n = myLayers.Count;

            for (int i = n - 1; i >= 0; i--) {
                Layer l = GetLayer(i);

                try {
                    VisualObject vo = l.GetObjectAt(x, y);

                    if (vo != null) {
                        return vo;
                    }
                }
                catch (Exception) {
                    //non-fatal exceptions should be ignored
                }
            }

            return null;
        }

        /// <summary>
        /// Builds a temporary rendering context from a fresh Graphics and returns the first time
        /// scale object, in collection order, that reports a hit.
        /// </summary>
        public TimeScaleObject GetTimeScaleObjectAt(int x, int y) {
            LayerGroupRenderingContext context;

            using (Graphics g = Host.CreateGraphics()) {
                context = new LayerGroupRenderingContext(g, Host.RenderingContext, this);

                foreach (TimeScaleObject tso in TimeScale.TimeScaleObjects) {
                    if (tso.IsHitAt(x, y, g, context)) {
                        return tso;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Maps a selection to its owning layer object: a LayerObject maps to itself, a
        /// VisualObject maps to its Owner, and anything else, including null, maps to null.
        /// </summary>
        public LayerObject GetSelectedLayerObjectFor(Object before) {
            if (before is LayerObject) {
                return before as LayerObject;
            } else if (before is VisualObject) {
                return (before as VisualObject).Owner;
            }
            return null;
        }

        /// <summary>
        /// A selection rectangle is drawn only when the group itself is the selection, which is
        /// what FocusedObject sets when focus is cleared.
        /// </summary>
        public override bool NeedsSelectionRectangle {
            get {
                return SelectionManager.SelectedObject == this;
            }
        }

        /// <summary>
        /// Gathers the colours already used by every layer, duplicates included, and lets
        /// ChartColors choose one to go with them.
        /// </summary>
        public Color[] GetGoodObjectColorWithAlternate() {
            ArrayList lst = new ArrayList();
            foreach (Layer l in myLayers) {
                lst.AddRange(l.GetUsedColors());
            }

            Color[] colors = (Color[]) lst.ToArray(typeof (Color));

            return ChartColors.GetGoodColorWithAlternate(colors);
        }

        #endregion
        #region Public API (related to layers, layergroups, selection and focus management)

        public SelectionManager SelectionManager {
            get {
                return mySelectionManager;
            }
        }

        /// <summary>
        /// Hooked to each layer's LayerChanged in InsertLayer. It forwards any layer change as a
        /// group change.
        /// </summary>
        public void OnLayerChanged(Layer l) {
            Param.NotNull(l);
            FireLayerGroupChanged();
        }

        /// <summary>
        /// Returns the layer's position in the stacking list, found with IndexOf. The result is 0
        /// for the bottom layer and -1 if the layer is not in this group.
        /// </summary>
        public int GetLayerHeight(Layer l) {
            Param.NotNull(l);
            return myLayers.IndexOf(l);
        }

        /// <summary>
        /// index may equal Count, which appends the layer as the new top. The layer must have a
        /// value scale and must not belong to any group. Listeners are notified only after the
        /// layer knows its group, and header-cell lifecycle objects are refreshed last so the new
        /// layer's objects are included.
        /// </summary>
        public void InsertLayer(int index, Layer l, bool rearrangeHeaders) {
            Param.NotNull(l);
            Param.NotNull(l.ValueScale);
            Param.Check(0 <= index && index <= myLayers.Count);
            Param.Check(!myLayers.Contains(l));
            Param.Check(l.LayerGroup == null);

            l.LayerChanged += OnLayerChanged;

            // The list is inserted into before OnAddedToLayerGroup is called, so the layer can
            // already be found through Layers during that callback.
            myLayers.Insert(index, l);

            l.OnAddedToLayerGroup(this);

            if (rearrangeHeaders) {
                l.RearrangeAllHeaders();
            }

            OnDataChanged();
            FireLayerGroupChanged();

            if (LayerAdded != null) {
                LayerAdded(this, l);
            }

            CheckAllLayerObjectsWithHeaderCellLifecycleManagement(myShowingHeaders && myIsActive);
        }

        /// <summary>
        /// Appends the layer to the end of the list, making it the top layer.
        /// </summary>
        public void AddLayer(Layer l, bool rearrangeHeaders) {
            InsertLayer(myLayers.Count, l, rearrangeHeaders);
        }

        public VisualObject FocusedObject {
            get {
                return myFocusedObject;
            }
            // value must be null or belong to one of this group's layers. A non-null focus becomes
            // the selection; clearing the focus selects the group itself.
            set {
                Param.Check(value == null || myLayers.Contains(value.Owner.Layer));
                myFocusedObject = value;

                // mySelectionManager is null after DisconnectFromOutsideWorld, so the focus can
                // still be set while the group is detached.
                if (mySelectionManager != null) {
                    if (myFocusedObject != null) {
                        mySelectionManager.SelectedObject = myFocusedObject;
                    } else {
                        mySelectionManager.SelectedObject = this;
                    }
                }

                OnDataChanged();
                FireFocusableAndSelectableChanged();
            }
        }

        public override void OnGotFocus(EventArgs e) {
            base.OnGotFocus(e);
            FireFocusableAndSelectableChanged();
        }

        public override bool NeedsFocusRectangle {
            get {
                return false;
            }
        }

        /// <summary>
        /// Clears the selection if it belongs to any layer of this group, not only the one being
        /// removed. This runs before the layer is removed, while its LayerGroup still points here.
        /// </summary>
        public void RemoveLayer(Layer l) {
            Param.Check(myLayers.Contains(l));

            // The field is cleared directly rather than through FocusedObject, so the selection is
            // not moved to the group before the checks below.
            if (myFocusedObject != null && myFocusedObject.Owner.Layer == l) {
                myFocusedObject = null;
            }

            if (mySelectionManager.SelectedObject is LayerObject) {
                if (((LayerObject) mySelectionManager.SelectedObject).Layer.LayerGroup == this) {
                    mySelectionManager.SelectedObject = null;
                }
            } else if (mySelectionManager.SelectedObject is VisualObject) {
                if (((VisualObject) mySelectionManager.SelectedObject).Owner.Layer.LayerGroup == this) {
                    mySelectionManager.SelectedObject = null;
                }
            }

            // The layer is unhooked only after it has left the list and been told about the
            // removal, and notifications are sent afterwards.
            myLayers.Remove(l);

            l.OnRemovedFromLayerGroup(this);
            l.LayerChanged -= OnLayerChanged;
            OnDataChanged();
            FireLayerGroupChanged();

            if (LayerRemoved != null) {
                LayerRemoved(this, l);
            }
        }

        /// <summary>
        /// The last element of myLayers is the top layer. Returns null when the group has no
        /// layers.
        /// </summary>
        public Layer TopLayer {
            get {
                if (myLayers.Count > 0) {
                    return (Layer) myLayers[myLayers.Count - 1];
                }
                return null;
            }
        }

        /// <summary>
        /// position is a final index in the list, with 0 at the bottom and Count-1 at the top. The
        /// two value scales are invalidated only when the top layer's scale changes, because
        /// horizontal grid lines follow the top layer's scale. For example, with layers A, B and C,
        /// moving C to position 0 makes B the top.
        /// </summary>
        public void SetLayerZOrder(Layer layer, int position) {
            Param.PartOf(myLayers, layer);
            Param.Check(0 <= position && position < myLayers.Count);

            // The layer is known to be in the list, so TopLayer cannot be null here.
            ValueScale prevTop = TopLayer.ValueScale;
            myLayers.Remove(layer);
            myLayers.Insert(position, layer);
            ValueScale newTop = TopLayer.ValueScale;

            OnDataChanged();
            FireLayerGroupChanged();

            if (prevTop != newTop) {
                prevTop.Invalidate();
                newTop.Invalidate();
            }
        }

        /// <summary>
        /// Moves the layer to the end of the list. Unlike SetLayerZOrder, it invalidates both
        /// scales even when the layer was already on top.
        /// </summary>
        public void BringToTop(Layer layer) {
            Param.PartOf(myLayers, layer);

            ValueScale prevtop = TopLayer.ValueScale;
            myLayers.Remove(layer);
            myLayers.Add(layer);
            ValueScale newTop = layer.ValueScale;

            OnDataChanged();
            FireLayerGroupChanged();
            prevtop.Invalidate();
            newTop.Invalidate();
        }

        /// <summary>
        /// Repaints the group and then each distinct value scale used by its layers.
        /// </summary>
        public void UpdateWithDependants() {
            Update();
            foreach (ValueScale vs in ValueScales) {
                vs.Update();
            }
        }

        /// <summary>
        /// Chooses which bars get the alternate shading for each aggregation. Daily bars are shaded
        /// in odd months, so March is shaded and April is not. Weekly and monthly bars are shaded
        /// in odd years.
        /// </summary>
        private bool IsAlternate(DateTime t) {
            Aggregation aggregation = myChartContext.TimeSeriesProperties.Aggregation;
            AggregationType aggrType = aggregation.AggregationType;

            switch (aggrType) {
                // Tick and bid/ask/trade series are turned away earlier by
                // RenderAlternatePeriodsBackground.
                case AggregationType.BidsAsksAndTrades:
                case AggregationType.Tick:
                    // cannot happen due to check later
                    // but has to be specified to avoid compiler warning
                    return false;

                case AggregationType.Intraday:
                    return IsIntradayAlternate(t);

                case AggregationType.Daily:
                    return t.Month % 2 == 1;

                case AggregationType.Weekly:
                    return t.Year % 2 == 1;

                case AggregationType.Monthly:
                    return t.Year % 2 == 1;

                default:
                    //should never happen since aggrType is an enum
                    return false;
            }
        }

        /// <summary>
        /// Intraday bars alternate by trading session, using the timeline's sessions or the default
        /// table when the timeline has none. A session index is found for the bar's time under the
        /// highest-priority time zone offset, and even indexes are shaded.
        /// </summary>
        private bool IsIntradayAlternate(DateTime t) {
            CanonicalSession[] sess = myTimeScale.GetTimeline().GetSessions();
            if (sess == null) {
                sess = CanonicalSession.DEFAULT_TRADING_SESSIONS;
            }

            // for us to be able to overlap sessions on Sunday/Monday night we adjust the index accordingly
            int session = TimeToSession.GetSessionToWhichTimeBelongs(t, myTimeScale.GetHighestPriorityTimeZoneOffset(t),
                                                                     sess);

            // With an odd number of sessions, the last session of one week and the first of the
            // next would both be even. Adding the session count in odd weeks flips the parity.
            // With 3 sessions, week 0 gives 0, 1, 2 and week 1 gives 3, 4, 5, so shading keeps
            // alternating across the week boundary.
            if ((sess.Length & 1) != 0) {
                // number of sessions is odd
                long weekNum = ((t - ourSundayLongAgo).Ticks - TimeSpan.TicksPerMinute * sess[0].StartingMinuteOfWeek)/
                        (TimeSpan.TicksPerDay * 7);
                // weekNum counts whole weeks since the reference Sunday, shifted by the first
                // session's starting minute of the week, so a new week begins where that session
                // starts.
                if ((weekNum & 1) != 0) {
                    session += sess.Length;
                }
            }

            return (session % 2) == 0;
        }

        /// <summary>
        /// Fills the given band with the alternate-period colour, and the brush is disposed after
        /// use.
        /// </summary>
        private void MarkAlternateRegion(Graphics g, Rectangle rect) {
            using (Brush b = new SolidBrush(ChartColors.AlternateTradingPeriodsColor)) {
                g.FillRectangle(b, rect);
            }
        }

        /// <summary>
        /// Walks the bars from the one at or before the left edge up to the right edge. Each run of
        /// consecutive alternate bars is painted as a single full-height band.
        /// </summary>
        private void RenderAlternatePeriodsBackground(Graphics g, RenderingContext context) {
            AggregationType aggrType = myChartContext.TimeSeriesProperties.Aggregation.AggregationType;

            // Tick and bid/ask/trade series have no alternate shading.
            if (aggrType == AggregationType.BidsAsksAndTrades || aggrType == AggregationType.Tick) {
                return;
            }

            TimeScaleRenderingContext tscontext = myTimeScale.GetTimeScaleRenderingContext(g, context);

            DateTime left = tscontext.XTODateTime(0);
            DateTime right = tscontext.XTODateTime(context.GetClientSize(this).Width);

            TimeIterator it = myTimeScale.GetTimeline().GetSmallerOrEqualTimeIterator(left);

            bool inInterval = false;
            DateTime alternateStart = left; //this anyway would get overridden when we encounter the first alternate bar

            while (it.Time <= right) {
                if (IsAlternate(it.Time)) {
                    if (!inInterval) {
                        alternateStart = it.Time;
                        inInterval = true;
                    }
                }
                else if (inInterval) {
                    // A run of alternate bars ends at the first non-alternate bar. The band
                    // reaches from the run's first bar to the x of that bar.
                    int alternateStartX = tscontext.DateTimeToX(alternateStart);
                    int endsX = tscontext.DateTimeToX(it.Time);
                    using (Brush brush = 
                        new SolidBrush(Color.FromArgb(25, ChartColors.Foreground))) {
                        MarkAlternateRegion(g, new Rectangle(alternateStartX, 0, endsX - alternateStartX,
                                                             context.GetClientSize(this).Height));
                    }
                    inInterval = false;
                }

                it.Increment();
            }

            // A run that is still open after the loop ends at the first bar past the right edge,
            // which may extend beyond the visible area.
            if (inInterval) {
                int alternateStartX = tscontext.DateTimeToX(alternateStart);
                int endsX = tscontext.DateTimeToX(it.Time);
                MarkAlternateRegion(
                    g,
                    new Rectangle(alternateStartX, 0, endsX - alternateStartX, context.GetClientSize(this).Height));
            }
        }

        /// <summary>
        /// Paints in a fixed order: background, alternate shading, each layer's below-grid content,
        /// the grid, time scale objects, then each layer's above-grid content. Every step swallows
        /// its own exceptions, so one failing layer or step does not stop the rest.
        /// </summary>
        private void RenderInternal(Graphics g, RenderingContext context) {
            ChartColors.BackgroundPainter.PaintBackground(g, this, context);

            // Shading is skipped for forced black-and-white output, and also when the alternate
            // colour has the same ARGB value as the background, since it would not be visible.
            if (!context.IsForcedBW && 
                ChartColors.AlternateTradingPeriodsColor.ToArgb()!=ChartColors.Background.ToArgb()) {                
                RenderAlternatePeriodsBackground(g, context);
            }
            var isPartOfActiveForm = Host.IsPartOfActiveForm();
            // With no layers, only the background and the shading are painted. There is no grid
            // and there are no time scale objects.
            if (myLayers.Count != 0) {
                foreach (Layer l in myLayers) {
                    try {
                        l.DrawContentBelowGrid(g, context, isPartOfActiveForm);
                    }
                    catch (Exception) {
                        //non-fatal exceptions should be ignored
                    }
                }

                try {   
                    DrawGrid(g, context);
                }
                catch (Exception) {    
                    //non-fatal exceptions should be ignored
                }

                try {    
                    DrawTimeScaleObjects(g, context, isPartOfActiveForm);
                }
                catch (Exception) {
                    //non-fatal exceptions should be ignored
                }
                foreach (Layer l in myLayers) {
                    try {
                        l.DrawContentAboveGrid(g, context, isPartOfActiveForm);
                    }
                    catch (Exception) {
                        //non-fatal exceptions should be ignored
                    }
                }
            }
        }

        /// <summary>
        /// Screen painting goes through a cached bitmap, and only its invalid region is redrawn.
        /// Print contexts always render directly. Objects being manipulated and the active tool's
        /// hook are drawn on top of the cache on every paint, so they never get stored in it.
        /// </summary>
        public override void Render(Graphics g, RenderingContext context) {
            bool focused = IsPartOfActiveForm();
            ManipulableObject manipulatedObject = GetManipulatedObject();

            if (context is PrintRenderingContext) {
                RenderInternal(g, context);
            }
            else {
                // if the canvas's is up to date
                if (myCanvas != null && myCanvasInvalidRegion.IsEmpty && myCanvas.Size == context.GetClientSize(this)) {
                    // nothing to do
                }
                else {
                    // A size change throws away the cache, and a fresh bitmap is built below for
                    // the new size.
                    if (myCanvas != null && myCanvas.Size != context.GetClientSize(this)) {
                        myCanvas.Dispose();
                        myCanvas = null;
                    }

                    Size size = context.GetClientSize(this);
                    if (myCanvas == null) {
                        // A zero-sized client area cannot hold a bitmap. The method then returns
                        // without drawing anything, including the overlays below.
                        if (size.Height == 0 || size.Width == 0) {
                            return;
                        }
                        myCanvas = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
                        // A new bitmap has no valid content, so all of it is marked invalid.
                        myCanvasInvalidRegion = new Rectangle(new Point(0, 0), size);
                    }
                    else {
                        // Invalid regions can be larger than the canvas, for example the 30000 by
                        // 30000 marker, so they are trimmed to the bitmap first.
                        myCanvasInvalidRegion = Rectangle.Intersect(myCanvasInvalidRegion,
                                                                    new Rectangle(new Point(0, 0), size));
                    }

                    using (Graphics buffer = Graphics.FromImage(myCanvas)) {
                        // Clipping to the invalid region keeps the rest of the cached pixels as
                        // they were.
                        buffer.Clip = new Region(myCanvasInvalidRegion);
                        RenderInternal(buffer, context);
                    }

                    // Resetting to empty here is what makes the next paint reuse the bitmap.
                    // OnDataChanged(from, to) also checks this value against the whole-canvas
                    // marker.
                    myCanvasInvalidRegion = Rectangle.Empty;
                }

                // Ranges are recorded only when painting through the host's own rendering context.
                // That is the context OnDataChangedLater compares against to decide whether a
                // partial repaint is still valid.
                if (context == Host.RenderingContext) {
                    myCachedScaleRanges.Clear();
                    foreach (ValueScale vs in ValueScales) {
                        ValueScaleRenderingContext vsrc = vs.GetValueScaleRenderingContext(g, context);
                        myCachedScaleRanges[vs] = new DoubleRange(vsrc.MinValue, vsrc.MaxValue);
                    }
                }

                g.DrawImageUnscaled(myCanvas, 0, 0);

                // Each cached paint tells the cache cleaner the bitmap is in use, which holds off
                // its CleanCache call.
                myCacheCleaner.Touch();
            }

            #region Draw manipulated objects (to annotate the manipulation tool reactions)
            // A layer object being manipulated is drawn from its layer's above-grid list and then
            // its below-grid list. Only visual objects owned by that layer object are drawn, and
            // only when the layer belongs to this group.
            if (manipulatedObject is LayerObject) {
                LayerObject layerObject = (LayerObject) manipulatedObject;

                if (layerObject.Layer != null && layerObject.Layer.LayerGroup == this) {
                    foreach (VisualObject o in layerObject.Layer.VisualObjects) {
                        if (o.Owner == layerObject) {
                            // The selected visual object is drawn in selected mode, and every
                            // other object in normal mode.
                            VisualObjectPaintMode voPaintMode = (mySelectionManager.SelectedObject == o)
                                                                    ? VisualObjectPaintMode.Selected
                                                                    : VisualObjectPaintMode.Normal;
                            LayerRenderingContext lrc = o.Owner.Layer.GetLayerRenderingContext(g, context);

                            try {
                                o.Draw(g, lrc, voPaintMode, focused);
                            }
                                // draw above grid 
                            catch (Exception) {
                                //non-fatal exceptions should be ignored
                            }
                        }
                    }
                    foreach (VisualObject o in layerObject.Layer.VisualObjectsBelowGrid) {
                        if (o.Owner == layerObject) {
                            VisualObjectPaintMode voPaintMode = (mySelectionManager.SelectedObject == o)
                                                                    ? VisualObjectPaintMode.Selected
                                                                    : VisualObjectPaintMode.Normal;
                            LayerRenderingContext lrc = o.Owner.Layer.GetLayerRenderingContext(g, context);

                            try {
                                o.Draw(g, lrc, voPaintMode, focused);
                            }
                                // draw below grid
                            catch (Exception) {
                                //non-fatal exceptions should be ignored
                            }
                        }
                    }
                }
            } else if (manipulatedObject is TimeScaleObject) {
                // A manipulated time scale object is drawn only here, because DrawTimeScaleObjects
                // skips it when painting into the cache.
                TimeScaleObject timeScaleObject = (TimeScaleObject) manipulatedObject;
                LayerGroupRenderingContext lgrc = new LayerGroupRenderingContext(g, context, this);
                VisualObjectPaintMode voPaintMode =
                    (SelectionManager.SelectedObject == timeScaleObject) ? VisualObjectPaintMode.Selected :
                                                                           VisualObjectPaintMode.Normal;
                try {
                    timeScaleObject.Draw(g, lgrc, voPaintMode, focused);
                }
                catch (Exception) {
                    //non-fatal exceptions should be ignored
                }
            }
            #endregion

            // The tool hook runs last, so whatever it draws appears above everything else.
            if (myChartContext.ActiveTool() != null) {
                myChartContext.ActiveTool().PaintHook(this, g, context);
            }
        }
        #endregion

        #region Caching-related management

        /// <summary>
        /// Raised by the cache cleaner. It frees the bitmap, marks everything invalid, and forgets
        /// the cached scale ranges, so the next paint rebuilds the cache from scratch. Nothing
        /// happens when there is no bitmap.
        /// </summary>
        private void CleanCache() {
            if (myCanvas != null) {
                myCanvas.Dispose();
                myCanvas = null;
                myCanvasInvalidRegion = new Rectangle(0, 0, 30000, 30000);

                myCachedScaleRanges.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Returns the object the active tool is manipulating, or null when no tool is active.
        /// </summary>
        public ManipulableObject GetManipulatedObject() {
            if (myChartContext.ActiveTool() != null) {
                return myChartContext.ActiveTool().GetManipulatedObject();
            }
            return null;
        }

        #region Data redraw invalidation

        /// <summary>
        /// Full repaint. The 30000 by 30000 rectangle works as a "whole canvas" marker: Render
        /// trims it to the bitmap size, and the ranged overload compares against it.
        /// </summary>
        public void OnDataChanged() {
            //mark the whole cached_layers object for re-painting
            myCanvasInvalidRegion = new Rectangle(0, 0, 30000, 30000);
            Invalidate();

            if (LayerGroupDataChanged != null) {
                LayerGroupDataChanged();
            }
        }

        /// <summary>
        /// Partial repaint for a time range. Calls made within one message are merged into a single
        /// min..max range, which OnDataChangedLater handles after the current message. For example,
        /// calls for 10:00–10:05 and then 09:50–10:01 leave 09:50–10:05 pending.
        /// </summary>
        public void OnDataChanged(DateTime from, DateTime to) {
            Param.Check(from <= to);

            // If a full repaint is already pending, or there is no cache to patch, a range adds
            // nothing and the call falls back to a full repaint.
            if (myCanvasInvalidRegion == new Rectangle(0, 0, 30000, 30000) || myCanvas == null) {
                /*
                 * if the invalid region is already the whole canvas or
                 * the canvas is set to null, no need to store specifics
                 */
                OnDataChanged();
                return;
            }

            // DateTime.MinValue as the start of the range is treated as "everything changed".
            if (from == DateTime.MinValue) {
                OnDataChanged();
                return;
            }

            // While a deferred call is pending, the recorded range only grows.
            if (myDataChangedLaterPosted) {
                if (from < myDataChangedMin) {
                    myDataChangedMin = from;
                }

                if (to > myDataChangedMax) {
                    myDataChangedMax = to;
                }
            } else {
                myDataChangedMin = from;
                myDataChangedMax = to;

                // Only the first call in a batch posts the deferred handler. The flag stops later
                // calls from posting it again.
                MessageQueuePoster.CallAfterCurrentMessageIsProcessed(new VoidFunction(OnDataChangedLater));
                myDataChangedLaterPosted = true;
            }

            // Listeners hear about every ranged change at once, even though the repaint itself is
            // deferred.
            if (LayerGroupDataChanged != null) {
                LayerGroupDataChanged();
            }
        }

        /// <summary>
        /// Creates the poster on first use, with OnDataChangedLater as its callback and a 5000
        /// value. OnDisposed disposes it.
        /// </summary>
        private void initOnDataChangedLaterPoster() {
            if (myOnDataChangedLaterPoster == null) {
                myOnDataChangedLaterPoster = new LocalMessageQueuePoster(
                    new VoidFunction(OnDataChangedLater), 5 * 1000);
            }
        }

        private void deinitOnDataChangedLaterPoster() {
            if (myOnDataChangedLaterPoster != null) {
                myOnDataChangedLaterPoster.Dispose();
                myOnDataChangedLaterPoster = null;
            }
        }

        private void postOnDataChangedLater() {
            initOnDataChangedLaterPoster();
            myOnDataChangedLaterPoster.Post();
        }

        /// <summary>
        /// Deferred half of OnDataChanged(from, to). It turns the pending time range into a pixel
        /// rectangle and invalidates only that area. It falls back to a full repaint when the
        /// cached scale ranges no longer match, and does nothing when the range is off-screen.
        /// </summary>
        private void OnDataChangedLater() {
            // The flag is cleared first, so a ranged change that arrives during or after this call
            // posts a fresh deferred call.
            myDataChangedLaterPosted = false;

            // The post can run after the group or its time scale has been disposed or detached,
            // and in that case there is nothing left to paint.
            if (IsDisposed || myTimeScale == null || myTimeScale.IsDisposed) {
                return;
            }

            //get a snapshot since it can change under us 
            DateTime min = myDataChangedMin;
            DateTime max = myDataChangedMax;

            //we may redraw the whole panel if the value scales ranges have changed
            Size size = Host.RenderingContext.GetClientSize(this);
            Rectangle wholeCanvasRectangle = new Rectangle(new Point(0, 0), size);
            // If the invalid region already covers the whole client area, a full repaint is
            // pending and a partial one would add nothing.
            if (myCanvasInvalidRegion.Contains(wholeCanvasRectangle)) {
                return;
            }

            using (Graphics g = Host.CreateGraphics()) {
                #region determine whether we've changed our scales's ranges
                /*
                 * We've changed our scales's ranges if we don't have the same ranges that we render
                 * currently cached appearance with. 
                 */
                bool changedScaleRanges = true;
                // The flag stays true only when every value scale has a cached range equal to its
                // current minimum and maximum. A scale with no cached range, or with a different
                // range, sets it false and forces a full repaint, because values would be drawn at
                // other heights. With no value scales, it stays true.
                foreach (ValueScale vs in ValueScales) {
                    object range = myCachedScaleRanges[vs];


                    if (range != null) {
                        DoubleRange cachedRange = (DoubleRange) range;
                        ValueScaleRenderingContext vsrc = vs.
                            GetValueScaleRenderingContext(g, Host.RenderingContext);
                        if (cachedRange.From == vsrc.MinValue && cachedRange.To == vsrc.MaxValue) {
                            continue;
                        }

                        changedScaleRanges = false;
                        break;
                    }

                    changedScaleRanges = false;
                    break;
                }

                if (!changedScaleRanges) {
                    OnDataChanged();
                    return;
                }
                #endregion

                TimeScaleRenderingContext tscontext = myTimeScale.GetTimeScaleRenderingContext(g, Host.RenderingContext);
                DateTime leftmostDateTimeOnCurrentPanel = tscontext.XTODateTime(0);
                // The last visible column is Width - 1, so the visible time span is inclusive of
                // both edges.
                DateTime rightmostDateTimeOnCurrentPanel = tscontext.XTODateTime(tscontext.ClientSize.Width - 1);

                // If the changed span lies entirely outside the visible time span, nothing on
                // screen needs repainting.
                if (rightmostDateTimeOnCurrentPanel < min || max < leftmostDateTimeOnCurrentPanel) {
                    /*
                     * None of the data that could have changed is currently displayed on 
                     * this panel, so don't need to re-paint anything.
                     */
                    return;
                }

                // When the change starts after the left edge, the rectangle begins at its x minus
                // the highlight size, so highlights around the first bar are repainted too.
                // Otherwise it starts at 0. On the right it adds the width of the last bar plus
                // the highlight size, or uses the full width.
                int leftPixel = (leftmostDateTimeOnCurrentPanel < min)
                                    ? tscontext.DateTimeToX(min) - DrawingTweaks.HighlightSize
                                    : 0;
                int rightPixel = (max < rightmostDateTimeOnCurrentPanel)
                                     ? tscontext.DateTimeToX(max) + tscontext.GetBarWidth(max) +
                                       DrawingTweaks.HighlightSize
                                     : tscontext.ClientSize.Width;

                Rectangle rect = new Rectangle(leftPixel, 0, rightPixel - leftPixel, size.Height);
                // The band is merged into any region still waiting for Render, so two partial
                // updates made before a paint are both redrawn.
                if (myCanvasInvalidRegion.IsEmpty) {
                    myCanvasInvalidRegion = rect;
                }
                else {
                    myCanvasInvalidRegion = Rectangle.Union(myCanvasInvalidRegion, rect);
                }

                Invalidate(rect);
            }
        }
        #endregion

        #region Specialized layers stuff
        /// <summary>
        /// The timeline is always recorded locally, and it is forwarded to the time scale only
        /// while one is connected. ConnectToTimeScale forwards it later if not.
        /// </summary>
        public void AddTimeline(Timeline t) {
            Param.NotNull(t);
            myTimelines.Add(t);
            if (myTimeScale != null) {
                myTimeScale.AddTimeline(t);
            }
        }

        /// <summary>
        /// The timeline must be one added through AddTimeline.
        /// </summary>
        public void RemoveTimeline(Timeline t) {
            Param.NotNull(t);
            Param.PartOf(myTimelines, t);
            myTimelines.Remove(t);
            if (myTimeScale != null) {
                myTimeScale.RemoveTimeline(t);
            }
        }

        /// <summary>
        /// Offsets are kept together with their priority in myTimeZones, so connecting and
        /// disconnecting can register and unregister each one with the same priority.
        /// </summary>
        public void AddTimeZoneOffset(TimeZoneOffset offset, VisualObjectPriority priority) {
            Param.NotNull(offset);
            myTimeZones.Add(offset, priority);
            if (myTimeScale != null) {
                myTimeScale.AddTimeZoneOffset(offset, priority);
            }
        }

        /// <summary>
        /// The priority passed here should be the one used when the offset was added, since removal
        /// uses both the offset and the priority.
        /// </summary>
        public void RemoveTimeZoneOffset(TimeZoneOffset offset, VisualObjectPriority priority) {
            Param.NotNull(offset);
            myTimeZones.Remove(offset, priority);
            if (myTimeScale != null) {
                myTimeScale.RemoveTimeZoneOffset(offset, priority);
            }
        }
        #endregion

        #region Time scale stuff
        /// <summary>
        /// Draws every time scale object except the one being manipulated, which Render draws on
        /// top instead. The selected object is drawn in selected mode.
        /// </summary>
        public void DrawTimeScaleObjects(Graphics g, RenderingContext context, bool focused) {
            ICollection c = TimeScale.TimeScaleObjects;
            if (c.Count == 0) {
                return;
            }
            LayerGroupRenderingContext lgrc = new LayerGroupRenderingContext(g, context, this);

            foreach (TimeScaleObject tso in c) {
                // GetManipulatedObject returns null when no tool is active, so every time scale
                // object is then drawn.
                if (tso !=
                    GetManipulatedObject()) {
                    VisualObjectPaintMode paintMode = (SelectionManager.SelectedObject == tso) ?
                        VisualObjectPaintMode.Selected :
                        VisualObjectPaintMode.Normal;
                    tso.Draw(g, lgrc, paintMode, focused);
                }
            }
        }

        /**
        * Draw grid.
        */
        private void DrawGrid(Graphics g, RenderingContext context) {
            // Clip the boundaries
            RectangleF clip = g.VisibleClipBounds;

            // The shared grid pen is cloned, so forcing it to black for black-and-white output
            // does not change the chart's own pen. The clone is disposed when the using block
            // ends.
            using (Pen pen = (Pen) ChartColors.GridPen.Clone()) {
            if(context.IsForcedBW) pen.Color = Color.Black;

            //calculate client size of layergroup
            Size size = context.GetClientSize(this);

            // Vertical lines come from the time scale's computed entries, and each line spans the
            // full height of the group.
            TimeScaleRenderingContext tscontext = myTimeScale.GetTimeScaleRenderingContext(g, context);

            TimeScale.TimeScaleEntry[] tsentries = myTimeScale.ComputeScale(g, tscontext);

            if (ChartColors.DrawGridLinesOptions.IsDrawingVertical) {
                for (int i = 0; i < tsentries.Length; i++) {
                    int x = tsentries[i].X;

                    // Lines whose x falls outside the visible clip bounds are skipped.
                    if (clip.Left <= x && x <= clip.Right) {
                        g.DrawLine(pen, x, 0, x, size.Height);
                    }
                }
            }

            /*
             * Horizontal grid lines follow the value scale of the top layer.
             */

            if (myLayers.Count > 0 && ChartColors.DrawGridLinesOptions.IsDrawingHorizontal) {
                // The last layer in the list is the top layer. Its value scale alone decides where
                // horizontal lines go.
                ValueScale vs = GetLayer(myLayers.Count - 1).ValueScale;
                ValueScaleRenderingContext vscontext = vs.GetValueScaleRenderingContext(g, context);

                ValueScaleRange vsrange = vs.ComputeDisplayedPrices(g, vscontext);
                // Lines run from From, stepping by Step, while below To, so To itself gets no
                // line. For example, From 100, To 130 and Step 10 draw lines at 100, 110 and 120.
                for (double v = vsrange.From; v < vsrange.To; v += vsrange.Step) {
                    float y = vs.ValueToY(v, vscontext);

                    try {
                        g.DrawLine(pen, 0, y, size.Width, y);
                    }
                    catch (Exception) {
                        // for some reason GDI+ sometime throws an exception here,
                        // most probably caused by overflow in transforms.
                        // so, just ignore it rather than crash the program
                    }
                }
            }
            }
        } // DrawGrid

        #endregion

        #region various properties

        /// <summary>
        /// This is the TimeScale that this closed_layergroup is associated with.
        /// </summary>
        public TimeScale TimeScale {
            get {
                return myTimeScale;
            }
        }

        /// <summary>
        /// The live list of layers, from bottom to top. Layers should be added and removed through
        /// InsertLayer, AddLayer and RemoveLayer, so their events and back-references stay
        /// consistent.
        /// </summary>
        public IList Layers {
            get {
                return myLayers;
            }
        }

        /// <summary>
        /// Builds a new list each time, with each value scale once, in the order its first layer
        /// appears. Layers that share a scale contribute it only once.
        /// </summary>
        public IList ValueScales {
            get {
                ArrayList result = new ArrayList();
                foreach (Layer l in myLayers) {
                    if (!result.Contains(l.ValueScale)) {
                        result.Add(l.ValueScale);
                    }
                }

                return result;
            }
        }

        public int GetLayerCount() {
            return myLayers.Count;
        }

        /// <summary>
        /// n counts from the bottom, so GetLayer(GetLayerCount() - 1) is TopLayer.
        /// </summary>
        public Layer GetLayer(int n) {
            return (Layer) myLayers[n];
        }

        #endregion

        /// <summary>
        /// Tear-down order: stop the deferred poster and the cache cleaner, unbind events, then,
        /// with layout suspended, dispose layers and the bitmap, detach from the time scale if
        /// connected, and drop the chart context subscription. The base class runs last.
        /// </summary>
        public override void OnDisposed() {
            deinitOnDataChangedLaterPoster();

            myCacheCleaner.CleanCache -= CleanCache;
            myCacheCleaner.Dispose();

            EventBinder.Unbind(this, typeof(LayerGroup));

            SuspendLayout();

            foreach (Layer l in myLayers) {
                l.Dispose();
            }

            if (myCanvas != null) {
                myCanvas.Dispose();
                myCanvas = null;
            }

            // DisconnectFromOutsideWorld may already have detached the time scale, and
            // DisconnectFromTimeScale would fail its check if called again.
            if (myTimeScale != null) {
                DisconnectFromTimeScale();
            }

            if (myChartContext != null) {
                myChartContext.TimeSeriesProperties.TimeSeriesPropertiesChangedEvent -= OnTimeSeriesPropertiesChanged;
                myChartContext = null;
            }

            TimeDisplay.TimeDisplayChanged -= OnTimeDisplayChanged;

            ResumeLayout();

            base.OnDisposed();
        }

        /// <summary>
        /// Top and bottom margins start at half the height of an "H" in the group's font. Each
        /// layer can raise either margin, and the top margin is also pushed below the last header
        /// when headers are shown.
        /// </summary>
        public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom) {
            float gap = g.MeasureString("H", Font).Height/2;
            top = bottom = gap;

            float largestHeight = context.GetClientSize(this).Height;
            // The bottom margin shrinks on short panels. With a gap of 7, panels 105 high or more
            // keep 7, panels 70 high or less get 0, and a panel 90 high gets 7 × 20 / 35 = 4.
            float dontBreakAbove = bottom*15;
            float breakUnder = bottom*10;

            if (largestHeight <= dontBreakAbove) {
                if (largestHeight > breakUnder) {
                    bottom = (float) (bottom*(largestHeight - breakUnder)/(dontBreakAbove - breakUnder));
                }
                else {
                    bottom = 0;
                }
            }

            float t, b;
            foreach (Layer l in myLayers) {
                l.GetMargins(g, context, out t, out b);
                if (t > top) {
                    top = t;
                }

                if (b > bottom) {
                    bottom = b;
                }
            }

            // myHeaders is laid out top-down by DoLayout, so the last header is the lowest one,
            // and plotted content starts one pixel below it.
            if (myHeaders.Count != 0 && myShowingHeaders) {
                Header h = (Header) myHeaders[myHeaders.Count - 1];

                Rectangle r = context.GetBounds(h);

                if (r.Bottom + 1 > top) {
                    top = r.Bottom + 1;
                }
            }
        }

        public Color GetHeaderBorderColor() {
            return ChartColors.Foreground;
        }

        /// <summary>
        /// Returns the header's index in myHeaders, which is also its stacking order from the top.
        /// The header must be registered.
        /// </summary>
        public int GetHeaderPosition(Header header) {
            Param.NotNull(header);
            Param.Check(myHeaders.Contains(header));

            return myHeaders.IndexOf(header);
        }

        /// <summary>
        /// Appends the header after all others. It becomes a visible child only while headers are
        /// shown, but it is always recorded in the list.
        /// </summary>
        public void AddHeader(Header header) {
            Param.NotNull(header);
            Param.Check(!myHeaders.Contains(header));

            myHeaders.Add(header);

            if (myShowingHeaders) {
                AddChild(header);
            }
        }

        /// <summary>
        /// Places the header after the layer's existing headers.
        /// </summary>
        public void AddHeader(Header header, Layer layer) {
            InsertHeader(header, layer, layer.NumHeaders);
        }

        /// <summary>
        /// position is relative to the layer's own headers. The header counts of all layers below
        /// it are added to get the index in the shared list. For example, with layers A (2
        /// headers), B (1) and C, position 0 for C becomes index 3.
        /// </summary>
        public void InsertHeader(Header header, Layer layer, int position) {
            Param.NotNull(header);
            Param.Check(!myHeaders.Contains(header));
            Param.Check(myLayers.Contains(layer));

            foreach (Layer l in myLayers) {
                if (l == layer) {
                    break;
                }

                position += l.NumHeaders;
            }

            myHeaders.Insert(position, header);

            if (myShowingHeaders) {
                AddChild(header);
            }
        }

        public void RemoveHeader(Header header) {
            Param.NotNull(header);
            Param.Check(myHeaders.Contains(header));

            myHeaders.Remove(header);

            if (myShowingHeaders) {
                RemoveChild(header);
            }
        }

        public void LayoutHeaders(Graphics g, RenderingContext c) {
            foreach (Header h in myHeaders) {
                h.DoLayout(g, c);
            }
        }

        /// <summary>
        /// New hosts come from the same rendering context as this group's host.
        /// </summary>
        public ComponentHost NewHost() {
            return Host.RenderingContext.CreateNewComponentHost();
        }

        public void InvalidateCommonHeader() {
            if (myCommonHeader != null) {
                myCommonHeader.Invalidate();
            }
        }

        /// <summary>
        /// The common header is created on first use and is registered with AddHeader only after
        /// its first cell is added. A separator is inserted only when the header already has at
        /// least one cell, so it never comes first.
        /// </summary>
        public void AddCellToCommonHeader(HeaderCell cell, bool separatorBefore) {
            Param.NotNull(cell);

            bool createNewHeader = (myCommonHeader == null);

            if (createNewHeader) {
                myCommonHeader = new Header(NewHost(), new ColorFunction(GetHeaderBorderColor));
            }

            if (separatorBefore && myCommonHeader.GetCells().Length != 0) {
                myCommonHeader.AddCell(new HeaderCellSeparator(NewHost()));
            }

            myCommonHeader.AddCell(cell);

            if (createNewHeader) {
                AddHeader(myCommonHeader);
            }
        }

        /// <summary>
        /// When separatorBefore is set and the cell is not first, the cell just before it is
        /// assumed to be its separator, and it is removed and disposed. When the last cell goes,
        /// the common header itself is unregistered and disposed, and the next
        /// AddCellToCommonHeader builds a new one.
        /// </summary>
        public void RemoveCellFromCommonHeader(HeaderCell cell, bool separatorBefore) {
            Param.NotNull(cell);

            if (separatorBefore) {
                HeaderCell[] cells = myCommonHeader.GetCells();
                int pos = Array.IndexOf(cells, cell);
                if (pos != 0) {
                    HeaderCell separator = cells[pos - 1];
                    myCommonHeader.RemoveCell(separator);
                    separator.Dispose();
                }
            }

            myCommonHeader.RemoveCell(cell);

            if (myCommonHeader.GetCells().Length == 0) {
                RemoveHeader(myCommonHeader);
                myCommonHeader.Dispose();
                myCommonHeader = null;
            }
        }

        /// <summary>
        /// Suspending the group also suspends every header, and ResumeLayout resumes them in the
        /// same way.
        /// </summary>
        public override void SuspendLayout() {
            base.SuspendLayout();

            foreach (Header h in myHeaders) {
                h.SuspendLayout();
            }
        }

        public override void ResumeLayout() {
            base.ResumeLayout();

            foreach (Header h in myHeaders) {
                h.ResumeLayout();
            }
        }

        /// <summary>
        /// Stacks headers from y = 0 in list order, each at its preferred size, and then lays out
        /// each header's own contents. Layout is suspended during this so nested layout requests
        /// return early through the check above.
        /// </summary>
        public override void DoLayout(Graphics g, RenderingContext c) {
            if (IsLayoutSuspended()) {
                return;
            }

            SuspendLayout();

            int where = 0;
            foreach (Header h in myHeaders) {
                Size size = h.GetPreferredSize(g, c);
                c.SetBounds(h, 0, where, size.Width, size.Height);
                where += size.Height;

                h.DoLayout(g, c);
            }

            ResumeLayout();
        }

        public ChartContext ChartContext {
            get {
                return myChartContext;
            }
        }

        /// <summary>
        /// Headers stay in myHeaders either way. Only their status as children changes. The
        /// header-cell lifecycle objects are told to create cells only while headers are shown and
        /// the group is active.
        /// </summary>
        public bool ShowingHeaders {
            get {
                return myShowingHeaders;
            }
            set {
                if (value != myShowingHeaders) {
                    myShowingHeaders = value;

                    if (myShowingHeaders) {
                        foreach (Header h in myHeaders) {
                            AddChild(h);
                        }
                    }
                    else {
                        foreach (Header h in myHeaders) {
                            RemoveChild(h);
                        }
                    }

                    CheckAllLayerObjectsWithHeaderCellLifecycleManagement(myShowingHeaders && myIsActive);
                }
            }
        }

        /// <summary>
        /// Together with ShowingHeaders, decides whether layer objects should create header cells.
        /// Setting the same value again does nothing.
        /// </summary>
        public bool IsActive {
            get {
                return myIsActive;
            }
            set {
                if (value == myIsActive) {
                    return;
                }
                myIsActive = value;

                CheckAllLayerObjectsWithHeaderCellLifecycleManagement(myShowingHeaders && myIsActive);
            }
        }

        /// <summary>
        /// Tell every layer object which implements WithHeaderCellLifecycleManagement that chart is now active/non-active and
        /// whether header should be rendered. 
        /// </summary>
        /// <param name="createHeaderCells"> boolean flag indicating whether we should create header cells or not </param>
        private void CheckAllLayerObjectsWithHeaderCellLifecycleManagement(bool createHeaderCells) {
            // Walks every layer object in every layer, and only objects that implement
            // WithHeaderCellLifecycleManagement are told the new state, along with their layer.
            foreach (Layer l in myLayers) {
                foreach (LayerObject lo in l.LayerObjects) {
                    if (lo is WithHeaderCellLifecycleManagement) {
                        ((WithHeaderCellLifecycleManagement)lo).SetChartActiveAndHeadersShown(l, createHeaderCells);
                    }
                }
            }
		}

        private void OnTimeSeriesPropertiesChanged(TimeSeriesProperties prop) {
            OnDataChanged();
        }

        #region Private fields

        /// <summary>
        /// Reference point for counting weeks in IsIntradayAlternate. 7 January of year 1 falls on
        /// a Sunday.
        /// </summary>
        private static readonly DateTime ourSundayLongAgo = new DateTime(1, 1, 7);

        /// <summary>
        /// Screen cache of everything RenderInternal paints. It is null until the first non-empty
        /// paint, and again after CleanCache, a size change, or disposal.
        /// </summary>
        [NonSerialized] private Bitmap myCanvas = null;
		/// <summary>
		/// Area of myCanvas that Render must redraw. Empty means the cache is current, and 30000 by
		/// 30000 means redraw everything.
		/// </summary>
		[NonSerialized] private Rectangle myCanvasInvalidRegion = new Rectangle(0, 0, 0, 0);
		/// <summary>
		/// Header shared by cells from AddCellToCommonHeader. It is null while it has no cells.
		/// </summary>
		private Header myCommonHeader = null;
		
		/// <summary>
		/// Kept even while disconnected, so ConnectToTimeScale can register each timeline again.
		/// </summary>
		private ArrayList myTimelines = new ArrayList();
		/// <summary>
		/// Offset and priority pairs, kept for the same reason as myTimelines.
		/// </summary>
		private PriorityNodes myTimeZones = new PriorityNodes();
		
		private TimeScale myTimeScale = null;
		/// <summary>
		/// Layer stacking order: index 0 is the bottom, and the last element is the top layer that
		/// drives horizontal grid lines.
		/// </summary>
		private ArrayList myLayers = new ArrayList();

		/// <summary>
		/// Value scale to DoubleRange, recorded in Render for the host's context.
		/// OnDataChangedLater compares these against the current ranges to decide between a partial
		/// and a full repaint.
		/// </summary>
		[NonSerialized] private ListDictionary myCachedScaleRanges = new ListDictionary();

        /// <summary>
        /// Headers from top to bottom. Per-layer headers are grouped by layer in layer order
        /// through InsertHeader.
        /// </summary>
        private ArrayList myHeaders = new ArrayList();
        private bool myShowingHeaders = true;
		
		private SelectionManager mySelectionManager = null;
		private VisualObject myFocusedObject = null;

		private ChartContext myChartContext = null;
		/// <summary>
		/// Starts false, so header cells are not created until the group is marked active.
		/// </summary>
		private bool myIsActive = false;

		private CacheCleaner myCacheCleaner;

        // asynchronous update mechanism
        private bool myDataChangedLaterPosted = false;

        /// <summary>
        /// Min/max range of the updated data; we set it before each invocation of OnDataChangedLater
        /// and clear them in the body of the method.
        /// </summary>
        private DateTime myDataChangedMin;
        /// <summary>
        /// Upper end of the pending range that OnDataChanged(from, to) widens and
        /// OnDataChangedLater reads.
        /// </summary>
        private DateTime myDataChangedMax;

        /// <summary>
        /// Created only by initOnDataChangedLaterPoster, and disposed in OnDisposed.
        /// </summary>
        private LocalMessageQueuePoster myOnDataChangedLaterPoster = null;

        #endregion
    }
}
