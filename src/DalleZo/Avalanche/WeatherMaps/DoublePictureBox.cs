/*
 * Stacks a top image over an optional bottom image, lays overlay images over the top area, and
 * stretches the result over the whole control. Each setter stores a clone of the image it gets and
 * disposes the clone it replaces, so the control owns its copies and callers keep theirs. Any
 * change drops the cached combined image. CombinedImage rebuilds it on the next read, and Redraw
 * paints it at once through CreateGraphics rather than waiting for a paint message.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace DalleZo.Avalanche.WeatherMaps
{
	public class DoublePictureBox : Control
	{
		public DoublePictureBox()
		{
		}

		protected override void Dispose( bool disposing )
		{
			TopImage = null;
			BottomImage = null;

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
				// The comparison is by reference, and the field holds a clone. Passing the
				// caller's own image again still makes a fresh clone, while passing back the value
				// of this getter does nothing.
				if ( value == myTopImage )
				{
					return;
				}

				// The cache is dropped while myTopImage still points at the old image. A cache
				// that is just the top image is then recognised and left alone, and the dispose
				// below frees it.
				dropCombinedImage();

				if ( myTopImage != null )
				{
					myTopImage.Dispose();
				}

				myTopImage = ( value == null ? null : value.Clone() as Image );

				Redraw();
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

				dropCombinedImage();

				if ( myBottomImage != null )
				{
					myBottomImage.Dispose();
				}

				myBottomImage = ( value == null ? null : value.Clone() as Image );

				Redraw();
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

				dropCombinedImage();

				if ( myTopOverlayImages != null )
				{
					foreach ( Image topImage in myTopOverlayImages )
					{
						if ( topImage != null )
						{
							topImage.Dispose();
						}
					}
					myTopOverlayImages = null;
				}

				if ( value != null )
				{
					// The new array keeps the caller's length and null slots and clones each
					// non-null image. An empty array is stored, but combining treats it as having
					// no overlays.
					myTopOverlayImages = new Image[ value.Length ];

					for ( int   i = 0; i < myTopOverlayImages.Length; i++ )
					{
						myTopOverlayImages[ i ] = value[ i ] == null ? null : value[ i ].Clone() as Image;
					}
				}

				Redraw();
			}
		}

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

				// Without a bottom image the flag cannot change the combined result, so the cache
				// is kept and nothing is repainted.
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

		/// <summary>
		/// With no top image the cache is null. With a top image but no visible bottom and no
		/// overlays, the cache is the top image itself. Otherwise a new bitmap is as wide as the
		/// wider layer and as tall as both together: a 400x300 top over a 350x100 bottom gives
		/// 400x400, with the bottom drawn at y 300.
		/// </summary>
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

			Bitmap		image;
			image = new Bitmap( width, height );

			using( Graphics graphics = Graphics.FromImage( image ) )
			{
				if ( hasTop )
				{
					graphics.DrawImage( myTopImage, destTopRect, bpMapSource,
						GraphicsUnit.Pixel );
				}

				if ( hasBottom )
				{
					graphics.DrawImage( myBottomImage, destBqgraphRect,  bargrapMapSource,
						GraphicsUnit.Pixel );
				}

				// Each overlay is stretched from its full size onto the top rectangle only. A
				// 200x150 overlay on a 400x300 top is scaled by two.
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
			}

			myCombinedImage = image;
		}

		/// <summary>
		/// Only a bitmap built by createCombinedImage is disposed. When the cache is simply the top
		/// image, it is left for that image's own setter.
		/// </summary>
		private void dropCombinedImage()
		{
			if ( myCombinedImage != null )
			{
				if ( ( myCombinedImage != myTopImage ) && ( myCombinedImage != myBottomImage ) )
				{
					myCombinedImage.Dispose();
				}

				myCombinedImage = null;
			}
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
		/// Paints BackColor when there is no top image. Otherwise it stretches the whole combined
		/// image to the client rectangle, so the picture takes the control's shape rather than its
		/// own aspect ratio.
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
			Redraw();
			base.OnSizeChanged (e);
		}

		#endregion

		#endregion

		/// <summary>
		/// Returns an object that holds this control's monitor until it is disposed, so a using
		/// block brackets the locked region. No member of this class enters that lock itself.
		/// </summary>
		public IDisposable	GetLocker()
		{
			return new Locker( this );
		}

		#region Inner classes

		/// <summary>
		/// Enters the monitor of the object given to the constructor and leaves it on Dispose. A
		/// null object means no lock is taken.
		/// </summary>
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

		private Image			myTopImage;
		private Image			myBottomImage;
		private Image[]			myTopOverlayImages;

		private Image			myCombinedImage;

		private bool			myShowBottomImage = true;

		#endregion
	}
}
