/*
 * Creates and deletes native GDI solid brushes for BrushRecord. CreateGdiBrush fills a LOGBRUSH
 * with the solid style and a color packed red-low, blue-high, then calls CreateBrushIndirect.
 * ReleaseGdiBrush passes nonzero handles to DeleteObject. The alpha channel of the Color is
 * dropped during packing.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace AvalancheResources {
    internal class GdiBrushHelpers{
        private enum BrushStyles: uint{
            BS_SOLID       = 0,
            BS_NULL        = 1,
            BS_HOLLOW      = BS_NULL,
            BS_HATCHED     = 2,
            BS_PATTERN     = 3,
            BS_INDEXED     = 4,
            BS_DIBPATTERN  = 5,
            BS_DIBPATTERNPT= 6,
            BS_PATTERN8X8  = 7,
            BS_DIBPATTERN8X8=8,
            BS_MONOPATTERN = 9
        }
        private enum HatchStyles: uint{
            HS_HORIZONTAL = 0,    /* ----- */
            HS_VERTICAL   = 1,    /* ||||| */
            HS_FDIAGONAL  = 2,    /* \\\\\ */
            HS_BDIAGONAL  = 3,    /* ///// */
            HS_CROSS      = 4,    /* +++++ */
            HS_DIAGCROSS  = 5    /* xxxxx */
        }

        /// <summary>
        /// Fields are declared in the order that CreateBrushIndirect reads them: style, color,
        /// hatch.
        /// </summary>
        private struct LOGBRUSH{
            public uint lbStyle;
            public uint lbColor;
            public uint lbHatch;
        }

        [DllImport("gdi32.dll")]
        static extern IntPtr CreateBrushIndirect(
            [In] ref LOGBRUSH brush
            );

        [DllImport("gdi32.dll")]
        static extern IntPtr DeleteObject(
            [In] IntPtr hObject
            );

        public static IntPtr CreateGdiBrush(Color c){return createGdiBrush(c);}

        public static void ReleaseGdiBrush(IntPtr b) { disposeGdiBrush(b); }

        private static IntPtr createGdiBrush(Color c){
            LOGBRUSH lBrush=new LOGBRUSH();
            lBrush.lbColor=(uint) GdiColor(c);
            lBrush.lbHatch=0;
            // A style of 0 is BS_SOLID, and for a solid brush the hatch value is not used.
            lBrush.lbStyle= 0;
            return CreateBrushIndirect(ref lBrush);
        }
        private static void   disposeGdiBrush(IntPtr gdiBrush){
            // A zero handle means no brush was created, so there is nothing to delete.
            if(gdiBrush != IntPtr.Zero){
                DeleteObject(gdiBrush);
            }
        }
        private static int GdiColorFromRGB(int red,int green, int blue){
            // Packs red into the low byte. For example, R=0x12, G=0x34, B=0x56 gives 0x00563412.
            return (red + (green << 8) + (blue << 16));
        }
        private static int GdiColor(Color c) {
            return GdiColorFromRGB(c.R,c.G,c.B);
        }
    }
}
