using System.Drawing;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	/// <summary>
	/// Contains information for drawing a tree node.
	/// </summary>
	public struct DrawContext
	{
		/// <summary>
		/// A struct, so a copy passed by value does not see changes made to another copy.
		/// </summary>
		Graphics _graphics;
		
		Rectangle _bounds;
				
		Font _font;
		
		DrawSelectionMode _drawSelection;
		
		bool _drawFocus;
		
		NodeControls.NodeControl _currentEditorOwner;

        /// <summary>
        /// The default value is false, so a new DrawContext reports disabled until Enabled is set.
        /// </summary>
        bool _enabled;

		/// <summary>
		/// Gets or sets the GDI+ drawing surface.
		/// </summary>
		public Graphics Graphics
		{
			get {return _graphics;}
			set {_graphics = value;}
		}
		
		/// <summary>
		/// Gets or sets the bounds of the item.
		/// </summary>
		public Rectangle Bounds
		{
			get {return _bounds;}
			set {_bounds = value;}
		}
		
		/// <summary>
		/// Gets or sets the font that must be used for drawing.
		/// </summary>
		public Font Font
		{
			get {return _font;}
			set {_font = value;}
		}
		
		/// <summary>
		/// Gets or sets a value that indicates how the item must be drawn when it is selected.
		/// </summary>
        /// <remarks>
        /// DrawSelection is always active (DrawSelectionMode.Active) when tree control 
        /// is focused or when LabelEditSelectionMode property set to 
        /// LabelEditSelectionMode.ReadOnlySelectAll or 
        /// LabelEditSelectionMode.ReadOnlySelectFirstWord.
        /// </remarks>
		public DrawSelectionMode DrawSelection
		{
			get {return _drawSelection;}
			set {_drawSelection = value;}
		}
		
		/// <summary>
		/// Gets or sets a value that indicates if the inteface must be drawn as focused.
		/// </summary>
		/// <remarks>
		/// DrawFocus is always true when tree control is focused.
		/// </remarks>
		public bool DrawFocus
		{
			get {return _drawFocus;}
			set {_drawFocus = value;}
		}
		
		/// <summary>
		/// The node control that owns the current editor, or null when the context was never set.
		/// </summary>
		public NodeControls.NodeControl CurrentEditorOwner
		{
			get {return _currentEditorOwner;}
			set {_currentEditorOwner = value;}
		}

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }
	}
}
