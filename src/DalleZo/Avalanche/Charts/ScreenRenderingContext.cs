/*
 * Rendering context for on-screen drawing, shared through the single Instance field: each query
 * casts the component's Host to a WinForms control and reads or changes that control directly.
 */
namespace DalleZo.Avalanche.Charts {
    using System.Drawing;
    using System.Windows.Forms;

    public class ScreenRenderingContext : RenderingContext {

        /// <summary>
        /// One shared instance, so IsForcedBW set here affects all screen drawing that uses
        /// Instance.
        /// </summary>
        public static readonly ScreenRenderingContext Instance = new ScreenRenderingContext();

        private bool myIsForcedBW;
        
        public Size GetClientSize(HostedComponent c) {
            Control control = (Control) c.Host;
            return control.ClientSize;
        }

        public Rectangle GetBounds(HostedComponent c) {
            Control control = (Control)c.Host;
            return control.Bounds;
        }

        /// <summary>
        /// Client rectangle in screen coordinates, whereas the print context sums its stored parent
        /// offsets.
        /// </summary>
        public Rectangle GetAbsolutePosition(HostedComponent c) {
            Control control = (Control)c.Host;
            return control.RectangleToScreen(control.ClientRectangle);
        }

        public Graphics CreateGraphics(HostedComponent c) {
            Control control = (Control)c.Host;
            return control.CreateGraphics();
        }

        public ComponentHost CreateNewComponentHost() {
            return new ScreenHost();
        }

        /// <summary>
        /// Requires the host to be a ScreenHost; the cast throws otherwise.
        /// </summary>
        public void SetBounds(HostedComponent c, int x, int y, int width, int height) {
            ((ScreenHost)c.Host).SetBounds(x, y, width, height);
        }

        public void SetVisible(HostedComponent c, bool visible) {
            ScreenHost host = (ScreenHost) c.Host;
            if (host.Visible != visible) {
                host.Visible = visible;
            }
        }

        public bool IsVisible(HostedComponent c) {
            return ((ScreenHost) c.Host).Visible;
        }

        /// <summary>
        /// Fixed at 96 whatever the actual display.
        /// </summary>
        public float DpiX {
            get { return 96; }
        }

        public float DpiY {
            get { return 96; }
        }

        /// <summary>
        /// Union of all monitors' bounds: screens of 1920x1080 at (0, 0) and 1280x1024 at (-1280,
        /// 0) give left -1280, right 1920, top 0 and bottom 1080, so a 3200x1080 rectangle.
        /// </summary>
        public Rectangle GetDeviceCoordinateBounds() {
            int left = int.MaxValue;
            int right = int.MinValue;
            int top = int.MaxValue;
            int bottom = int.MinValue;
            foreach (Screen s in Screen.AllScreens) {
                Rectangle r = s.Bounds;
                if (r.Left < left) {
                    left = r.Left;
                }

                if (r.Right > right) {
                    right = r.Right;
                }

                if (r.Top < top) {
                    top = r.Top;
                }

                if (r.Bottom > bottom) {
                    bottom = r.Bottom;
                }
            }

            return new Rectangle(left, top, right-left, bottom-top);
        }

        public bool IsForcedBW {
            get { return myIsForcedBW; }
            set { myIsForcedBW = value; }
        }
    }
}
