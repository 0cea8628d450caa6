/*
 * Rendering context for printing that keeps no real controls: each component's bounds and
 * visibility live in hashtables keyed by the component. These are filled through SetBounds and
 * SetVisible and read back by the size, bounds and visibility queries, while DPI and device bounds
 * are fixed at construction.
 */
using System;

namespace DalleZo.Avalanche.Charts {
    using System.Collections;
    using System.Drawing;

    [Serializable]
    public class PrintRenderingContext : RenderingContext  {

        private Hashtable myVisibleComponents = new Hashtable();
        private Hashtable myHostedComponentsBounds;
        private float myDpiX;
        private float myDpiY;
        private readonly Rectangle myDeviceBounds;

        private bool myIsForcedBW;

        public PrintRenderingContext(float dpiX, float dpiY, Rectangle deviceBounds) {
            myHostedComponentsBounds = new Hashtable();
            myDpiX = dpiX;
            myDpiY = dpiY;
            myDeviceBounds = deviceBounds;
        }

        public Size GetClientSize(HostedComponent c) {
            Rectangle bounds = GetBounds(c);
            return new Size(bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Unboxes the stored Rectangle; a component with no SetBounds entry yields null and the
        /// cast then throws, so SetBounds must come first.
        /// </summary>
        public Rectangle GetBounds(HostedComponent c) {
            return (Rectangle) myHostedComponentsBounds[c];
        }

        /// <summary>
        /// Adds each ancestor's stored X and Y, so every ancestor needs bounds too: a child at (10,
        /// 20) in a parent at (100, 50) under a root at (0, 0) ends up at (110, 70).
        /// </summary>
        public Rectangle GetAbsolutePosition(HostedComponent c) {
            Rectangle rect = GetBounds(c);
            for (HostedComponent parent = c.Parent; parent != null; parent = parent.Parent) {
                Rectangle parentBounds = GetBounds(parent);
                rect.Offset(parentBounds.X, parentBounds.Y);
            }

            return rect;
        }

        public float DpiX {
            get { return myDpiX; }
        }

        public float DpiY {
            get { return myDpiY; }
        }

        public void SetBounds(HostedComponent c, int x, int y, int width, int height) {
            myHostedComponentsBounds[c] = new Rectangle(x, y, width, height);
        }

        public void SetVisible(HostedComponent c, bool visible) {
            // Stores the component itself or null, so IsVisible is false both for hidden
            // components and for ones never set.
            myVisibleComponents[c] = visible ? c : null;
        }

        public bool IsVisible(HostedComponent c) {
            return myVisibleComponents[c] != null;
        }

        public ComponentHost CreateNewComponentHost() {
            return null;
        }

        public Graphics CreateGraphics(HostedComponent c) {
            return null;
        }

        public Rectangle GetDeviceCoordinateBounds() {
            return myDeviceBounds;
        }

        public bool IsForcedBW {
            get { return myIsForcedBW; }
            set { myIsForcedBW = value; }
        }
    }
}
