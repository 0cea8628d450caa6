/*
 * A header cell that asks for a 1x1 size and fills whatever bounds the header gives it with the
 * header's border color, or with black when rendering is forced to black and white.
 */
using System.Drawing;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
    public class HeaderCellSeparator : HeaderCell {
        public HeaderCellSeparator(ComponentHost host) : base(host) { }

        public override Size GetPreferredSize(Graphics g,RenderingContext c) {
            return (new Size(1,1));
        }

        public override void Render(Graphics g,RenderingContext context) {
            Size clientSize=context.GetClientSize(this);

            // Header must already be set, as Header.AddCell does, because the border color is read
            // from it.
            using (Brush b=new SolidBrush(context.IsForcedBW ? Color.Black : Header.BorderColor)) {
                g.FillRectangle(b,0,0,clientSize.Width,clientSize.Height);
            }
        }
    }
}
