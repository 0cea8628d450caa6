/*
 * Loads an image from a stream and exposes a displayable Image, playing animated images frame by
 * frame through ImageAnimator. Setting ImageStream tears down the previous image and stream,
 * decodes the new one, records any decode failure in IsImageError and ImageErrorText instead of
 * throwing, and hands ImageChanged to MessageQueuePoster.Post; each animation frame does so again.
 * All state changes run under GetLocker, which locks this instance, and the nested locks taken by
 * init and deinit work because Monitor is re-entrant.
 */
using System;
using System.IO;
using System.Drawing;
using DalleZo.Utility;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	internal class ImageHolder_Bak : IDisposable
	{
		private EventHandler myImageChanged;
		/// <summary>
		/// Subscriptions use a compare-exchange loop: if another thread swaps the delegate between
		/// the read and the exchange, the combine is retried, so no concurrent subscription is
		/// lost.
		/// </summary>
		public event EventHandler ImageChanged
		{
			add
			{
				EventHandler origDelegate;
				EventHandler newDelegate;
				while (true)
				{
					origDelegate = myImageChanged;
					newDelegate = (EventHandler)Delegate.Combine(origDelegate, value);
					if (origDelegate == System.Threading.Interlocked.CompareExchange(ref myImageChanged, newDelegate, origDelegate))
						break;
				}
			}

			remove
			{
				EventHandler origDelegate;
				EventHandler newDelegate;
				while (true)
				{
					origDelegate = myImageChanged;
					newDelegate = (EventHandler)Delegate.Remove(origDelegate, value);
					if(origDelegate == System.Threading.Interlocked.CompareExchange(ref myImageChanged, newDelegate, origDelegate))
						break;
				}            
			}
		}

		/// <summary>
		/// Kept open after decoding because an Image read with Image.FromStream needs its stream
		/// for its whole life; deinit closes it only after both images are disposed.
		/// </summary>
		private Stream myImageStream;
		private Image myAnimatedImage;
		private Image myImage;
		private bool myIsDisposing = false;
		private bool myIsImageError;
		private string myImageErrorText;

		public ImageHolder_Bak()
		{
		}

		public ImageHolder_Bak(Stream imageStream)
		{
			this.ImageStream = imageStream;
		}

		public void Dispose()
		{
			using(GetLocker())
			{
				// Set before deinit so that FireImageChanged, if it runs after this point, raises
				// nothing.
				myIsDisposing = true;
				deinit();
			}
		}

		public Image Image { get { return myImage; } }

		public Stream ImageStream 
		{ 
			get 
			{
				return myImageStream;
			} 
			set
			{
				using (Locker trueLock = GetLocker())
				{
					try
					{
						init(value);
						myIsImageError = false;
					}
					catch (Exception ex)
					{
						myIsImageError = true;
						myImageErrorText = ex.Message;
					}

					// Raised on success and failure alike, so listeners need to check
					// IsImageError; a null stream also raises it, leaving Image null.
					FireImageChanged_Async();
				}
			}
		}
	


		public bool IsImageError { get { return myIsImageError; } }
		public string ImageErrorText { get { return myImageErrorText; } }

		private void FireImageChanged_Async()
		{
			MessageQueuePoster.Post(new VoidFunction(FireImageChanged));
		}

		private void FireImageChanged()
		{
			if (!myIsDisposing)
			{
				if (myImageChanged != null)
					myImageChanged(this, null);
			}
		}

		private void init(Stream imageStream)
		{
			using (Locker trueLock = GetLocker())
			{
				deinit();

				if (imageStream == null)
					return;

				// Stored before decoding, so if FromStream throws, the stream is still closed by
				// the next deinit.
				myImageStream = imageStream;

				Image img = Image.FromStream(imageStream);
				if (ImageAnimator.CanAnimate(img))
				{
					myAnimatedImage = img;
					ImageAnimator.Animate(myAnimatedImage, new EventHandler(this.OnFrameChanged));
					createAnimationFrame();
				}
				else
				{
					myImage = img;
				}
			}
		}

		private void deinit()
		{
			using(GetLocker())
			{
				if (myImage != null)
				{
					myImage.Dispose();
					myImage = null;
				}

				if (myAnimatedImage != null)
				{
					ImageAnimator.StopAnimate(myAnimatedImage, new EventHandler(this.OnFrameChanged));
					myAnimatedImage.Dispose();
					myAnimatedImage = null;
				}

				if (myImageStream != null)
				{
					myImageStream.Close();
					myImageStream = null;
				}
			}
		}

		private void OnFrameChanged(Object source, EventArgs e)
		{
			using (GetLocker())
			{
				if ((myAnimatedImage == null) || myIsDisposing)
					return;

				ImageAnimator.UpdateFrames(myAnimatedImage);

				createAnimationFrame();

				FireImageChanged_Async();
			}
		}

		private void createAnimationFrame()
		{
			// Each frame replaces myImage with a fresh bitmap copy of the animator's current
			// frame; the previous copy is disposed first.
			if(myImage != null)
			{
				myImage.Dispose();
				myImage = null;
			}

			// Draw the next frame in the animation.
			Bitmap currentFrame = new Bitmap(myAnimatedImage.Width, myAnimatedImage.Height);
			using(Graphics grClerer = Graphics.FromImage(currentFrame))
			{
				grClerer.DrawImage(myAnimatedImage, new Point(0, 0));
			}
			myImage = currentFrame;
		}

		public Locker GetLocker()
		{
			return new Locker(this);
		}
	}
}
