/*
 * Takes the place of a drawable chart object while drawing nothing: it is never hit, reports a
 * zero data range and zero margins, and ignores layer connection and disposal. The owner passed in
 * is the only state it keeps.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
    public class EmptyVisualObject : VisualObject
    {
        LayerObject myOwner;

        public EmptyVisualObject(LayerObject owner)
        {
            myOwner = owner;
        }

        public LayerObject Owner { get { return myOwner; } }

        public bool IsHitAt(int x, int y, Graphics g, LayerRenderingContext context)
        {
            return false;
        }

        public void Draw(Graphics g, LayerRenderingContext context, VisualObjectPaintMode mode, bool focused)
        {
        }

        public DalleZo.Utility.DoubleRange GetVisibleDataRange(Graphics g, RenderingContext context, DateTime from, DateTime to)
        {
            // A zero-width range at 0 for any time span, so the object adds nothing meaningful to
            // vertical scaling.
            return new DalleZo.Utility.DoubleRange(0, 0);
        }

        public void GetMargins(Graphics g, RenderingContext context, out float top, out float bottom)
        {
            top = 0;
            bottom = 0;
        }

        public void OnConnected(Layer layer)
        {
        }
        public void OnDisconnected()
        {
        }
        public void Dispose() { }
    }
}
