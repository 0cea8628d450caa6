/*
 * Supplies an image-only toolbar push button with a centered chevron. The image is loaded once
 * from embedded resources, copied with white made transparent, and that one copy is shared by
 * every instance.
 */
using System;
using System.Drawing;

namespace LorleZo {
	internal class ChevronToolbarButton : ToolbarPushButton {
		static Bitmap myChevronBitmap;
		static Bitmap mySpareBitmap;

		static Image ChevronImage {
			get {
				if ( myChevronBitmap == null ) {
					myChevronBitmap = EmbeddedResourceLoader.LoadBitmap( "Chevron.bmp" );
				}
				if ( mySpareBitmap == null ) {
					mySpareBitmap = new Bitmap( myChevronBitmap );
					mySpareBitmap.MakeTransparent( Color.White );
				}
				return mySpareBitmap;
			}
		}

		public ChevronToolbarButton( string toolTip, EventHandler clickHandler )
		: base( ChevronImage, null, toolTip, clickHandler, ToolbarItemDisplayStyle.ImageOnly )
		{
			IsIconCentered = true;
		}
	}
}
