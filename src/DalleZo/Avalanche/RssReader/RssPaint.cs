/*
 * Lays out images inside rectangles for GDI+ painting. DrawImage shrinks an image that does not
 * fit into a letterboxed bitmap made by ResizeImage, and centres one that fits using
 * CenteredLocation. Draw2ImagesVerticalSplit splits a rectangle into two side-by-side halves and
 * calls DrawImage for each half.
 */
using System.Drawing;

namespace DalleZo.Avalanche.RssReader
{
   public class RssPaint
   {
      public static Point CenteredLocation(Size size, Rectangle r)
      {
         // Integer division rounds the offset toward zero, and a size larger than r gives a
         // negative offset; example: size 50x30 in (10,10,100,100) gives (35,45).
         int x = r.X + (r.Width - size.Width) / 2;
         int y = r.Y + (r.Height - size.Height) / 2;

         return new Point(x, y);
      }

      public static Image ResizeImage(Image toResize, Size dstSize)
      {
         double aspectSrc = toResize.Width / (double)toResize.Height;
         double aspectDst = dstSize.Width / (double)dstSize.Height;

         Rectangle r;

         // A relatively wider source keeps the full width with bands above and below; example:
         // 200x100 into 100x100 gives height 100*1/2=50, top 25, rectangle (0,25,100,50).
         if (aspectSrc > aspectDst)
         {
            int height = (int)System.Math.Round(dstSize.Height * aspectDst / aspectSrc);
            int top = (dstSize.Height - height) / 2;
            r = new Rectangle(0, top, dstSize.Width, height);
         }
         else
         {
            int width = (int)System.Math.Round(dstSize.Width * aspectSrc / aspectDst);
            int left = (dstSize.Width - width) / 2;
            r = new Rectangle(left, 0, width, dstSize.Height);
         }

         Bitmap bmp = new Bitmap(dstSize.Width, dstSize.Height);

         using (Graphics g = Graphics.FromImage(bmp))
         {
            g.DrawImage(
                toResize,
                r,
                0, 0, toResize.Width, toResize.Height,
                GraphicsUnit.Pixel);
         }
         return bmp;
      }

      public static void DrawImage(Graphics g, Image img, Rectangle r)
      {
         if (img != null)
         {
            // Scaling happens only when a side is too small, so images are never enlarged; the
            // temporary bitmap exactly matches r and is disposed after drawing.
            if (r.Width < img.Width || r.Height < img.Height)
            {
               using (Image i2 = ResizeImage(img, r.Size))
               {
                  g.DrawImage(
                      i2, r,
                      0, 0, i2.Width, i2.Height,
                      GraphicsUnit.Pixel);

               }
            }
            else
            {
               Point pt = CenteredLocation(img.Size, r);
               Rectangle r2 = new Rectangle(pt, img.Size);

               g.DrawImage(
                   img,
                   r2,
                   0, 0, img.Width, img.Height,
                   GraphicsUnit.Pixel);
            }
         }
      }

      // img1 painted left, img2 painted right
      public static void Draw2ImagesVerticalSplit(Graphics g, Image img1, Image img2, Rectangle r)
      {
         int width = r.Width / 2;
         Rectangle r1 = new Rectangle(r.X, r.Y, width, r.Height);
         Rectangle r2 = new Rectangle(r.X + width, r.Y, r.Width - width, r.Height);

         DrawImage(g, img1, r1);
         DrawImage(g, img2, r2);
      }
   }
}
