using System.Windows.Forms;

namespace DalleZo.Avalanche.Charts {
    public abstract class HeaderCell:HostedComponent {
        /// <summary>
        /// Cells are display-only: they take no tab stop or keyboard selection.
        /// </summary>
        public HeaderCell(ComponentHost host) : base(host) {
            TabStop=false;
            Selectable=false;
        }
        /// <summary>
        /// Clicks do nothing by default; derived cells override.
        /// </summary>
        public override void OnClick(MouseEventArgs args) { }

        public Header Header {
            get {
                return (myHeader);
            }
            set {
                myHeader=value;
            }
        }

        /// <summary>
        /// Higher numbers are dropped first when the header lacks room; the default is 1.
        /// </summary>
        public int Priority {
            get {
                return (myPriority);
            }
            set {
                myPriority=value;
            }
        }

        /// <summary>
        /// Called by <see cref="Header"/> to find this cell's desired preferred size given the provided constraints
        /// </summary>
        /// <remarks>
        /// This function should only be called from <see cref="Header"/>
        /// </remarks>
        public abstract System.Drawing.Size GetPreferredSize(System.Drawing.Graphics g,RenderingContext c);

        private Header myHeader;
        private int myPriority=1;
    }
}
