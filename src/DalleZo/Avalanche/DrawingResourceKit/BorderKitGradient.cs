/*
 * Draws a border made of four gradient strips, one per side, each with its own thickness, and
 * serialises its colours and thicknesses. Each instance owns three UniColor objects, and the
 * colour properties change them in place, so a copy made by the copy constructor gets its own
 * objects. Draw cuts the left, right, top and bottom strips out of the target rectangle and fills
 * each with a gradient. When the graphics is forced to black and white, it fills them with black
 * instead. GetInnerRect and GetOuterRect add or remove exactly the four thicknesses, and Load must
 * read the seven values in the order Save writes them.
 */
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using DalleZo.Avalanche.UniversalGDI;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.DrawingResourceKit
{
    public class BorderKitGradient : IBorderKit
    {
        /// <summary>
        /// The field initialisers create the colour objects that the properties write into. The
        /// default constructor then replaces the light colour with ControlLightLight.
        /// </summary>
        private UniColor myLightColor = new UniColor(SystemColors.ControlLight);
        private UniColor myMidColor = new UniColor(SystemColors.Control);
        private UniColor myDarkColor = new UniColor(SystemColors.ControlDark);

        /// <summary>
        /// These are public thicknesses in pixels, read directly by the strip helpers and the inset
        /// math. Nothing checks them for negative values.
        /// </summary>
        public int TopWidth = 1;
        public int BottomWidth = 1;
        public int LeftWidth = 1;
        public int RightWidth = 1;

        //------------------------------------------------------------------------------
        #region --------------- Create and Initialization

        public BorderKitGradient()
        {
            LightColor = SystemColors.ControlLightLight;
            MidColor = SystemColors.Control;
            DarkColor = SystemColors.ControlDark;

            TopWidth = 1;
            // The default border is thicker at the bottom: 1, 4, 1 and 1 pixels for top, bottom,
            // left and right.
            BottomWidth = 4;
            LeftWidth = 1;
            RightWidth = 1;
        } 

        public BorderKitGradient(Color light, Color mid, Color dark, int topWidth, int bottomWidth, int leftWidth, int rightWidth)
        {
            LightColor = light;
            MidColor = mid;
            DarkColor = dark;

            TopWidth = topWidth;
            BottomWidth = bottomWidth;
            LeftWidth = leftWidth;
            RightWidth = rightWidth;
        }         

        public BorderKitGradient(BorderKitGradient other)
        {
            // The copy goes through the colour setters, so the new kit writes into its own
            // UniColor objects instead of sharing the source's.
            LightColor = other.LightColor;
            MidColor = other.MidColor;
            DarkColor = other.DarkColor;

            TopWidth = other.TopWidth;
            BottomWidth = other.BottomWidth;
            LeftWidth = other.LeftWidth;
            RightWidth = other.RightWidth;
        }

        public IBorderKit Clone()
        {
            return new BorderKitGradient(this);
        }

        public void Dispose()
        {
        }
        #endregion
        //------------------------------------------------------------------------------

        private Rectangle getTopRect(Rectangle fromRect)
        {
            // The horizontal strips use Width - 1. For (10,20,100,50) with TopWidth 1, the top
            // strip is (10,20,99,1).
            return new Rectangle(fromRect.Left, fromRect.Top, fromRect.Width - 1, TopWidth);
        }

        private Rectangle getBottomRect(Rectangle fromRect)
        {
            // With (10,20,100,50) and BottomWidth 4, Bottom is 70, so the strip is (10,66,99,4).
            return new Rectangle(fromRect.Left, fromRect.Bottom - BottomWidth, fromRect.Width - 1, BottomWidth);
        }

        private Rectangle getLeftRect(Rectangle fromRect)
        {
            // The vertical strips use Height - 1. For example, (10,20,100,50) with LeftWidth 1
            // gives (10,20,1,49).
            return new Rectangle(fromRect.Left, fromRect.Top, LeftWidth, fromRect.Height - 1);
        }

        private Rectangle getRightRect(Rectangle fromRect)
        {
            // Right is Left + Width, so (10,20,100,50) with RightWidth 1 gives (109,20,1,49).
            return new Rectangle(fromRect.Right - RightWidth, fromRect.Top, RightWidth, fromRect.Height - 1);
        }

        /// <summary>
        /// All instances share this colour and only read it, so no per-instance black colour is
        /// created.
        /// </summary>
        private static UniColor ourBlackColor = new UniColor(Color.Black);
        public void Draw(UniGraphics g, Rectangle drawRect)
        {
            // In forced black-and-white mode, every strip uses black at both gradient ends, which
            // gives solid black sides.
            if (g.IsForcedBW)
            {
                //draw border black color gradient: Horizontal
                LineDrawHelper.drawVGradientRect(g, ourBlackColor, ourBlackColor, true, getLeftRect(drawRect));
                LineDrawHelper.drawVGradientRect(g, ourBlackColor, ourBlackColor, false, getRightRect(drawRect));

                //draw border black color gradient: Vertical
                LineDrawHelper.drawHGradientRect(g, ourBlackColor, ourBlackColor, true, getTopRect(drawRect));
                LineDrawHelper.drawHGradientRect(g, ourBlackColor, ourBlackColor, false, getBottomRect(drawRect));
            }
            else
            {
                //draw border Light-Mid color gradient: Horizontal
                LineDrawHelper.drawVGradientRect(g, myLightColor, myMidColor, true, getLeftRect(drawRect));
                // The right and bottom strips run from mid to dark with the boolean set to false.
                // The left and top strips run from light to mid with it set to true.
                LineDrawHelper.drawVGradientRect(g, myMidColor, myDarkColor, false, getRightRect(drawRect));
                
                //draw border Light-Mid color gradient: Vertical
                LineDrawHelper.drawHGradientRect(g, myLightColor, myMidColor, true, getTopRect(drawRect));
                // The top and bottom strips are painted after the left and right ones, so wherever
                // the strips share corner pixels, the horizontal strips are drawn last.
                LineDrawHelper.drawHGradientRect(g, myMidColor, myDarkColor, false, getBottomRect(drawRect));
            }
        }        

        public Rectangle GetInnerRect(Rectangle outerRect)
        {
            // Each side is inset by its own thickness. With the default 1, 4, 1, 1, an outer
            // (0,0,100,50) gives (1,1,98,45). A rectangle thinner than the border yields a
            // negative size, which is not clamped.
            int left = outerRect.Left + LeftWidth;
            int top = outerRect.Top + TopWidth;
            int width = outerRect.Width - (LeftWidth + RightWidth);
            int height = outerRect.Height - (TopWidth + BottomWidth);
            return new Rectangle(left, top, width, height);
        }        

        public Rectangle GetOuterRect(Rectangle innerRect)
        {
            // This is the exact inverse of GetInnerRect, so (1,1,98,45) returns (0,0,100,50) with
            // the default thicknesses.
            int left = innerRect.Left - LeftWidth;
            int top = innerRect.Top - TopWidth;
            int width = innerRect.Width + (LeftWidth + RightWidth);
            int height = innerRect.Height + (TopWidth + BottomWidth);
            return new Rectangle(left, top, width, height);
        }

        public Color LightColor
        {
            get { return myLightColor.GdiPlusColor; }
            // The setter writes into the existing UniColor rather than replacing it, which keeps
            // each instance's colour objects its own.
            set { myLightColor.GdiPlusColor = value; }
        }

        public Color MidColor
        {
            get { return myMidColor.GdiPlusColor; }
            set { myMidColor.GdiPlusColor = value; }
        }

        public Color DarkColor
        {
            get { return myDarkColor.GdiPlusColor; }
            set { myDarkColor.GdiPlusColor = value; }
        }

        //--------------------------------------------------

        public void Load(IFormatter formatter, Stream stream)
        {
            // Values are read by position, not by the names Save attaches: three colours, then the
            // top, bottom, left and right thicknesses. A stream in another order fails on the
            // unboxing casts or puts values on the wrong sides.
            HierarchicalReadAdapter arch = new HierarchicalReadAdapter(formatter, stream);

            LightColor = (Color)arch.Deserialize();
            MidColor = (Color)arch.Deserialize();
            DarkColor = (Color)arch.Deserialize();

            TopWidth = (int)arch.Deserialize();
            BottomWidth = (int)arch.Deserialize();
            LeftWidth = (int)arch.Deserialize();
            RightWidth = (int)arch.Deserialize();
        }

        public void Save(IFormatter formatter, Stream stream)
        {
            HierarchicalWriteAdapter arch = new HierarchicalWriteAdapter(formatter, stream);
            
            // The write order here must match the read order in Load: colours first, then the
            // thicknesses as top, bottom, left, right.
            arch.Serialize(LightColor, "LightColor");
            arch.Serialize(MidColor, "MidColor");
            arch.Serialize(DarkColor, "DarkColor");

            arch.Serialize(TopWidth, "TopWidth");
            arch.Serialize(BottomWidth, "BottomWidth");
            arch.Serialize(LeftWidth, "LeftWidth");
            arch.Serialize(RightWidth, "RightWidth");

            arch.Flush();
        }

        //--------------------------------------------------
    }
}
