using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace DalleZo.Avalanche.WeatherMaps
{
	/// <summary>
	/// The weather map view: a DoublePictureBox whose top image may be an animated map (a
	/// multi-frame GIF) stepped through on a timer or frame by frame, and whose overlays leave
	/// their top SkipTopPixels rows (the overlay's own legend) undrawn.
	/// </summary>
	public class MyPictureBox : DoublePictureBox
	{
		/// <summary>
		/// GIF property holding the frame delays, in hundredths of a second.
		/// </summary>
		private const int FRAME_DELAY_PROPERTY = 0x5100;
		private const int DEFAULT_FRAME_DELAY_MS = 500;

		private Image myAnimatedImage;
		private int myFrameCount;
		private int myFrame;
		private Timer myTimer;

		public event EventHandler AnimationChanged;

		public MyPictureBox()
		{
			myTimer = new Timer();
			myTimer.Tick += new EventHandler(OnTimerTick);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				myTimer.Dispose();
				setAnimatedImage(null);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The map image. A multi-frame image is kept for animation and shown at its first frame.
		/// </summary>
		public new Image TopImage
		{
			get { return base.TopImage; }
			set
			{
				using (GetLocker())
				{
					setAnimatedImage(value);
					if (myAnimatedImage == null)
						base.TopImage = value;
					else
						showFrame(0);
				}
			}
		}

		public bool CanAnimate
		{
			get { return myFrameCount > 1; }
		}

		public bool Animate
		{
			get { return myTimer.Enabled; }
			set
			{
				bool animate = value && CanAnimate;
				if (animate == myTimer.Enabled)
					return;
				if (animate)
					myTimer.Interval = frameDelay(myFrame);
				myTimer.Enabled = animate;
				fireAnimationChanged();
			}
		}

		/// <summary>
		/// Shows the next frame; past the last frame it goes back to the first when wrap is set.
		/// </summary>
		public void GoToNextFrame(bool wrap)
		{
			if (!CanAnimate || (!wrap && myFrame == myFrameCount - 1))
				return;
			showFrame((myFrame + 1) % myFrameCount);
			fireAnimationChanged();
		}

		public void GoToPrevFrame(bool wrap)
		{
			if (!CanAnimate || (!wrap && myFrame == 0))
				return;
			showFrame((myFrame + myFrameCount - 1) % myFrameCount);
			fireAnimationChanged();
		}

		/// <summary>
		/// Sets the overlays drawn over the map. The top skipTopPixels[i] rows of overlay i are left
		/// transparent.
		/// </summary>
		public void SetTopOverlays(Image[] images, int[] skipTopPixels)
		{
			if (images == null)
			{
				TopOverlayImages = null;
				return;
			}
			Image[] cropped = new Image[images.Length];
			for (int i = 0; i < images.Length; i++)
			{
				int skip = (skipTopPixels != null && i < skipTopPixels.Length) ? skipTopPixels[i] : 0;
				cropped[i] = crop(images[i], skip);
			}
			// The control keeps clones of what it is given, so the cropped copies go here.
			TopOverlayImages = cropped;
			foreach (Image image in cropped)
			{
				if (image != null)
					image.Dispose();
			}
		}

		private static Image crop(Image image, int skipTopPixels)
		{
			if (image == null)
				return null;
			Bitmap result = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
			int skip = Math.Max(0, Math.Min(skipTopPixels, image.Height));
			using (Graphics g = Graphics.FromImage(result))
			{
				Rectangle rect = new Rectangle(0, skip, image.Width, image.Height - skip);
				g.DrawImage(image, rect, rect, GraphicsUnit.Pixel);
			}
			return result;
		}

		private void setAnimatedImage(Image image)
		{
			bool wasAnimating = myTimer.Enabled;
			myTimer.Enabled = false;
			if (myAnimatedImage != null)
			{
				myAnimatedImage.Dispose();
				myAnimatedImage = null;
			}
			myFrameCount = 0;
			myFrame = 0;
			if (image != null && Array.IndexOf(image.FrameDimensionsList, FrameDimension.Time.Guid) >= 0
				&& image.GetFrameCount(FrameDimension.Time) > 1)
			{
				myAnimatedImage = (Image)image.Clone();
				myFrameCount = myAnimatedImage.GetFrameCount(FrameDimension.Time);
			}
			if (wasAnimating)
				fireAnimationChanged();
		}

		private void showFrame(int frame)
		{
			myFrame = frame;
			myAnimatedImage.SelectActiveFrame(FrameDimension.Time, frame);
			using (Bitmap current = new Bitmap(myAnimatedImage))
			{
				base.TopImage = current;
			}
		}

		private int frameDelay(int frame)
		{
			try
			{
				byte[] delays = myAnimatedImage.GetPropertyItem(FRAME_DELAY_PROPERTY).Value;
				int delay = BitConverter.ToInt32(delays, frame * 4) * 10;
				return delay > 0 ? delay : DEFAULT_FRAME_DELAY_MS;
			}
			catch (Exception)
			{
				return DEFAULT_FRAME_DELAY_MS;
			}
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			using (GetLocker())
			{
				if (!CanAnimate)
				{
					myTimer.Enabled = false;
					return;
				}
				showFrame((myFrame + 1) % myFrameCount);
				myTimer.Interval = frameDelay(myFrame);
			}
			fireAnimationChanged();
		}

		private void fireAnimationChanged()
		{
			if (AnimationChanged != null)
				AnimationChanged(this, EventArgs.Empty);
		}
	}
}
