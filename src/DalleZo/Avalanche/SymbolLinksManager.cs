using System.Drawing;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Windows.Forms;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility.Undo;
using DalleZo.Avalanche.PlugIn;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Keeps track of all symbol link options in effect for the application
	/// </summary>
    public class SymbolLinksManager
	{
        #region Private Class Data

        /// <summary>
        /// Created on first use without locking, so first access is expected from a single thread.
        /// </summary>
        private static SymbolLinksManager ourInstance = null;
        private ESymbolLinksScope myLinksScope;

        private ESymbolLinkTrigger myDefaultTrigger = ESymbolLinkTrigger.ESLTAltClick;
        #endregion

        #region Public Static
        /// <summary>
        /// represents the unique instance of the Manager
        /// </summary>
		public static SymbolLinksManager Instance
		{
			get
			{
				if(ourInstance == null)
				{
					ourInstance = new SymbolLinksManager();
				}
				return ourInstance;
            }
		}
        #endregion

        /// <summary>
        /// constructor
        /// </summary>
        private SymbolLinksManager()
		{
            // Index 0 is the unlinked image, 1 the linked one, 2 to 8 the link colors; the glyph
            // array uses the same indexes.
            myImages = new Image[9];
            myImages[0] = AvalancheResources.AvalancheImages.SLUnlink.Clone() as Image;
            myImages[1] = AvalancheResources.AvalancheImages.SLLink.Clone() as Image;
            myImages[2] = MakeColorSquare(Color.Green);
            myImages[3] = MakeColorSquare(Color.Red);
            myImages[4] = MakeColorSquare(Color.DodgerBlue);
            myImages[5] = MakeColorSquare(Color.Yellow);
            myImages[6] = MakeColorSquare(Color.Pink);
            myImages[7] = MakeColorSquare(Color.Purple);
            myImages[8] = MakeColorSquare(Color.Orange);

            myGlyphs = new Image[9];
            myGlyphs[0] = MakeGlyph(Color.Gray);
            myGlyphs[1] = MakeGlyph(Color.White);
            myGlyphs[2] = MakeGlyph(Color.Green);
            myGlyphs[3] = MakeGlyph(Color.Red);
            myGlyphs[4] = MakeGlyph(Color.DodgerBlue);
            myGlyphs[5] = MakeGlyph(Color.Yellow);
            myGlyphs[6] = MakeGlyph(Color.Pink);
            myGlyphs[7] = MakeGlyph(Color.Purple);
            myGlyphs[8] = MakeGlyph(Color.Orange);
        }

        #region Public Properties


        /// <summary>
        /// represents the scope of symbolLinks within the application
        /// </summary>
		public ESymbolLinksScope LinksScope
		{
			get 
			{
				return myLinksScope;
			}
			set
			{
				myLinksScope = value;
			}
		}

        /// <summary>
        /// represents the default trigger of symbolLinks within the application
        /// </summary>
        public ESymbolLinkTrigger DefaultTrigger
        {
            get
            {
                return myDefaultTrigger;
            }
            set
            {
                myDefaultTrigger = value;
            }
        }
        #endregion

        /// <summary>
        /// Reset the data in the SymbolLinksManager
        /// </summary>
        public void ResetData()
        {
            myLinksScope = ESymbolLinksScope.ESLSPage;
            myDefaultTrigger = ESymbolLinkTrigger.ESLTAltClick;
        }

        /// <summary>
        /// Propagate the SymbolLink to all other linked windows
        /// </summary>
        /// <param name="linkedSymbol">The new linked symbol</param>
        public void PropagateLink(AvalancheFormBase form, ESymbolLinkLevel level, string linkedSymbol)
        {
            if (level == ESymbolLinkLevel.ESLLNone)
                return;

            // Get the active form set..
            AvalancheEnvironmentForms avenv = form.AvalancheEnvironment as AvalancheEnvironmentForms;
            // Page scope uses the form's parent environment; global scope climbs one more level.
            avenv = avenv.ParentEnvironment;
            if (myLinksScope == ESymbolLinksScope.ESLSGlobal)
                avenv = avenv.ParentEnvironment;
            AvalancheForm[] allForms = avenv.ActiveFormSet;

            UndoBuffer.Get.BeginCompositeAction("Send " + linkedSymbol + " to linked windows");
            // now traverse the list and call ReceiveSymbolLink
            foreach (AvalancheForm avf in allForms)
            {
                var receiver = avf as ISymbolLinkReceiver;
                if (receiver != null)
                {
                    ESymbolLinkLevel otherLevel = receiver.SymbolLinkLevel;
                    if (otherLevel == ESymbolLinkLevel.ESLLNone)
                        continue;
                    if (level == ESymbolLinkLevel.ESLLAll || level == otherLevel || otherLevel == ESymbolLinkLevel.ESLLAll)
                        receiver.ReceiveSymbolLink(linkedSymbol);
                }
            }
            UndoBuffer.Get.EndCompositeAction();
        }

        private Image[] myImages;
        /// <summary>
        /// The color coded images used by the various link button...
        /// </summary>
        public Image[] Images
        {
            get { return myImages; }
        }

        private Image[] myGlyphs;
        /// <summary>
        /// The color coded glyphs....
        /// </summary>
        public Image[] Glyphs
        {
            get { return myGlyphs; }
        }

        /// <summary>
        /// Painting function to make a somewhat better looking color glob button for link buttons
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private Image MakeColorSquare(Color color)
        {
            Bitmap b = new Bitmap(16, 13);
            Graphics g = Graphics.FromImage(b);
            g.Clear(Color.FromArgb(0, Color.Black)); // make the background transparent
            Rectangle rect = new Rectangle(2, 1, 10, 10); // Make the square a little smaller than the bitmap
            Brush brush = new SolidBrush(color); // Use the color passed in
            g.FillRectangle(brush, rect); // Draw the square
            g.DrawRectangle(Pens.Black, rect); // Draw a border around the square
            brush.Dispose();
            g.Dispose();

            return b;
        }

        /// <summary>
        /// Painting function to make a color coded glyph for link buttons
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        private Image MakeGlyph(Color color)
        {
            // The glyph height follows the system frame border, so it matches window borders.
            Bitmap b = new Bitmap(16, SystemInformation.FrameBorderSize.Height);
            Graphics g = Graphics.FromImage(b);
            Rectangle rect = new Rectangle(Point.Empty, b.Size);
            Brush brush = new SolidBrush(color);
            g.FillRectangle(brush, rect);
            g.DrawRectangle(Pens.Black, rect);
            brush.Dispose();
            g.Dispose();

            return b;
        }
        
    }
}
