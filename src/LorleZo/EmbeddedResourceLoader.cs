/*
 * Opens resources embedded in this assembly by file name and turns them into images, bitmaps,
 * cursors or icons. Each loader asks GetEmbeddedResourceStream for the stream, returns null when
 * the resource is missing, builds the object, then closes the stream.
 */
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace LorleZo {
	internal class EmbeddedResourceLoader {
		/// <summary>
		/// Looked up on the first request and cached for every later call.
		/// </summary>
		private static Assembly thisAssembly = null;
		/// <summary>
		/// Joined to every file name with a dot to form the manifest resource name.
		/// </summary>
		private static string assemblyDefaultNamespace = "LorleZo";

		/// <summary>
		/// Resource names are the namespace prefix plus the file name, e.g. "Chevron.bmp" becomes
		/// "LorleZo.Chevron.bmp". Returns null when no such resource is embedded.
		/// </summary>
		internal static Stream GetEmbeddedResourceStream( string fileName ) {
			if ( thisAssembly == null ) {
				thisAssembly = Assembly.GetAssembly( typeof ( EmbeddedResourceLoader ) );
			}

			return thisAssembly.GetManifestResourceStream( assemblyDefaultNamespace + "." + fileName );
		}

		internal static Image LoadImage( string fileName ) {
			Stream imageStream = GetEmbeddedResourceStream( fileName );
			// A missing resource gives null rather than an exception, so callers must check the
			// result.
			if ( imageStream == null ) {
				return null;
			}

			Image image = Image.FromStream( imageStream );
			imageStream.Close();
			return image;
		}

		internal static Bitmap LoadBitmap( string fileName ) {
			Stream imageStream = GetEmbeddedResourceStream( fileName );
			if ( imageStream == null ) {
				return null;
			}

			Bitmap bitmap = new Bitmap( imageStream );
			imageStream.Close();
			return bitmap;
		}

		internal static Cursor LoadCursor( string fileName ) {
			Stream imageStream = GetEmbeddedResourceStream( fileName );
			if ( imageStream == null ) {
				return null;
			}

			Cursor cursor = new Cursor( imageStream );
			imageStream.Close();
			return cursor;
		}

		internal static Icon LoadIcon( string fileName ) {
			Stream imageStream = GetEmbeddedResourceStream( fileName );
			if ( imageStream == null ) {
				return null;
			}

			Icon icon = new Icon( imageStream );
			imageStream.Close();
			return icon;
		}
	}
}
