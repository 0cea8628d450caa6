/*
 * Reads files embedded in this assembly, adding the namespace prefix to each name, and turns them
 * into images, bitmaps or cursors. Each loader returns null when the resource is missing.
 * LoadImage(bool, string) can first try a file beside the executable and falls back to the
 * embedded copy.
 */
using System.Drawing;
using System.IO;
using System.Reflection;

namespace AvalancheResources
{
	internal class EmbeddedResourceLoader
	{
		private static Assembly thisAssembly;
		
		internal static Stream GetEmbeddedResourceStream(string fileName)
		{
			if (thisAssembly == null)
			{
				// The assembly is looked up once and cached for later calls.
				thisAssembly = Assembly.GetAssembly(typeof(EmbeddedResourceLoader));
			}
			// For example "Foo.png" is requested as "AvalancheResources.Foo.png", and a missing
			// name gives null.
			return thisAssembly.GetManifestResourceStream("AvalancheResources." + fileName);
		}
		
		internal static Image LoadImage(string fileName)
		{
			Stream s = GetEmbeddedResourceStream(fileName);
			if (s == null)
			{
				return null;
			}
			else
			{
				// A GDI+ image needs its source stream open for as long as the image lives, so the
				// data is copied to memory first and the resource stream can be closed right
				// after.
				Image image = Image.FromStream(CopyToMemory(s));
				s.Close();
				return image;
			}
		}
		
		private static MemoryStream CopyToMemory(Stream s)
		{
			MemoryStream ms = new MemoryStream();
			byte[] buffer = new byte[4096];
			int read;
			while ((read = s.Read(buffer, 0, buffer.Length)) > 0)
			{
				ms.Write(buffer, 0, read);
			}
			ms.Position = 0;
			return ms;
		}
		
		internal static Image LoadImageFromDisk(string fileName)
		{
			// Any exception while finding or reading the file is swallowed and gives null, so the
			// caller falls back to the embedded resource.
			try
			{
				string path = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
				string filePath = Path.Combine(path, fileName);
				if (File.Exists(filePath))
				{
					return Image.FromFile(filePath);
				}
			}
			catch
			{
			}
			return null;
		}
		
		internal static Image LoadImage(bool tryDisk, string fileName)
		{
			Image image;
			if (tryDisk)
			{
				image = LoadImageFromDisk(fileName);
				if (image != null)
				{
					return image;
				}
			}
			return LoadImage(fileName);
		}
		
		internal static Bitmap LoadBitmap(string fileName)
		{
			Stream s = GetEmbeddedResourceStream(fileName);
			if (s == null)
			{
				return null;
			}
			else
			{
				Bitmap bitmap = new Bitmap(CopyToMemory(s));
				s.Close();
				return bitmap;
			}
		}

		internal static System.Windows.Forms.Cursor LoadCursor(string fileName)
		{
			Stream s = GetEmbeddedResourceStream(fileName);
			if (s == null)
			{
				return null;
			}
			else
			{
				System.Windows.Forms.Cursor cursor = new System.Windows.Forms.Cursor(s);
				s.Close();
				return cursor;
			}
		}
	}
}
