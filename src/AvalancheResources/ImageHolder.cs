/*
 * Lazily loads a bitmap from an embedded resource, or optionally from a disk file. It scales the
 * bitmap to 16x16 unless the original size is kept, and applies a transparent color when one is
 * set. A holder with no file name shows a shared question-mark image instead. Every holder is
 * added to a static list, so LoadAll, UnloadAll and Check can act on all of them. Icons are made
 * by rescaling the loaded image.
 */
using System;
using System.Drawing;
using System.Collections;

namespace AvalancheResources
{
	public class ImageHolder
	{
		private string myImageFileName;
		private Bitmap myBitmap;
		private bool myKeepOriginalSize;
		private bool myUseDiskFile;
		private Color myTransparentColor = Color.Empty;

		internal ImageHolder()
		{
			myImageFileName = null;
			ourAllImages.Add(this);
		}

		internal ImageHolder(string imageFileName)
		{
			myImageFileName = imageFileName;
			ourAllImages.Add(this);
		}

		internal ImageHolder(string imagefileName, Color transparentColor) : this(imagefileName)
		{
			myTransparentColor = transparentColor;
		}

		internal ImageHolder(string imageFileName, Color transparentColor, bool keepOriginalSize) : this(imageFileName, transparentColor)
		{
			myKeepOriginalSize = keepOriginalSize;
		}

		/// <summary>
		/// Only the file name is copied; transparency, size and disk options keep their defaults.
		/// </summary>
		internal ImageHolder(ImageHolder other)
		{
			if (other.myImageFileName != null)
			{
				myImageFileName = other.myImageFileName;
			}
			else
			{
				myImageFileName = null;
			}
			ourAllImages.Add(this);
		}

		internal ImageHolder(string imageFileName, Color transparentColor, bool keepOriginalSize, bool useDiskFile) : this(imageFileName, transparentColor, keepOriginalSize)
		{
			myUseDiskFile = useDiskFile;
		}

		private static Image myDefaultImage = null;

		public Image Image
		{
			get
			{
				if (myBitmap == null)
				{
					// A null result is not cached, so the next access tries to load again.
					Image image = myImageFileName == null ? DefaultImage : EmbeddedResourceLoader.LoadImage(myUseDiskFile, myImageFileName);
					if (image == null)
					{
						return null;
					}
						
					if (myKeepOriginalSize)
					{
						myBitmap = new Bitmap(image);
					}
					else
					{
						// For example, a 32x32 resource is redrawn as a 16x16 bitmap.
						myBitmap = new Bitmap(image, new Size(16, 16));
					}
					if (myTransparentColor != Color.Empty)
					{
						myBitmap.MakeTransparent(myTransparentColor);
					}
					// The shared default image is not disposed here, because other holders reuse
					// it.
					if (myImageFileName != null)
					{
						image.Dispose();
					}
				}
                return myBitmap;
			}
		}

		internal void UpdateImage(string imageFileName)
		{
			if (imageFileName != myImageFileName)
			{
				// Unloading drops the old bitmap, so the next Image access loads the new file.
				this.Unload();
				myImageFileName = imageFileName;
			}
		}

		internal static Image DefaultImage
		{
			get
			{
				if (myDefaultImage == null)
				{
					// The system question icon, scaled to 16x16, is built once and kept in a
					// static field.
					myDefaultImage = new Bitmap(SystemIcons.Question.ToBitmap(), 16, 16);
				}
				return myDefaultImage;
			}
		}

		internal bool Load()
		{
			// Reading Image triggers the load; false means the image could not be found.
			return Image != null;
		}

		internal void Unload()
		{
            if (myBitmap != null)
            {
                myBitmap.Dispose();
                myBitmap = null;
            }
        }

		internal bool Loaded
		{
			get
			{
				return (myBitmap != null);
			}
			set
			{
				if (value)
				{
					this.Load();
				}
				else
				{
					this.Unload();
				}
			}
		}
		
		private static ArrayList ourAllImages = new ArrayList();

		internal static bool LoadAll()
		{
			bool ok;
			ok = true;
			foreach (Object obj in ourAllImages)
			{
				ImageHolder holder;
				holder = obj as ImageHolder;
				if (!holder.Load())
				{
					ok = false;
				}
			}
			return ok;
		}

		internal static void UnloadAll()
		{
			foreach (Object obj in ourAllImages)
			{
				ImageHolder holder;
				holder = obj as ImageHolder;
				holder.Unload();
			}
		}
		
		internal static bool Check()
		{
			bool ok;
			ok = LoadAll();
			UnloadAll();
			return ok;
		}
		
		internal Icon CreateSmallIcon()
		{
			return CreateIcon(System.Windows.Forms.SystemInformation.SmallIconSize);
		}

		internal Icon CreateLargeIcon()
		{
			return CreateIcon(System.Windows.Forms.SystemInformation.IconSize);
		}

		private Icon CreateIcon(Size iconSize)
		{
			Bitmap bitmap;
			IntPtr hIconPtr;
			Icon icon;
			
			// The image is redrawn at the requested size, such as SmallIconSize, and the icon
			// wraps the handle from GetHicon. The temporary bitmap is disposed once that handle
			// exists.
			bitmap = new Bitmap(this.Image, iconSize);
			hIconPtr = bitmap.GetHicon();
			icon = Icon.FromHandle(hIconPtr);
			bitmap.Dispose(); 

			return icon;
		}

		
	}
}
