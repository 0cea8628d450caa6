/*
 * Base for header cells tied to a chart visual object that is fetched through a supplied delegate
 * on every use rather than stored. Rendering paints the background from a delegate-supplied
 * painter, then overlays a translucent highlight when the layer group's selection manager has
 * selected that object's owner or any visual object of the same owner. Clicks, double-clicks and
 * context menus are forwarded to the owner's layer group, so the cell behaves as a clickable
 * handle for the object in the chart.
 */
using System;
using System.Drawing;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
    /// <summary>
    /// A base class for laying out stuff in the <see cref="Header"/> that is associated with (paints the background based on the <see cref="LayerGroup.BackgroundPainter"/> of...) a <see cref="VisualObject"/>.
    /// </summary>
    public abstract class HeaderCellWithAssociatedVisualObject : HeaderCell {
        public HeaderCellWithAssociatedVisualObject(ComponentHost host,GetVisualObjectFunction GetVisualObjectFunction,GetBackgroundPainterFunction backgroundPainter) : base(host) {
            myGetVisualObjectFunction=GetVisualObjectFunction;
            myBackgroundPainter=backgroundPainter;
        }

        public override void OnGotFocus(System.EventArgs args) {
            base.OnGotFocus(args);
            Param.NotNull(myGetVisualObjectFunction);
        }

        /// <summary>
        /// Returns false when the delegate yields null; otherwise it matches either a selected
        /// visual object with the same owner, or the owner itself being the selection.
        /// </summary>
        private bool IsMyVisualObjectFocused() {
            VisualObject visualObject=myGetVisualObjectFunction();
            if (visualObject==null) {
                return (false);
            }

            LayerObject layerObject=visualObject.Owner;
            LayerGroup layerGroup=visualObject.Owner.Layer.LayerGroup;
            object focusedObject=layerGroup.SelectionManager.SelectedObject;
                        //      focused object                          visual object maps
            return (focusedObject is VisualObject && ((VisualObject)focusedObject).Owner==layerObject)
                || (focusedObject is LayerObject && focusedObject==layerObject);
        }

        public override void OnContextMenu(MouseEventArgs args) {
            Param.NotNull(myGetVisualObjectFunction);

            // The null check covers only the delegate; the visual object it returns is used
            // directly.
            myGetVisualObjectFunction.Invoke().Owner.Layer.LayerGroup.OnContextMenu(args, this);
        }

        public override void OnClick(MouseEventArgs args) {
            base.OnClick(args);
            VisualObject vo = myGetVisualObjectFunction.Invoke();
            vo.Owner.Layer.LayerGroup.Focus();
            // An owner with a single visual object gets that object selected directly; with
            // several, the clicked one becomes the focused object and the owner as a whole is
            // selected.
            if (vo.Owner.GetVisualObjects().Length==1) {
                vo.Owner.Layer.LayerGroup.SelectionManager.SelectedObject = vo;
            } else {
                vo.Owner.Layer.LayerGroup.FocusedObject=vo;
                vo.Owner.Layer.LayerGroup.SelectionManager.SelectedObject=vo.Owner;
            }
        }

        public override void OnDoubleClick(MouseEventArgs args) {
            LayerObject layerObject=myGetVisualObjectFunction().Owner;
            layerObject.Layer.LayerGroup.OnDoubleClick(layerObject,args);
        }

        public VisualObject VisualObject {
            get { return (myGetVisualObjectFunction()); }
        }

        private ChartColors ChartColors {
            get {
                VisualObject visualObject=myGetVisualObjectFunction();
                Param.NotNull(visualObject);
                LayerGroup layerGroup=visualObject.Owner.Layer.LayerGroup;
                Param.NotNull(layerGroup);
                return (layerGroup.ChartColors);
            }
        }

        public override void Render(Graphics g,RenderingContext context) {
            
            Size s=context.GetClientSize(this);

            // The painter is fetched through the delegate on each render, so a change of painter
            // shows on the next paint.
            myBackgroundPainter.Invoke().PaintBackground(g,this,context);

            if (IsMyVisualObjectFocused()) {
                // Alpha 200 of 255 leaves the painted background faintly visible under the
                // highlight color.
                using (Brush b=new SolidBrush(Color.FromArgb(200,ChartColors.SelectedObjectHighlight))) {
                    g.FillRectangle(b,0,0,s.Width,s.Height);
                }
            }
        }

        private GetVisualObjectFunction myGetVisualObjectFunction;
        private GetBackgroundPainterFunction myBackgroundPainter;
    }
}
