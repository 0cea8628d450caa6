/*
 * Derives small and large icons from one ImageHolder and caches them. After an icon is built, the
 * holder's bitmap is unloaded to free it, and Image reloads it on the next access. Unload disposes
 * both cached icons as well as the bitmap.
 */
using System.Drawing;

namespace AvalancheResources
{
	internal class IconHolder
	{
		private ImageHolder myImageHolder;
		
		internal IconHolder()
		{
			myImageHolder = new ImageHolder();
		}

		internal IconHolder(string imageFileName)
		{
			myImageHolder = new ImageHolder(imageFileName);
		}

		internal IconHolder(string imageFileName, Color transparentColor)
		{
			myImageHolder = new ImageHolder(imageFileName, transparentColor);
		}

		internal void Unload()
		{
            if (mySmallIcon != null)
			{
				mySmallIcon.Dispose();
				mySmallIcon = null;
			}
			if (myLargeIcon != null)
			{
				myLargeIcon.Dispose();
				myLargeIcon = null;
			}
			myImageHolder.Unload();
		}

		private Icon mySmallIcon;

		internal Icon SmallIcon
		{
			get
			{
				if (mySmallIcon == null)
				{
					// Only the first access builds the icon; later ones return the cached icon
					// until Unload.
					mySmallIcon = myImageHolder.CreateSmallIcon();
					myImageHolder.Unload();
				}
				return mySmallIcon;
			}
		}

		private Icon myLargeIcon;

		internal Icon LargeIcon
		{
			get
			{
				if (myLargeIcon == null)
				{
					myLargeIcon = myImageHolder.CreateLargeIcon();
					myImageHolder.Unload();
				}
				return myLargeIcon;
			}
		}

		internal Image Image
		{
			get
			{
				return myImageHolder.Image;
			}
		}

	}
}
