/*
 * Describes one tree column (header text, width, visibility, alignment) and draws its header. When
 * a tree view is attached, setters push changes to it through UpdateHeaders, ChangeColumnWidth or
 * FullUpdate. With none attached, values are only stored.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace DalleZo.Windows.Forms.Utility.Tree
{
	public class TreeColumn : IDisposable
	{
		#region private members

		/// <summary>
		/// Created once in the constructor, released in Dispose. Draw rewrites its Alignment on
		/// every call.
		/// </summary>
		private StringFormat _headerFormat;
		private TreeViewAdv _treeView;
		private int _index;
		private string _header;
		private int _width;
		private HorizontalAlignment _textAlign;

		internal TreeViewAdv TreeView
		{
			get { return _treeView; }
			set { _treeView = value; }
		}

		#endregion

		#region public properties

		[Browsable(false)]
		public int Index
		{
			get { return _index; }
			internal set { _index = value; }
		}

		[Localizable(true)]
		public string Header
		{
			get { return _header; }
			set
			{
				_header = value;
				if (TreeView != null)
					TreeView.UpdateHeaders();
			}
		}

		[Localizable(true), DefaultValue(50)]
		public int Width
		{
			get { return _width; }
			set
			{
				// Setting the current width again is a no-op and skips the range check. A new
				// value below zero throws, and the stored width is left unchanged.
				if (_width != value)
				{
					if (value < 0)
						throw new ArgumentOutOfRangeException("value");
					_width = value;
					if (TreeView != null)
						TreeView.ChangeColumnWidth(this);
				}
			}
		}

		private bool _visible = true;
		[DefaultValue(true)]
		public bool IsVisible
		{
			get { return _visible; }
			set
			{
				// Unlike Width, there is no change check, so every set triggers a full update of
				// an attached tree view.
				_visible = value;

				if (TreeView != null)
					TreeView.FullUpdate();
			}
		}

		[DefaultValue(HorizontalAlignment.Left)]
		public HorizontalAlignment TextAlign
		{
			get { return _textAlign; }
			set { _textAlign = value; }
		}

		#endregion

		#region constructors & destructors

		public TreeColumn()
			: this(string.Empty, 50)
		{ }

		public TreeColumn(string header, int width)
		{
			_header = header;
			_width = width;

			_headerFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap);
			_headerFormat.LineAlignment = StringAlignment.Center;
			_headerFormat.Trimming = StringTrimming.EllipsisCharacter;
		}

		#endregion

		#region public methods

		public override string ToString()
		{
			// A null or empty header falls back to the type name, "TreeColumn" for this class.
			if (string.IsNullOrEmpty(Header))
				return GetType().Name;

			return Header;
		}

		#endregion

		#region internal methods

		public void Draw(Graphics gr, Rectangle bounds, Font font)
		{
			// Adding an extra space at the end of the string so that the header text doesn't look left bound.
			_headerFormat.Alignment = TextHelper.TranslateAlignment(this.TextAlign);
			gr.DrawString(this.Header + " ", font, SystemBrushes.WindowText, bounds, _headerFormat);
		}

		#endregion



		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Only the disposing path releases the string format. A call with false does nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_headerFormat.Dispose();
			}
		}

		#endregion
	}
}
