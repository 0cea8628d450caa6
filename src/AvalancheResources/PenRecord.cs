/*
 * Keeps one shared pen per PenKey, together with a use count. Pen builds a GDI+ Pen on first
 * access. GdiPen builds a native solid pen through CreatePen, with the color packed red-low,
 * blue-high. ReleasePen frees whichever objects exist and clears the fields. It is called from
 * Dispose, from the finalizer, and from PenRecordCollection.ReleaseAllPens, and the next access
 * builds the objects again.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AvalancheResources
{

    internal class PenRecord : IDisposable{
        enum PenStyle:int{
            PS_SOLID = 0,
            PS_DASH = 1,        /* -------  */
            PS_DOT = 2,        /* .......  */
            PS_DASHDOT = 3,        /* _._._._  */
            PS_DASHDOTDOT = 4,        /* _.._.._  */
            PS_NULL = 5,
            PS_INSIDEFRAME = 6,
            PS_USERSTYLE = 7,
            PS_ALTERNATE = 8,
            PS_STYLE_MASK = 0x0000000F,

            PS_ENDCAP_ROUND = 0x00000000,
            PS_ENDCAP_SQUARE = 0x00000100,
            PS_ENDCAP_FLAT = 0x00000200,
            PS_ENDCAP_MASK = 0x00000F00,

            PS_JOIN_ROUND = 0x00000000,
            PS_JOIN_BEVEL = 0x00001000,
            PS_JOIN_MITER = 0x00002000,
            PS_JOIN_MASK = 0x0000F000,

            PS_COSMETIC = 0x00000000,
            PS_GEOMETRIC = 0x00010000,
            PS_TYPE_MASK = 0x000F0000

        }

        public PenRecord(PenKey key) {
            myKey=key;
            myPen=null;
            myGdiPen=IntPtr.Zero;
            myRefCount=0;
        }
        /// <summary>
        /// The finalizer frees the pen objects of a record that is dropped without Dispose. Because
        /// ReleasePen clears its fields, running it again does nothing.
        /// </summary>
        ~PenRecord() {
            ReleasePen();
        }
        public void Dispose() {
            ReleasePen();
        }
        public void ReleasePen(){
            if(myPen != null){
                myPen.Dispose();
                myPen=null;
            }
            if(myGdiPen != IntPtr.Zero) {
                DisposePen(myGdiPen);
                myGdiPen=IntPtr.Zero;
            }
        }
        public Pen Pen {
            get {
                if(myPen== null) {
                    // The integer width from the key becomes the float width of the GDI+ pen.
                    myPen=new Pen(myKey.Color,myKey.Width);
                }
                return myPen;
            }
        }
        public IntPtr GdiPen {
            get { 
                if(myGdiPen == IntPtr.Zero) {
                    myGdiPen=CreatePen(myKey.Color,myKey.Width);
                }
                return myGdiPen;
            }
        }

        [DllImport("gdi32.dll")]
            static extern IntPtr CreatePen(
                 PenStyle penStyle,
                int      penWidth,
                int      rgbColor
                );

        [DllImport("gdi32.dll")]
            static extern IntPtr DeleteObject(
                [In] IntPtr hObject
                );

        /// <summary>
        /// This overload takes a Color. The call inside it passes a PenStyle, so it resolves to the
        /// gdi32 import rather than back to this method.
        /// </summary>
        private IntPtr CreatePen(Color c,int width) {
            return CreatePen(PenStyle.PS_SOLID,width,GdiColor(c));
        }
        private void DisposePen(IntPtr hPen){
            DeleteObject(hPen);
        }
        private static int GdiColorFromRGB(int red,int green, int blue){
            // Packs red into the low byte, as in GdiBrushHelpers. For example, R=0x12, G=0x34,
            // B=0x56 gives 0x00563412, and alpha is dropped.
            return (red + (green << 8) + (blue << 16));
        }
        private static int GdiColor(Color c) {
            return GdiColorFromRGB(c.R,c.G,c.B);
        }
        /// <summary>
        /// Changed only by PenRecordCollection.GetRecord and ReleaseRecord.
        /// </summary>
        internal int     myRefCount;
        internal PenKey  myKey;
        private Pen      myPen;
        private IntPtr   myGdiPen;

    }
}
