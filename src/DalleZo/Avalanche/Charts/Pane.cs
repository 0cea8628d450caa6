/*
 * Holds a chart pane's layer group, an ordered list of value scales and a percentage height, and
 * saves and loads them as XML. Layers refer to scales by position. Save writes each layer's scale
 * as an index into the list. The reading constructor turns those indices back into a ValueScale
 * array, passes it to the LayerGroup constructor, and then connects each scale to the new group.
 * Setting the group or adding and removing scales raises internal events. Their handler fields are
 * updated with a lock-free compare-and-swap loop. Dispose releases the group and every scale, then
 * empties the list.
 */
namespace DalleZo.Avalanche.Charts {
    using System;
    using System.Collections;
    using System.Xml;
    using DalleZo.Avalanche.Utility;
    using DalleZo.Utility;
    using DalleZo.Utility.Serialization;
    using DalleZo.Utility.Undo;
    
    public class Pane : DomObjectContainer, DomObject, Saveable {
        /// <summary>
        /// Backing delegates for the three events; the accessors below replace them atomically, and
        /// the raisers read them directly.
        /// </summary>
        private LayerGroupSet myLayerGroupSetHandler;
        private ValueScaleAdded myValueScaleAddedHandler;
        private ValueScaleRemoved myValueScaleRemovedHandler;
        /// <summary>
        /// Saved and loaded as the PercentHeight element; no range is enforced here.
        /// </summary>
        internal int myPercentHeight;
        private LayerGroup myLayerGroup;
        /// <summary>
        /// Order matters, because the saved layer indices are positions in this list.
        /// </summary>
        private ArrayList myValueScales = new ArrayList();
        public static readonly string XmlElementName = "Pane";

        [NonSerializedEvent]
        internal event LayerGroupSet LayerGroupSet {
            // Combines against a snapshot and retries if another thread replaced the field in
            // between, so concurrent subscriptions are not lost.
            add {
                LayerGroupSet current = this.myLayerGroupSetHandler;
                LayerGroupSet previous;
                do
                {
                    previous = current;
                    LayerGroupSet combined = (LayerGroupSet)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<LayerGroupSet>(ref this.myLayerGroupSetHandler, combined, previous);
                }
                while (current != previous);
            }
            // Same retry loop with Delegate.Remove; removing a handler that was never added leaves
            // the list as it was.
            remove {
                LayerGroupSet current = this.myLayerGroupSetHandler;
                LayerGroupSet previous;
                do
                {
                    previous = current;
                    LayerGroupSet combined = (LayerGroupSet)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<LayerGroupSet>(ref this.myLayerGroupSetHandler, combined, previous);
                }
                while (current != previous);
            }
        }

        [NonSerializedEvent]
        internal event ValueScaleAdded ValueScaleAdded {
            // Same compare-and-swap pattern as LayerGroupSet, applied to the scale-added handlers.
            add {
                ValueScaleAdded current = this.myValueScaleAddedHandler;
                ValueScaleAdded previous;
                do {
                    previous = current;
                    ValueScaleAdded combined = (ValueScaleAdded)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ValueScaleAdded>(ref this.myValueScaleAddedHandler, combined, previous);
                }
                while (current != previous);
            }

            remove {
                ValueScaleAdded current = this.myValueScaleAddedHandler;
                ValueScaleAdded previous;
                do {
                    previous = current;
                    ValueScaleAdded combined = (ValueScaleAdded)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ValueScaleAdded>(ref this.myValueScaleAddedHandler, combined, previous);
                }
                while (current != previous);
            }
        }

        [NonSerializedEvent]
        internal event ValueScaleRemoved ValueScaleRemoved {
            // Same compare-and-swap pattern, for the scale-removed handlers.
            add {
                ValueScaleRemoved current = this.myValueScaleRemovedHandler;
                ValueScaleRemoved previous;
                do {
                    previous = current;
                    ValueScaleRemoved combined = (ValueScaleRemoved) Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ValueScaleRemoved>(ref this.myValueScaleRemovedHandler, combined, previous);
                } while (current != previous);
            }
            remove {
                ValueScaleRemoved current = this.myValueScaleRemovedHandler;
                ValueScaleRemoved previous;
                do {
                    previous = current;
                    ValueScaleRemoved combined = (ValueScaleRemoved) Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange<ValueScaleRemoved>(ref this.myValueScaleRemovedHandler, combined, previous);
                } while (current != previous);
            }
        }

