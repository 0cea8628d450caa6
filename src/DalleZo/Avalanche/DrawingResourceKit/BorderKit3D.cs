/*
 * Draws a two-pass bevelled border with four pens and reports how much room that border takes from
 * a rectangle. The pens come either from the system control pens or from caller colours at one
 * shared width. The copy constructor clones each pen, and Dispose releases all four. Draw hands
 * the rectangle to two shadow-drawing calls in turn. GetInnerRect and GetOuterRect size the border
 * from the light pen's width, which every constructor and the Width setter keep equal across the
 * pens.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Avalanche.UniversalGDI;

namespace DalleZo.Avalanche.DrawingResourceKit
{
    public class BorderKit3D : IBorderKit
    {
        //------------------------------------------------------------------------------
        #region --------------- Create and Initialization

        private UniPen myPenLight;
        private UniPen myPenLightLight;
        private UniPen myPenDark;
        private UniPen myPenDarkDark;
        
        public BorderKit3D()
        {
            // The default pens take both their colours and their widths from the system control
            // pens.
            myPenLight = new UniPen(SystemPens.ControlLight);
            myPenLightLight = new UniPen(SystemPens.ControlLightLight);
            myPenDark = new UniPen(SystemPens.ControlDark);
            myPenDarkDark = new UniPen(SystemPens.ControlDarkDark);
        } 

        public BorderKit3D(Color light, Color lightLight, Color dark, Color darkDark, int width)
        {
            // All four pens get the same width, so the inset math can read it from any one of
            // them.
            myPenLight = new UniPen(light, width);
            myPenLightLight = new UniPen(lightLight, width);
            myPenDark = new UniPen(dark, width);
            myPenDarkDark = new UniPen(darkDark, width);
        }

        /// <summary>
        /// Without an explicit width, the pens are one pixel wide.
        /// </summary>
        public BorderKit3D(Color light, Color lightLight, Color dark, Color darkDark) : this(light, lightLight, dark, darkDark, 1)
        {
        }

        public BorderKit3D(BorderKit3D other)
        {
            // Pens are cloned rather than shared, because Dispose disposes every pen the kit
            // holds.
            myPenLight = other.myPenLight.Clone();
            myPenLightLight = other.myPenLightLight.Clone();
            myPenDark = other.myPenDark.Clone();
            myPenDarkDark = other.myPenDarkDark.Clone();
        }

        public IBorderKit Clone()
        {
            return new BorderKit3D(this);
        }

        public void Dispose()
        {
            myPenLight.Dispose();
            myPenLightLight.Dispose();
            myPenDark.Dispose();
            myPenDarkDark.Dispose();
        }

        #endregion
        //------------------------------------------------------------------------------
        
        private void internalDrawBorder(UniGraphics g, Rectangle drawRect)
        {
            // drawRect is passed by reference, so the second call works on whatever rectangle the
            // first call leaves. A false result skips the dark/light pass entirely.
            if (!LineDrawHelper.drawShadowExt(g, myPenDarkDark, myPenLightLight, ref drawRect))
            {
                return;
            }

            LineDrawHelper.drawShadowExt(g, myPenDark, myPenLight, ref drawRect);
        }        
        //------------------------------------------------------------------------------

        //------------------------------------------------------------------------------
        public void Draw(UniGraphics g, Rectangle drawRect)
        {
            internalDrawBorder(g, drawRect);
        }
        
        public Rectangle GetInnerRect(Rectangle outerRect)
        {
            // The border counts as two pen widths on every side. With width 1, an outer
            // (0,0,100,50) gives an inner (2,2,96,46).
            int width = myPenLight.Width;
            return Rectangle.Inflate(outerRect, -2 * width, -2 * width);
        }

        public Rectangle GetOuterRect(Rectangle innerRect)
        {
            // This is the exact inverse of GetInnerRect: with width 1, an inner (2,2,96,46)
            // returns (0,0,100,50).
            int width = myPenLight.Width;
            return Rectangle.Inflate(innerRect, 2 * width, 2 * width);
        }

        //------------------------------------------------------------------------------

        //------------------------------------------------------------------------------
        public int Width
        {
            get
            {
                // Only one pen is read here; the setter keeps all four the same width.
                return myPenLight.Width;
            }
            set 
            { 
                // Every pen is resized so that both drawing passes and the inset math stay in
                // step.
                myPenLight.Width = value;
                myPenLightLight.Width = value;
                myPenDark.Width = value;
                myPenDarkDark.Width = value;
            }
        }

        #region ---------------  ILoadSave Members

        public void Load(IFormatter formatter, Stream stream)
        {
        }

        public void Save(IFormatter formatter, Stream stream)
        {
        }

        #endregion

        //------------------------------------------------------------------------------
    }
}
