/*
 * Composites a top image, overlay images stretched onto the top area and an optional bottom image
 * below it, then stretches the result over the control. The setters keep the caller's references
 * without cloning, so the caller owns those images and must keep them undisposed while they can be
 * painted. Changes drop the cached composite and call Invalidate, so composition and painting
 * happen on the next paint message through the double buffer. Each composite is drawn into one
 * reused inner bitmap, which is reallocated only when the needed size changes.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMaps
{
	public class DoublePictureBox2 : Control
	{
		public DoublePictureBox2()
		{
			// With DoubleBuffer set, drawing during paint messages goes through an off-screen
			// buffer, so repaints driven by invalidation do not flicker.
			SetStyle( ControlStyles.DoubleBuffer, true );
		}

		/// <summary>
		/// These assignments only clear references, so the caller's images are not disposed. Only
		/// the inner bitmap, which this control created, is freed.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			TopImage = null;
			TopOverlayImages = null;
			BottomImage = null;
			disposeInnerBitmap();

			base.Dispose( disposing );
		}

		public Image TopImage
		{
			get 
			{ 
				return myTopImage;
			}
			set
			{
				if ( value == myTopImage )
				{
					return;
				}

				// Only the reference is stored, so the image must stay alive for as long as the
				// control may paint it.
				myTopImage = value;
				dropCombinedImage();
				Invalidate();
			}
		}

		public Image BottomImage
		{
			get 
			{ 
				return myBottomImage;
			}
			set
			{
				if ( value == myBottomImage )
				{
					return;
				}

				myBottomImage = value;
				
				dropCombinedImage();
				Invalidate();
			}
		}

		public Image[] TopOverlayImages
		{
			get
			{
				return myTopOverlayImages;
			}
			set
			{
				if ( myTopOverlayImages == value )
				{
					return;
				}

				// The array is kept by reference, so replacing an element inside it does not drop
				// the cache. A rebuild needs a new array to be assigned.
				myTopOverlayImages = value;
				dropCombinedImage();
				Invalidate();
			}
		}

		/// <summary>
		/// When layers were combined, this returns the shared inner bitmap. The next rebuild at the
		/// same size redraws it in place, so a caller that needs a lasting snapshot must copy it.
		/// </summary>
		public Image CombinedImage
		{
			get { if ( myCombinedImage == null ) createCombinedImage(); return myCombinedImage; }
		}

		public bool  ShowBottomImage
		{
			get	{ return myShowBottomImage; }
			set
			{
				if ( value == myShowBottomImage )
				{
					return;
				}

				myShowBottomImage = value; 

				if ( myBottomImage == null )
				{
					return;
				}
				
				dropCombinedImage();
				
				Redraw();
			}
		}

		public bool  HasImage
		{
			get { return myTopImage != null; }
		}

		#region Background Drawing

		private void createCombinedImage()
		{
			bool		hasTop = ( myTopImage != null );
			bool		hasBottom = ( ( myBottomImage != null ) && ShowBottomImage );
			bool		hasTopOverlays = ( myTopOverlayImages != null ) && ( myTopOverlayImages.Length > 0 );

			if ( ! hasTop )
			{
				myCombinedImage = null;
				return;
			}

			if ( ( ! hasBottom ) && ( ! hasTopOverlays ) )
			{
				myCombinedImage = myTopImage;
				return;
			}

			//  At least one image.
			int		topWidth = ( hasTop ? myTopImage.Width : 0 );
			int		topHeight = ( hasTop ? myTopImage.Height : 0 );
			int		bottomWidth = ( hasBottom ? myBottomImage.Width : 0 );
			int		bottomHeight = ( hasBottom ? myBottomImage.Height : 0 );

			int		width = Math.Max( topWidth, bottomWidth );
			int		height =  topHeight + bottomHeight;

			Rectangle		destTopRect = new Rectangle( 0, 0, topWidth, topHeight );
			Rectangle		bpMapSource;
			Rectangle		bargrapMapSource = new Rectangle( 0, 0, bottomWidth, bottomHeight );
			Rectangle		destBqgraphRect = new Rectangle( 0, topHeight, bottomWidth, bottomHeight );

			bpMapSource = new Rectangle( 0, 0, topWidth, topHeight );      

			// One bitmap is reused while the size stays the same. As in DoublePictureBox, the old
			// content is cleared first, so transparent or undersized layers do not show the previous
			// frame underneath.
			Bitmap			image = getInnerBitmap( width, height );
			using ( Graphics graphics = Graphics.FromImage( image ) )
			{
				try
				{
					graphics.Clear( Color.Transparent );

					if ( hasTop )
					{
						graphics.DrawImage( myTopImage, destTopRect, bpMapSource,
							GraphicsUnit.Pixel );
					}

					if ( hasTopOverlays )
					{
						foreach( Image overlayImage in myTopOverlayImages )
						{
							if ( overlayImage != null )
							{
								Rectangle		srcRect = new Rectangle(
									0,	0,
									overlayImage.Width,
									overlayImage.Height );

								graphics.DrawImage(
									overlayImage, destTopRect, srcRect,
									GraphicsUnit.Pixel );
							}
						}
					}
					if ( hasBottom )
					{
						graphics.DrawImage( myBottomImage, destBqgraphRect,  bargrapMapSource,
							GraphicsUnit.Pixel );
					}
				}
				catch( Exception )
				{
					// Weird Win2000 problem with Graphics.DrawImage() !!!
					Invalidate();		// Re-paint on return to event loop.
				}
			}

			myCombinedImage = image;
		}

		/// <summary>
		/// Only forgets the cache. The inner bitmap is kept for reuse, and when the cache was the
		/// top image, that image still belongs to the caller.
		/// </summary>
		private void dropCombinedImage()
		{
			myCombinedImage = null;
		}

		#endregion

		#region Drawing

		private void Redraw()
		{
			using( Graphics graphics = this.CreateGraphics() )
			{
				Redraw( graphics );
			}
		}

		/// <summary>
		/// Paints BackColor when there is no top image. Otherwise it stretches the whole composite
		/// to the client rectangle.
		/// </summary>
		private void Redraw( Graphics graphics )
		{
			if ( CombinedImage == null )
			{
				using( SolidBrush brush = new SolidBrush( BackColor ) )
				{
					graphics.FillRectangle( brush, ClientRectangle );
				}

				return;
			}

			Image image = CombinedImage;

			graphics.DrawImage( image, ClientRectangle,  
				0, 0, image.Width, image.Height,
				GraphicsUnit.Pixel );
		}

		#region Event Handlers

		protected override void OnPaint( PaintEventArgs e )
		{
			Redraw( e.Graphics );

			base.OnPaint( e );
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			// Invalidate defers the repaint to the next paint message, which draws through the
			// double buffer instead of painting the resized control directly.
			Invalidate();
			base.OnSizeChanged(e);
		}

		#endregion

		#endregion

		/// <summary>
		/// Same monitor-holding helper as in DoublePictureBox: dispose the result to release the
		/// lock.
		/// </summary>
		public IDisposable	GetLocker()
		{
			return new Locker( this );
		}

		#region Bitmap management

		/// <summary>
		/// Reuses the cached bitmap only when width and height both match. For example, going from
		/// 400x400 to 400x300 after the bottom image is hidden disposes it and allocates a new one.
		/// </summary>
		Bitmap  getInnerBitmap( int width, int height )
		{
			if ( myInnerBitmap != null )
			{
				if ( ( myInnerBitmap.Width != width ) ||
					( myInnerBitmap.Height != height ) )
				{
					disposeInnerBitmap();
				}
			}

			if ( myInnerBitmap == null )
			{
				myInnerBitmap = new Bitmap( width, height );
			}

			return myInnerBitmap;
		}

		/// <summary>
		/// Nulling the field makes a second call do nothing, which matters because both the rebuild
		/// path and Dispose call this.
		/// </summary>
		void    disposeInnerBitmap()
		{
			if ( myInnerBitmap != null )
			{
				myInnerBitmap.Dispose();
				myInnerBitmap = null;
			}
		}
		#endregion

		#region Inner classes

		private class Locker : IDisposable
		{
			public Locker( object toLock )
			{
				myToLock = toLock;

				if ( myToLock != null )
				{
					Monitor.Enter( myToLock );
				}
			}

			public void Dispose()
			{
				if ( myToLock != null )
				{
					Monitor.Exit( myToLock );
				}
			}

			private object	myToLock;
		}

		#endregion Inner classes

		#region Instance variables

		private Bitmap			myInnerBitmap;
		private Image			myTopImage;
		private Image			myBottomImage;
		private Image[]			myTopOverlayImages;

		private Image			myCombinedImage;

		private bool			myShowBottomImage = true;
		#endregion
	}
}
