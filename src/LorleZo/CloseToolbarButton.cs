/*
 * Supplies an image-only toolbar push button showing a close glyph. Its image is cached and shared
 * like the chevron's, and all instances share one color set whose normal background and border
 * match the toolbar caption color.
 */
using System;
using System.Drawing;

namespace LorleZo {
	internal class CloseToolbarButton : ToolbarPushButton {
		static Bitmap myCloseBitmap = null;
		static Bitmap mySpareBitmap = null;
		/// <summary>
		/// One cloned color set shared by every close button; the static constructor fills in its
		/// normal colors.
		/// </summary>
		static DrawStateColorSet ourColorSet = DrawStateColorSet.Default.Clone();

		static Image CloseImage {
			get {
				if ( myCloseBitmap == null ) {
					myCloseBitmap = EmbeddedResourceLoader.LoadBitmap( "Close.bmp" );
				}
				if ( mySpareBitmap == null ) {
					mySpareBitmap = new Bitmap( myCloseBitmap );
					mySpareBitmap.MakeTransparent( Color.White );
				}
				return mySpareBitmap;
			}
		}

		public CloseToolbarButton( string toolTip, EventHandler clickHandler )
		: base( CloseImage, null, toolTip, clickHandler, ToolbarItemDisplayStyle.ImageOnly )
		{
			IsIconCentered = true;
			KeepImagePosition = true;
			ColorSet = ourColorSet;
		}

		protected override void OnClick( EventArgs e ) {
			base.OnClick( e );
		}

		/// <summary>
		/// Field initializers run before this body, so the cloned set already exists when its
		/// normal colors are set here.
		/// </summary>
		static CloseToolbarButton() {
			ourColorSet.Background.Normal = Toolbar.ToolbarCaptionColor;
			ourColorSet.Border.Normal = Toolbar.ToolbarCaptionColor;
		}
	}
}
