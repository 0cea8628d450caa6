/*
 * Holds its own Bitmap copy of a caller's image, optionally disposes the caller's original, and
 * frees the copy on replacement or Dispose.
 */
#region Using directives

using System;
using System.Drawing;

#endregion // Using directives

namespace LorleZo
{

public class WrappedImage : IDisposable
{
	public WrappedImage( Image image, bool takeOwnership ) 
	{
		// The copy is taken before the source is disposed, because building it reads the source.
		myImage = image != null? new Bitmap( image ): null;
		if( takeOwnership && image != null )
			image.Dispose();
	}

	public void SetImage( Image image, bool takeOwnership ) 
	{ 
		if( myImage != null )
		{
			myImage.Dispose();
			myImage = null;
		}
		myImage = image != null? new Bitmap( image ): null;
		if( takeOwnership && image != null )
			image.Dispose();
	}

	/// <summary>
	/// A missing image reports 0 for both Height and Width.
	/// </summary>
	public int Height { get { if( myImage != null ) return myImage.Height; else return 0; } }
	public int Width { get { if( myImage != null ) return myImage.Width; else return 0;} }
	/// <summary>
	/// The returned image still belongs to this object and is disposed by SetImage or Dispose.
	/// </summary>
	public Image GetImageRef(){ return myImage; }

	#region IDisposable Members
	public void Dispose()
	{
		if( myImage != null )
		{
			myImage.Dispose();
			myImage = null;
		}
	}
	#endregion
		
	private Image myImage;
}

}
