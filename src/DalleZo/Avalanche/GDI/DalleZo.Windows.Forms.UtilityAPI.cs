using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using DalleZo.Avalanche.GDI;
namespace DalleZo.Avalanche.GDI {
    #region Structs from gdi.h
    /// <summary>
    /// Raster mix modes; the values mirror the Win32 R2_* constants and must not be renumbered.
    /// </summary>
    public enum BinaryRasterOp {
        /// <summary>
        /// Pixel is always 0.
        /// </summary>
        R2_BLACK = 1,
        /// <summary>
        /// Pixel is the inverse of the R2_MERGEPEN color.
        /// </summary>
        R2_NOTMERGEPEN = 2,
        /// <summary>
        /// Pixel is a combination of the colors common to both the screen and the inverse of the pen.
        /// </summary>
        R2_MASKNOTPEN = 3,
        /// <summary>
        /// Pixel is the inverse of the pen color.
        /// </summary>
        R2_NOTCOPYPEN = 4,
        /// <summary>
        /// Pixel is a combination of the colors common to both the pen and the inverse of the screen.
        /// </summary>
        R2_MASKPENNOT = 5,
        /// <summary>
        /// Pixel is the inverse of the screen color.
        /// </summary>
        R2_NOT = 6,
        /// <summary>
        /// Pixel is a combination of the colors in the pen but not in the screen.
        /// </summary>
        R2_XORPEN = 7,
        /// <summary>
        /// Pixel is the inverse of the R2_MASKPEN color.
        /// </summary>
        R2_NOTMASKPEN = 8,
        /// <summary>
        /// Pixel is a combination of the colors common to both the pen and the screen. 
        /// </summary>
        R2_MASKPEN = 9,
        /// <summary>
        /// Pixel is the inverse of the R2_XORPEN color.
        /// </summary>
        R2_NOTXORPEN = 10,
        /// <summary>
        /// Pixel remains unchanged.
        /// </summary>
        R2_NOP = 11,
        /// <summary>
        /// Pixel is a combination of the screen color and the inverse of the pen color.
        /// </summary>
        R2_MERGENOTPEN = 12,
        /// <summary>
        /// Pixel is the pen color.
        /// </summary>
        R2_COPYPEN = 13,
        /// <summary>
        /// Pixel is a combination of the pen color and the inverse of the screen color.
        /// </summary>
        R2_MERGEPENNOT = 14,
        /// <summary>
        /// Pixel is a combination of the pen color and the screen color. 
        /// </summary>
        R2_MERGEPEN = 15,
        /// <summary>
        /// Pixel is always 1.
        /// </summary>
        R2_WHITE = 16,
        /// <summary>
        /// Same value as R2_WHITE; it marks the highest valid mix mode.
        /// </summary>
        R2_LAST = 16, // Maximum valid value for the mix mode.
    }

    /// <summary>
    /// Pack = 1 and sequential layout keep the four bytes in native order for interop; do not
    /// reorder the fields.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BLENDFUNCTION {
        public byte BlendOp;
        public byte BlendFlags;
        /// <summary>
        /// Constant alpha from 0 (fully transparent) to 255 (opaque), applied to the whole source.
        /// </summary>
        public byte SourceConstantAlpha;
        public byte AlphaFormat;
    }
    #endregion Structs from gdi.h
}
