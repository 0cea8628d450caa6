using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace DalleZo.Utility
{
    /// <summary>
    /// A helper class for combining two colors.
    /// </summary>
    public class MixColors
    {
        /// <summary>
        /// Combines <paramref name="c1"/> with <paramref name="c2"/>.
        /// </summary>
        /// <param name="c1">The first color</param>
        /// <param name="c2">The second color</param>
        /// <param name="percentOfFirst">Percentage of the result that is given to c1 color.</param>
        /// <returns>The result color from combining c1 with c2.</returns>
        public static Color Mix(Color c1, Color c2, int percentOfFirst)
        {
            // Rejects values outside 0..100, which would push channels outside the byte range.
            Param.Check(percentOfFirst >= 0 && percentOfFirst <= 100);

            return Color.FromArgb(
                Mix(c1.A, c2.A, percentOfFirst),
                Mix(c1.R, c2.R, percentOfFirst),
                Mix(c1.G, c2.G, percentOfFirst),
                Mix(c1.B, c2.B, percentOfFirst));
        }

        private static byte Mix(byte b1, byte b2, int percentOfFirst)
        {
            // Integer division truncates: mixing 255 and 0 at 50 percent gives 12750 / 100 = 127.
            return (byte)((b1 * percentOfFirst + b2 * (100 - percentOfFirst)) / 100);
        }
    }
}
