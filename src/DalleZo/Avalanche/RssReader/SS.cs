/*
 * Defines value-type display settings for lines, scroll bars, change-direction colors, cell
 * alignment and cell colors, each able to write itself to a formatter stream and read itself back
 * through ILoadSave. Leaf records open their own hierarchical adapter, write named nodes and
 * flush. Composite records have no adapter of their own and call their members' Load or Save one
 * after another on the same stream. Values are read back by position, so each Load must consume
 * fields in exactly the order the matching Save wrote them. The per-cell records expose Get and
 * Set keyed by cell type or selection state.
 */
using System;
using System.Drawing;

using DalleZo.Avalanche;
using DalleZo.Avalanche.DrawingResourceKit;

using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader {
	public struct SLineRecord : ILoadSave {
		public Color Color;
		public int Width;

		/// <summary>
		/// Light gray, width 1; SGridLinesRecord.CreateDefault uses this for both directions.
		/// </summary>
		public static SLineRecord CreateDefault() {
			SLineRecord r = new SLineRecord();
			r.Color = Color.LightGray;
			r.Width = 1;
			return r;
		}

		/// <summary>
		/// Reads the two values by position and ignores node names, so it relies on Save's order:
		/// Color first, then Width.
		/// </summary>
		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalReadAdapter reader = new DalleZo.Utility.Serialization.HierarchicalReadAdapter(formatter, stream);
			this.Color = (Color)reader.Deserialize();
			this.Width = (Int32)reader.Deserialize();
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalWriteAdapter writer = new DalleZo.Utility.Serialization.HierarchicalWriteAdapter(formatter, stream);
			writer.Serialize(this.Color, "Color");
			writer.Serialize(this.Width, "Width");
			writer.Flush();
		}
	}

	public struct SGridLinesRecord : ILoadSave {
		public SLineRecord Horizontal;
		public SLineRecord Vertical;

		public static SGridLinesRecord CreateDefault() {
			SGridLinesRecord r = new SGridLinesRecord();
			r.Horizontal = SLineRecord.CreateDefault();
			r.Vertical = SLineRecord.CreateDefault();
			return r;
		}

		/// <summary>
		/// this.Horizontal.Load changes the field in place because it is called on the field
		/// itself; calling Load on a copy, such as a value returned from a property, would lose the
		/// result.
		/// </summary>
		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Horizontal.Load(formatter, stream);
			this.Vertical.Load(formatter, stream);
		}

		/// <summary>
		/// Writes two complete SLineRecord saves back to back, each with its own adapter, so the
		/// stream holds Color, Width, Color, Width.
		/// </summary>
		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Horizontal.Save(formatter, stream);
			this.Vertical.Save(formatter, stream);
		}
	}

	public struct SScrollBarsRecord : ILoadSave {
		public bool HideHorizontal;
		public bool HideVertical;

		/// <summary>
		/// Both scroll bars are shown by default, since neither is hidden.
		/// </summary>
		public static SScrollBarsRecord CreateDefault() {
			SScrollBarsRecord r = new SScrollBarsRecord();
			r.HideHorizontal = false;
			r.HideVertical = false;
			return r;
		}

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalReadAdapter reader = new DalleZo.Utility.Serialization.HierarchicalReadAdapter(formatter, stream);
			this.HideHorizontal = (Boolean)reader.Deserialize();
			this.HideVertical = (Boolean)reader.Deserialize();
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalWriteAdapter writer = new DalleZo.Utility.Serialization.HierarchicalWriteAdapter(formatter, stream);
			writer.Serialize(this.HideHorizontal, "HideHorizontal");
			writer.Serialize(this.HideVertical, "HideVertical");
			writer.Flush();
		}
	}

	public struct SDirectionRecord : ILoadSave {
		public bool Paint;
		public bool Flash;

		public Color ChangeUp;
		public Color ChangeDown;
		public Color ChangeZero;
		public Color ChangeUndefined;

		/// <summary>
		/// Defaults: painting and flashing on, up green, down red, zero and undefined both black.
		/// </summary>
		public static SDirectionRecord CreateDefault() {
			SDirectionRecord r = new SDirectionRecord();
			r.Paint = true;
			r.Flash = true;
			r.ChangeUp = Color.Green;
			r.ChangeDown = Color.Red;
			r.ChangeZero = Color.Black;
			r.ChangeUndefined = Color.Black;
			return r;
		}

		/// <summary>
		/// Six values in fixed order: Paint, Flash, ChangeUp, ChangeDown, ChangeZero,
		/// ChangeUndefined; a new field has to go in at the same position in both Save and Load.
		/// </summary>
		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalReadAdapter reader = new DalleZo.Utility.Serialization.HierarchicalReadAdapter(formatter, stream);
			this.Paint = (Boolean)reader.Deserialize();
			this.Flash = (Boolean)reader.Deserialize();
			this.ChangeUp = (Color)reader.Deserialize();
			this.ChangeDown = (Color)reader.Deserialize();
			this.ChangeZero = (Color)reader.Deserialize();
			this.ChangeUndefined = (Color)reader.Deserialize();
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalWriteAdapter writer = new DalleZo.Utility.Serialization.HierarchicalWriteAdapter(formatter, stream);
			writer.Serialize(this.Paint, "Paint");
			writer.Serialize(this.Flash, "Flash");
			writer.Serialize(this.ChangeUp, "ChangeUp");
			writer.Serialize(this.ChangeDown, "ChangeDown");
			writer.Serialize(this.ChangeZero, "ChangeZero");
			writer.Serialize(this.ChangeUndefined, "ChangeUndefined");
			writer.Flush();
		}
	}

	/// <summary>
	/// A horizontal and vertical alignment pair; unlike the other records it has a constructor
	/// instead of CreateDefault.
	/// </summary>
	public struct SAlignment : ILoadSave {
		public EHorAlign HorAlign;
		public EVerAlign VerAlign;

		public SAlignment(EHorAlign horAlign, EVerAlign verAlign) {
			this.HorAlign = horAlign;
			this.VerAlign = verAlign;
		}

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalReadAdapter reader = new DalleZo.Utility.Serialization.HierarchicalReadAdapter(formatter, stream);
			// Accepts two stream layouts: when the first node is named HorAlign the enums are read
			// directly, otherwise both values are read as Int32 and cast to the enums.
			if (reader.PeekNodeName() == "HorAlign") {
				this.HorAlign = (EHorAlign)reader.Deserialize();
				this.VerAlign = (EVerAlign)reader.Deserialize();
				return;
			}
			Int32 horAlign = (Int32)reader.Deserialize();
			Int32 verAlign = (Int32)reader.Deserialize();

			// Enum casts do not check their input, so an integer with no matching member is kept
			// as is.
			this.HorAlign = (EHorAlign)horAlign;
			this.VerAlign = (EVerAlign)verAlign;
		}

		/// <summary>
		/// Always writes under the names HorAlign and VerAlign, so anything saved here is read back
		/// through the first branch of Load.
		/// </summary>
		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalWriteAdapter writer = new DalleZo.Utility.Serialization.HierarchicalWriteAdapter(formatter, stream);
			writer.Serialize(this.HorAlign, "HorAlign");
			writer.Serialize(this.VerAlign, "VerAlign");
			writer.Flush();
		}
	}

	public struct SAlignmentRecord : ILoadSave {
		public SAlignment Alternate;
		public SAlignment Default;
		public SAlignment Title;
		public SAlignment Header;

		public static SAlignmentRecord CreateDefault() {
			SAlignmentRecord r = new SAlignmentRecord();
			// Every cell type is centred both ways except Header, which is left-aligned and
			// vertically centred.
			r.Alternate = new SAlignment(EHorAlign.Centre, EVerAlign.Middle);
			r.Default = new SAlignment(EHorAlign.Centre, EVerAlign.Middle);
			r.Title = new SAlignment(EHorAlign.Centre, EVerAlign.Middle);
			r.Header = new SAlignment(EHorAlign.Left, EVerAlign.Middle);
			return r;
		}

		/// <summary>
		/// Four SAlignment loads in the order Alternate, Default, Title, Header, matching Save.
		/// </summary>
		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Alternate.Load(formatter, stream);
			this.Default.Load(formatter, stream);
			this.Title.Load(formatter, stream);
			this.Header.Load(formatter, stream);
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Alternate.Save(formatter, stream);
			this.Default.Save(formatter, stream);
			this.Title.Save(formatter, stream);
			this.Header.Save(formatter, stream);
		}

		/// <summary>
		/// Returns a copy of the alignment for the cell type; any value outside the four named
		/// types falls back to Default.
		/// </summary>
		internal SAlignment Get(ECellType cellType) {
			switch (cellType) {
				case ECellType.Alternate:
					return this.Alternate;
				case ECellType.Default:
					return this.Default;
				case ECellType.Title:
					return this.Title;
				case ECellType.Header:
					return this.Header;
				default:
					return this.Default;
			}
		}

		/// <summary>
		/// Replaces the stored alignment for the cell type; values outside the four named types are
		/// ignored and nothing is written.
		/// </summary>
		internal void Set(ECellType cellType, SAlignment val) {
			switch (cellType) {
				case ECellType.Alternate:
					this.Alternate = val;
					break;
				case ECellType.Default:
					this.Default = val;
					break;
				case ECellType.Title:
					this.Title = val;
					break;
				case ECellType.Header:
					this.Header = val;
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Foreground and background colors, saved as Fg then Bg.
	/// </summary>
	public struct SColorPair : ILoadSave {
		public Color Fg;
		public Color Bg;

		public SColorPair(Color fgColor, Color bgColor) {
			this.Fg = fgColor;
			this.Bg = bgColor;
		}
	
		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalReadAdapter reader = new DalleZo.Utility.Serialization.HierarchicalReadAdapter(formatter, stream);
			this.Fg = (Color)reader.Deserialize();
			this.Bg = (Color)reader.Deserialize();
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			DalleZo.Utility.Serialization.HierarchicalWriteAdapter writer = new DalleZo.Utility.Serialization.HierarchicalWriteAdapter(formatter, stream);
			writer.Serialize(this.Fg, "Fg");
			writer.Serialize(this.Bg, "Bg");
			writer.Flush();
		}
	}

	/// <summary>
	/// Has no CreateDefault, so a new instance holds Color.Empty in all eight colors until they are
	/// set or loaded.
	/// </summary>
	public struct SColorPairRecord : ILoadSave {
		public SColorPair Alternate;
		public SColorPair Default;
		public SColorPair Title;
		public SColorPair Header;

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Alternate.Load(formatter, stream);
			this.Default.Load(formatter, stream);
			this.Title.Load(formatter, stream);
			this.Header.Load(formatter, stream);
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Alternate.Save(formatter, stream);
			this.Default.Save(formatter, stream);
			this.Title.Save(formatter, stream);
			this.Header.Save(formatter, stream);
		}

		/// <summary>
		/// Same lookup rule as SAlignmentRecord.Get: unknown cell types get the Default pair.
		/// </summary>
		internal SColorPair Get(ECellType cellType) {
			switch (cellType) {
				case ECellType.Alternate:
					return this.Alternate;
				case ECellType.Default:
					return this.Default;
				case ECellType.Title:
					return this.Title;
				case ECellType.Header:
					return this.Header;
				default:
					return this.Default;
			}
		}

		/// <summary>
		/// Unknown cell types leave the record unchanged.
		/// </summary>
		internal void Set(ECellType cellType, SColorPair val) {
			switch (cellType) {
				case ECellType.Alternate:
					this.Alternate = val;
					break;
				case ECellType.Default:
					this.Default = val;
					break;
				case ECellType.Title:
					this.Title = val;
					break;
				case ECellType.Header:
					this.Header = val;
					break;
				default:
					break;
			}
		}
	}

	/// <summary>
	/// Holds one per-cell color record for unselected state and one for selected state; its stream
	/// is Normal's four pairs followed by Selected's four, eight SColorPair saves in all.
	/// </summary>
	public struct SColorPairRecord2 : ILoadSave {
		public SColorPairRecord Normal;
		public SColorPairRecord Selected;

		public void Load(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Normal.Load(formatter, stream);
			this.Selected.Load(formatter, stream);
		}

		public void Save(System.Runtime.Serialization.IFormatter formatter, System.IO.Stream stream) {
			this.Normal.Save(formatter, stream);
			this.Selected.Save(formatter, stream);
		}

		/// <summary>
		/// Returns a copy, so changing its pairs has no effect until it is passed back through Set,
		/// e.g. r.Set(true, modified).
		/// </summary>
		internal SColorPairRecord Get(bool isSelected) {
			if (isSelected) {
				return this.Selected;
			} else {
				return this.Normal;
			}
		}

		internal void Set(bool isSelected, SColorPairRecord val) {
			if (isSelected) {
				this.Selected = val;
			} else {
				this.Normal = val;
			}
		}
	}
}