        public LayerGroup LayerGroup {
            get {
                return this.myLayerGroup;
            }
            set {
                // Assigning the current group raises nothing; otherwise handlers receive the pane,
                // the new group and the old one, and either group may be null.
                if (value != this.myLayerGroup) {
                    LayerGroup oldLayerGroup = this.myLayerGroup;
                    this.myLayerGroup = value;
                    if (this.myLayerGroupSetHandler != null) {
                        this.myLayerGroupSetHandler(this, this.myLayerGroup, oldLayerGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Returns all the value scales in this pane.
        /// </summary>
        public ICollection ValueScales {
            get {
                // Returns the live list, not a copy, so it shows later adds and removes.
                return this.myValueScales;
            }
        }

        public void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager) {
            using (XmlWriteBlock paneBlock = new XmlWriteBlock(writer, XmlElementName)) {
                writer.WriteAttributeString("Version", "1");
                // Element order must match the reading constructor: PercentHeight, ValueScales,
                // ValueScaleLayerIndices, then the layer group.
                XmlUtils.WriteIntElement(writer, "PercentHeight", this.myPercentHeight);
                using (XmlWriteBlock scalesBlock = new XmlWriteBlock(writer, "ValueScales")) {
                    foreach (ValueScale scale in this.myValueScales) {
                        scale.Save(writer, sharedObjects, pathManager);
                    }
                }

                // Writes one Index per layer, in layer order; to load back, each layer's scale
                // must be in this list, since the reader accepts only 0 to Count-1.
                XmlWriteBlock indicesBlock = new XmlWriteBlock(writer, "ValueScaleLayerIndices");
                try {
                    foreach (Layer layer in this.myLayerGroup.Layers) {
                        XmlUtils.WriteIntElement(writer, "Index", this.myValueScales.IndexOf(layer.ValueScale));
                    }
                }
                finally {
                    indicesBlock.Dispose();
                }

                // The group is written last, so on load the layer scales are known before the
                // group is built.
                this.myLayerGroup.Save(writer, sharedObjects, pathManager);
            }
        }

        public int GetValueScaleIndex(ValueScale vs) {
            Param.NotNull(vs);
            // Gives -1 when the scale does not belong to this pane.
            return this.myValueScales.IndexOf(vs);
        }

        public void InsertScale(int index, ValueScale vs) {
            Param.NotNull(vs);
            // Index may equal Count to append; with 2 scales, 0, 1 and 2 are accepted.
            Param.Check(0 <= index && index <= this.myValueScales.Count);
            // Rejecting duplicates keeps every scale's position unique, so the saved indices are
            // unambiguous.
            Param.Check(!this.myValueScales.Contains(vs));
            this.myValueScales.Insert(index, vs);
            if (this.myValueScaleAddedHandler != null) {
                this.myValueScaleAddedHandler(this, vs);
            }
        }

        public void AddScale(ValueScale vs) {
            Param.NotNull(vs);
            Param.Check(!this.myValueScales.Contains(vs));
            // Handlers fire only after the list has been updated.
            this.myValueScales.Add(vs);
            if (this.myValueScaleAddedHandler != null) {
                this.myValueScaleAddedHandler(this, vs);
            }
        }

        public void RemoveScale(ValueScale vs) {
            Param.NotNull(vs);
            Param.Check(this.myValueScales.Contains(vs));
            // Later scales shift down one position, so their indices change.
            this.myValueScales.Remove(vs);
            if (this.myValueScaleRemovedHandler != null) {
                this.myValueScaleRemovedHandler(this, vs);
            }
        }

        public void GetDomSubObjects(DomObjectCollection collection) {
            // Sub-objects are named "LayerGroup" and "ValueScale 0", "ValueScale 1" and so on, by
            // list position.
            collection.Add("LayerGroup", this.myLayerGroup);
            int index = 0;
            int count = this.myValueScales.Count;
            while (index < count) {
                ValueScale scale = (ValueScale) this.myValueScales[index];
                collection.Add("ValueScale " + index, scale);
                index++;
            }
        }

        /// <summary>
        /// Leaves the group null and the scale list empty until they are set.
        /// </summary>
        internal Pane() {
        }

        public void Dispose() {
            // The group is disposed before the scales, and the list is cleared afterwards, so a
            // second Dispose finds no scales to dispose again.
            if (this.myLayerGroup != null) {
                this.myLayerGroup.Dispose();
                this.myLayerGroup = null;
            }

            IEnumerator enumerator = this.myValueScales.GetEnumerator();
            while (enumerator.MoveNext()) {
                ValueScale scale = (ValueScale) enumerator.Current;
                scale.Dispose();
            }

            this.myValueScales.Clear();
        }

        public Pane(DalleZo.Avalanche.KitSupport.Kit kit, ChartContext context, RenderingContext renderingContext, XmlReader reader, IdToObjectMap sharedObjects, SelectionManager selectionManager) {
            using (XmlReadBlock paneBlock = new XmlReadBlock(reader, XmlElementName)) {
                Param.Check(paneBlock.GetAttribute("Version") == "1");
                this.myPercentHeight = XmlUtils.ReadIntElement(reader, "PercentHeight");
                using (XmlReadBlock scalesBlock = new XmlReadBlock(reader, "ValueScales")) {
                    // Reads scales while the current node is a ValueScale element; each ValueScale
                    // constructor must move the reader past its own element.
                    while (reader.Name == ValueScale.XmlElementName) {
                        ValueScale scale = new ValueScale(context.ChartColors, renderingContext, reader, sharedObjects);
                        this.myValueScales.Add(scale);
                    }
                }

                ValueScale[] layerScales;
                using (XmlReadBlock indicesBlock = new XmlReadBlock(reader, "ValueScaleLayerIndices")) {
                    ArrayList indices = new ArrayList();
                    while (reader.Name == "Index") {
                        int index = XmlUtils.ReadIntElement(reader, "Index");
                        // Each index must refer to a loaded scale; with 3 scales, 0 to 2 pass and
                        // 3 fails.
                        Param.Check(0 <= index && index < this.myValueScales.Count);
                        indices.Add(index);
                    }

                    // Example: scales [A, B] and indices 1, 0, 1 give [B, A, B], one entry per
                    // layer in saved order.
                    layerScales = new ValueScale[indices.Count];

                    for (int num = 0; num < indices.Count; num++) {
                        layerScales[num] = (ValueScale) this.myValueScales[(int) indices[num]];
                    }
                }

                this.myLayerGroup = new LayerGroup(kit, context, renderingContext, reader, sharedObjects, selectionManager, layerScales);
                // Scales are connected only after the group exists, since the group was built from
                // them.
                foreach (ValueScale vs in this.myValueScales) {
                    vs.ConnectToLayerGroup(this.myLayerGroup);
                }
            }
        }
    }
}
