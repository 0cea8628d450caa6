/*
 * Holds a grid theme's display settings (alignment, grid lines, scroll bar visibility, change
 * colors, cell colors, fonts and borders per cell type and selection state) and writes them to and
 * reads them from IFormatter streams. Most small structs write their fields positionally, so each
 * Load must read exactly the sequence its Save writes. SLineRecord and ThemeRecord store keyed
 * NamedValues bags, and SDirectionRecord uses ISerializable with a version entry so older data
 * still loads. FontRecord, BorderKitRecord and BorderKitRecord2 own disposable resources: their
 * setters clone the incoming value, so each record holds its own copies. ThemeRecord combines all
 * of them, resets header colors through FixValues on every load and save, and builds CellKit
 * objects for a cell type and selection state.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using System.IO;
using DalleZo.Avalanche.DrawingResourceKit;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.FlashQuotes
{
	[Serializable]
	public struct SLineRecord : ILoadSave
	{
		public Color	Color;
		public int	Width;

		public static SLineRecord	CreateDefault()
		{
			SLineRecord	self = new SLineRecord();
			self.Color = Color.LightGray;
			self.Width = 1;
			return self;
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// One object is read first to tell two layouts apart. A NamedValues bag comes from
			// Save below; anything else is taken as the Color of the positional layout, which is
			// followed by a separate int for Width.
			object	obj = formatter.Deserialize(stream);
			if (obj is NamedValues)
			{
				NamedValues	values = obj as NamedValues;
				Color = (Color)values["Color"];
				Width = values.GetInt32("Width");

			}
			else
			{
				this.Color = (Color)obj;
				this.Width = (int)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			// Keyed storage lets Load find Color and Width by name rather than by position, so
			// Save always produces the bag layout.
			NamedValues	values = new NamedValues("LineRecord");
			values["Color"] = Color;
			values["Width"] = Width;
			formatter.Serialize(stream, values);
		}
	}



	/// <summary>
	/// Both lines are stored back to back through SLineRecord, Horizontal first; Load must keep the
	/// same order as Save or the two lines swap.
	/// </summary>
	[Serializable]
	public struct SGridLinesRecord : ILoadSave
	{
		public SLineRecord	Horizontal;
		public SLineRecord	Vertical;

		public static SGridLinesRecord	CreateDefault()
		{
			SGridLinesRecord	self = new SGridLinesRecord();
			self.Horizontal = SLineRecord.CreateDefault();
			self.Vertical = SLineRecord.CreateDefault();
			return self;
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Calling Load on the fields through this updates them in place, because a struct
			// method receives its instance by reference.
			this.Horizontal.Load(formatter, stream);
			this.Vertical.Load(formatter, stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			this.Horizontal.Save(formatter, stream);
			this.Vertical.Save(formatter, stream);
		}
	}



	[Serializable]
	public struct SScrollBarsRecord : ILoadSave
	{
		public bool	HideHorizontal;
		public bool	HideVertical;

		public static SScrollBarsRecord	CreateDefault()
		{
			SScrollBarsRecord	self = new SScrollBarsRecord();
			self.HideHorizontal = false;
			self.HideVertical = false;
			return self;
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Two raw booleans in a fixed order with no name or version marker, so swapping these
			// reads would silently exchange the flags.
			HideHorizontal = (bool)formatter.Deserialize(stream);
			HideVertical = (bool)formatter.Deserialize(stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			formatter.Serialize(stream, this.HideHorizontal);
			formatter.Serialize(stream, this.HideVertical);
		}
	}



	[Serializable]
	public struct SDirectionRecord : ISerializable
	{
		/// <summary>
		/// Name of the cell used to paint grayed after last tick or empty rows
		/// </summary>
		public			string	PaintCellName;
		/// <summary>
		/// Name of the cell used to paint up/down changes
		/// </summary>
		public			string	FlashCellName;
		/// <summary>
		/// Name of the cell used to paint new high/low
		/// </summary>
		public			string	NewHLCellName;
		/// <summary>
		/// Color to paint up price change
		/// </summary>
		public			Color	ChangeUp;
		/// <summary>
		/// Color to paint down price change
		/// </summary>
		public			Color	ChangeDown;
		/// <summary>
		/// Color to paint zero price change
		/// </summary>
		public			Color	ChangeZero;
		/// <summary>
		/// Color to paint undefined price change
		/// </summary>
		public			Color	ChangeUndefined;
		/// <summary>
		/// Color to paint new high value
		/// </summary>
		public			Color	ChangeHigh;
		/// <summary>
		/// Color to paint new low value
		/// </summary>
		public			Color	ChangeLow;


		/// <summary>
		/// Constructor for serialization.
		/// It's one way only - converts data from info to struct.
		/// When serialize, GetObjectData would be called.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		private			SDirectionRecord(SerializationInfo info, StreamingContext context)
		{
			// Data written before the Version entry existed makes GetValue throw, and the catch
			// leaves version at 1. Example: a version 1 record gets NewHLCellName "(none)" and
			// copies ChangeHigh/ChangeLow from ChangeUp/ChangeDown; a version 2 record reads
			// NewHLCellName but still copies the high/low colors.
			int	version = 1;
			try
			{
				version = (int) info.GetValue("Version", typeof(int));
			}
			catch(Exception)
			{}

			PaintCellName = info.GetString("PaintCellName");
			FlashCellName = info.GetString("FlashCellName");
			NewHLCellName = (version >= 2) ? info.GetString("NewHLCellName") : "(none)";

			ChangeUp = (Color) info.GetValue("ChangeUp", typeof(Color));
			ChangeDown = (Color) info.GetValue("ChangeDown", typeof(Color));
			ChangeZero = (Color) info.GetValue("ChangeZero", typeof(Color));
			ChangeUndefined = (Color) info.GetValue("ChangeUndefined", typeof(Color));
			// ChangeHigh and ChangeLow are stored only from version 3; earlier data reuses the
			// up/down colors, which is also what CreateDefault sets.
			if (version >= 3)
			{
				ChangeHigh = (Color) info.GetValue("ChangeHigh", typeof(Color));
				ChangeLow = (Color) info.GetValue("ChangeLow", typeof(Color));
			}
			else
			{
				ChangeHigh = ChangeUp;
				ChangeLow = ChangeDown;
			}
		}

		/// <summary>
		/// Method for data serialization.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Always writes version 3 with every field, so a record read from older data is
			// upgraded the next time it is saved.
			info.AddValue("Version", 3);

			info.AddValue("PaintCellName", PaintCellName);
			info.AddValue("FlashCellName", FlashCellName);
			info.AddValue("NewHLCellName", NewHLCellName);

			info.AddValue("ChangeUp", ChangeUp);
			info.AddValue("ChangeDown", ChangeDown);
			info.AddValue("ChangeZero", ChangeZero);
			info.AddValue("ChangeUndefined", ChangeUndefined);
			info.AddValue("ChangeHigh", ChangeHigh);
			info.AddValue("ChangeLow", ChangeLow);
		}

		public static SDirectionRecord	CreateDefault()
		{
			SDirectionRecord	self = new SDirectionRecord();
			self.PaintCellName = "All cells";
			self.FlashCellName = "(none)";
			self.NewHLCellName = "(none)";
			self.ChangeUp = Color.Green;
			self.ChangeDown = Color.Red;
			self.ChangeZero = Color.Black;
			self.ChangeUndefined = Color.Black;
			// High/low colors start equal to up/down, matching what the reader assigns for data
			// older than version 3.
			self.ChangeHigh = self.ChangeUp;
			self.ChangeLow = self.ChangeDown;
			return self;
		}


		public void FixValues()
		{
		}
	}



	[Serializable]
	public struct SAlignment : ILoadSave
	{
		public EHorAlign	HorAlign;
		public EVerAlign	VerAlign;

		public SAlignment(EHorAlign horAlign, EVerAlign verAlign)
		{
			HorAlign = horAlign;
			VerAlign = verAlign;
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Enums travel as plain ints and are cast back without a range check, so the stream
			// must carry an EHorAlign value followed by an EVerAlign value.
			int	hor = (int) formatter.Deserialize(stream);
			int	ver = (int) formatter.Deserialize(stream);
			HorAlign = (EHorAlign) hor;
			VerAlign = (EVerAlign) ver;
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			int	hor = (int) HorAlign;
			int	ver = (int) VerAlign;
			formatter.Serialize(stream, hor);
			formatter.Serialize(stream, ver);
		}
	}



	/// <summary>
	/// One alignment per cell type, saved in the order Alternate, Default, Total, Header; Load
	/// reads the same order, four entry pairs in total.
	/// </summary>
	[Serializable]
	public struct SAlignmentRecord : ILoadSave
	{
		public SAlignment	Alternate;
		public SAlignment	Default;
		public SAlignment	Total;
		public SAlignment	Header;

		public static SAlignmentRecord	CreateDefault()
		{
			SAlignmentRecord	self = new SAlignmentRecord();
			self.Alternate = new SAlignment(EHorAlign.Left, EVerAlign.Center);
			self.Default = new SAlignment(EHorAlign.Left, EVerAlign.Center);
			self.Total = new SAlignment(EHorAlign.Left, EVerAlign.Center);
			// Header cells default to centered text and the other three types to left aligned; all
			// four are vertically centered.
			self.Header = new SAlignment(EHorAlign.Center, EVerAlign.Center);
			return self;
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			this.Alternate.Load(formatter, stream);
			this.Default.Load(formatter, stream);
			this.Total.Load(formatter, stream);
			this.Header.Load(formatter, stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			this.Alternate.Save(formatter, stream);
			this.Default.Save(formatter, stream);
			this.Total.Save(formatter, stream);
			this.Header.Save(formatter, stream);
		}

		/// <summary>
		/// Maps a cell type to its field; any value outside the four handled types falls back to
		/// Default.
		/// </summary>
		internal SAlignment	Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					return Alternate;
				case ECellType.Default:
					return Default;
				case ECellType.Total:
					return Total;
				case ECellType.Header:
					return Header;
			}
			return Default;
		}

		/// <summary>
		/// Types outside the four handled cases are ignored and the record is left unchanged. Get
		/// hands out a copy of the struct, so a changed alignment must be written back through Set
		/// to take effect.
		/// </summary>
		internal void	Set(ECellType cellType, SAlignment val)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					Alternate = val;
					break;
				case ECellType.Default:
					Default = val;
					break;
				case ECellType.Total:
					Total = val;
					break;
				case ECellType.Header:
					Header = val;
					break;
			}
		}

	}



	/// <summary>
	/// Foreground and background color, written Fg then Bg with no marker between them.
	/// </summary>
	[Serializable]
	public struct SColorPair : ILoadSave
	{
		public Color	Fg;
		public Color	Bg;

		public SColorPair(Color fgColor, Color bgColor)
		{
			Fg = fgColor;
			Bg = bgColor;
		}

		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			Fg = (Color) formatter.Deserialize(stream);
			Bg = (Color) formatter.Deserialize(stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			formatter.Serialize(stream, Fg);
			formatter.Serialize(stream, Bg);
		}
	}



	/// <summary>
	/// There is no CreateDefault here, so a fresh value holds Color.Empty in all eight colors until
	/// loaded or assigned.
	/// </summary>
	[Serializable]
	public struct SColorPairRecord : ILoadSave
	{
		public SColorPair	Alternate;
		public SColorPair	Default;
		public SColorPair	Total;
		public SColorPair	Header;

		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			this.Alternate.Load(formatter, stream);
			this.Default.Load(formatter, stream);
			this.Total.Load(formatter, stream);
			this.Header.Load(formatter, stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			this.Alternate.Save(formatter, stream);
			this.Default.Save(formatter, stream);
			this.Total.Save(formatter, stream);
			this.Header.Save(formatter, stream);
		}

		/// <summary>
		/// Same fallback as SAlignmentRecord.Get: types outside the four handled cases yield
		/// Default.
		/// </summary>
		internal SColorPair	Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					return Alternate;
				case ECellType.Default:
					return Default;
				case ECellType.Total:
					return Total;
				case ECellType.Header:
					return Header;
			}
			return Default;
		}

		internal void	Set(ECellType cellType, SColorPair val)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					Alternate = val;
					break;
				case ECellType.Default:
					Default = val;
					break;
				case ECellType.Total:
					Total = val;
					break;
				case ECellType.Header:
					Header = val;
					break;
			}
		}
	}



	/// <summary>
	/// Splits cell colors by selection state; Normal is written before Selected, and Load reads
	/// them in that order.
	/// </summary>
	[Serializable]
	public struct SColorPairRecord2 : ILoadSave
	{
		public SColorPairRecord	Normal;
		public SColorPairRecord	Selected;

		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			this.Normal.Load(formatter, stream);
			this.Selected.Load(formatter, stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			this.Normal.Save(formatter, stream);
			this.Selected.Save(formatter, stream);
		}

		/// <summary>
		/// Returns a copy of the chosen struct; modify it and pass it to Set to store a change.
		/// </summary>
		internal SColorPairRecord	Get(bool isSelected)
		{
			return (isSelected) ? Selected : Normal;
		}

		internal void	Set(bool isSelected, SColorPairRecord val)
		{
			if (isSelected)
				Selected = val;
			else
				Normal = val;
		}
	}



	/// <summary>
	/// Resizeable font info
	/// </summary>
	[Serializable]
	public class FontRecord : IDisposable, ILoadSave
	{
		/// <summary>
		/// Each field owns its Font: the setters store a clone, Load stores fonts it has just
		/// built, and Dispose releases every font that is set.
		/// </summary>
		private	Font	myAlternate;
		private	Font	myDefault;
		private	Font	myTotal;
		private	Font	myHeader;

		public FontRecord()
		{
		}

		/// <summary>
		/// Each setter clones, so the copy owns separate Font objects and disposing either record
		/// leaves the other intact. Fonts still null in the source stay null in the copy.
		/// </summary>
		public FontRecord	Clone()
		{
			FontRecord	self = new FontRecord();
			if (Alternate != null) self.Alternate = Alternate;
			if (Default != null) self.Default = Default;
			if (Total != null) self.Total = Total;
			if (Header != null) self.Header = Header;
			return self;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myAlternate != null)
				myAlternate.Dispose();
			if (myDefault != null)
				myDefault.Dispose();
			if (myTotal != null)
				myTotal.Dispose();
			if (myHeader != null)
				myHeader.Dispose();
		}

		#endregion

		public	Font		Alternate
		{
			get { return myAlternate; }
			set
			{
				// The old font is disposed only when a different object is passed in; value is
				// then cloned, so the caller keeps ownership of the Font it handed over.
				Param.NotNull(value);
				if (myAlternate != null && myAlternate != value)
					myAlternate.Dispose();
				myAlternate = (Font) value.Clone();
			}
		}

		public	Font		Default
		{
			get { return myDefault; }
			set
			{
				Param.NotNull(value);
				if (myDefault != null && myDefault != value)
					myDefault.Dispose();
				myDefault = (Font) value.Clone();
			}
		}

		public	Font		Total
		{
			get { return myTotal; }
			set
			{
				Param.NotNull(value);
				if (myTotal != null && myTotal != value)
					myTotal.Dispose();
				myTotal = (Font) value.Clone();
			}
		}

		public	Font		Header
		{
			get { return myHeader; }
			set
			{
				Param.NotNull(value);
				if (myHeader != null && myHeader != value)
					myHeader.Dispose();
				myHeader = (Font) value.Clone();
			}
		}

		/// <summary>
		/// Types outside the four handled cases return the Default font. The result is the record's
		/// own instance, not a copy, so callers must not dispose it.
		/// </summary>
		internal Font	Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					return Alternate;
				case ECellType.Default:
					return Default;
				case ECellType.Total:
					return Total;
				case ECellType.Header:
					return Header;
			}
			return Default;
		}

		internal void	Set(ECellType cellType, Font val)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					Alternate = val;
					break;
				case ECellType.Default:
					Default = val;
					break;
				case ECellType.Total:
					Total = val;
					break;
				case ECellType.Header:
					Header = val;
					break;
			}
		}


		/// <summary>
		/// Reads one font as three entries: the family name string, a float size, then the style as
		/// an int. Example: a size of 9.75f and a style of 1 give a 9.75-point Bold font.
		/// </summary>
		private				Font		loadFont(IFormatter formatter, Stream stream)
		{
			string			nameValue = (string) formatter.Deserialize(stream);
			float			szValue = (float) formatter.Deserialize(stream);
			FontStyle		style = (FontStyle) ((int) formatter.Deserialize(stream));

			return new Font(nameValue, szValue, style);
		}

		/// <summary>
		/// Mirror of loadFont: the three writes must keep the same order and types (string, float,
		/// int) for loading to succeed.
		/// </summary>
		private				void		saveFont(IFormatter formatter, Stream stream, Font font)
		{
			string			nameValue = font.Name;
			float			szValue = font.Size;
			int				style = (int) font.Style;

			formatter.Serialize(stream, nameValue);
			formatter.Serialize(stream, szValue);
			formatter.Serialize(stream, style);
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Each old font is disposed before it is replaced. The new fonts go straight into the
			// fields and bypass the cloning setters, because they were built here and already
			// belong to the record.
			if (myAlternate != null)
				myAlternate.Dispose();
			myAlternate = loadFont(formatter, stream);

			if (myDefault != null)
				myDefault.Dispose();
			myDefault = loadFont(formatter, stream);

			if (myTotal != null)
				myTotal.Dispose();
			myTotal = loadFont(formatter, stream);

			if (myHeader != null)
				myHeader.Dispose();
			myHeader = loadFont(formatter, stream);
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			// Order must match Load: Alternate, Default, Total, Header.
			saveFont(formatter, stream, Alternate);
			saveFont(formatter, stream, Default);
			saveFont(formatter, stream, Total);
			saveFont(formatter, stream, Header);
		}
	}


	[Serializable]
	public class BorderKitRecord : IDisposable, ILoadSave, ISerializable
	{
		/// <summary>
		/// Border kits per cell type, each owned by this record; the setters clone the incoming kit
		/// and dispose the one being replaced.
		/// </summary>
		private IBorderKit	myAlternate;

		private IBorderKit	myDefault;

		private IBorderKit	myTotal;

		private IBorderKit	myHeader;


		public BorderKitRecord()
		{
		}


		/// <summary>
		/// Clone object
		/// </summary>
		public	BorderKitRecord	Clone()
		{
			BorderKitRecord	clone = new BorderKitRecord();
			// Null kits are skipped so the copy's field stays null instead of going through a
			// setter that checks Param.NotNull. Each setter clones, so the copy shares no kit with
			// this record.
			if (this.Alternate != null) clone.Alternate = this.Alternate;
			if (this.Default != null) clone.Default = this.Default;
			if (this.Total != null) clone.Total = this.Total;
			if (this.Header != null) clone.Header = this.Header;
			return clone;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myAlternate != null)
				myAlternate.Dispose();

			if (myDefault != null)
				myDefault.Dispose();

			if (myTotal != null)
				myTotal.Dispose();

			if (myHeader != null)
				myHeader.Dispose();
		}

		#endregion

		public	IBorderKit			Alternate
		{
			get
			{
				return myAlternate;
			}
			set
			{
				Param.NotNull(value);

				if (myAlternate != null)
					myAlternate.Dispose();

				myAlternate = value.Clone();
			}
		}

		public	IBorderKit			Default
		{
			get
			{
				return myDefault;
			}
			set
			{
				Param.NotNull(value);

				if (myDefault != null)
					myDefault.Dispose();

				myDefault = value.Clone();
			}
		}

		public	IBorderKit			Total
		{
			get
			{
				return myTotal;
			}
			set
			{
				Param.NotNull(value);

				if (myTotal != null)
					myTotal.Dispose();

				myTotal = value.Clone();
			}
		}

		public	IBorderKit			Header
		{
			get
			{
				return myHeader;
			}
			set
			{
				Param.NotNull(value);

				if (myHeader != null)
					myHeader.Dispose();

				myHeader = value.Clone();
			}
		}

		/// <summary>
		/// Returns the stored kit itself, not a clone; types outside the four handled cases fall
		/// back to Default.
		/// </summary>
		internal IBorderKit	Get(ECellType cellType)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					return Alternate;
				case ECellType.Default:
					return Default;
				case ECellType.Total:
					return Total;
				case ECellType.Header:
					return Header;
			}
			return Default;
		}

		internal void	Set(ECellType cellType, IBorderKit val)
		{
			switch (cellType)
			{
				case ECellType.Alternate:
					Alternate = val;
					break;
				case ECellType.Default:
					Default = val;
					break;
				case ECellType.Total:
					Total = val;
					break;
				case ECellType.Header:
					Header = val;
					break;
			}
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Each Load result is cast only to IBorderKit, so the four kits can have different
			// concrete types; BorderKitRecord2.Load relies on this when it tests for
			// BorderKitGradient. Kits are read in the order Save writes them.
			using (LoadSaveSerializer	serializer = new LoadSaveSerializer(formatter, stream))
			{
				if (myAlternate != null)
					myAlternate.Dispose();
				myAlternate = (IBorderKit) serializer.Load();

				if (myDefault != null)
					myDefault.Dispose();
				myDefault = (IBorderKit) serializer.Load();

				if (myTotal != null)
					myTotal.Dispose();
				myTotal = (IBorderKit) serializer.Load();

				if (myHeader != null)
					myHeader.Dispose();
				myHeader = (IBorderKit) serializer.Load();
			}
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			using (LoadSaveSerializer	serializer = new LoadSaveSerializer(formatter, stream))
			{
				// Same order as Load: Alternate, Default, Total, Header.
				serializer.Save(this.Alternate);
				serializer.Save(this.Default);
				serializer.Save(this.Total);
				serializer.Save(this.Header);
			}
		}

		/// <summary>
		/// Constructor used to deserialization
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public BorderKitRecord (SerializationInfo info, StreamingContext context)
		{
			// Standard serialization carries the whole record as one HierarchicalXmlFormatter
			// entry named BorderKitRecord. Its read stream is replayed through Load between
			// BeginRead and EndRead, so the ISerializable and ILoadSave paths share one layout.
			HierarchicalXmlFormatter	formatter = (HierarchicalXmlFormatter) info.GetValue("BorderKitRecord", typeof(HierarchicalXmlFormatter));
			formatter.BeginRead();
			Load(formatter, formatter.ReadStream);
			formatter.EndRead();
		}

		/// <summary>
		/// Method for serialization
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Writes through Save into a fresh formatter, then stores the formatter itself under
			// the key that the deserialization constructor reads.
			HierarchicalXmlFormatter	formatter = new HierarchicalXmlFormatter();
			formatter.BeginWrite();
			Save(formatter, formatter.WriteStream);
			formatter.EndWrite();
			info.AddValue("BorderKitRecord", formatter);
		}
	}



	[Serializable]
	public class BorderKitRecord2 : IDisposable, ILoadSave
	{
		/// <summary>
		/// Border kits for unselected and selected cells; the constructor fills both with empty
		/// records so Load can fill them in place.
		/// </summary>
		private			BorderKitRecord	myNormal;
		private			BorderKitRecord	mySelected;

		public BorderKitRecord2()
		{
			myNormal = new BorderKitRecord();
			mySelected = new BorderKitRecord();
		}

		/// <summary>
		/// Clone object
		/// </summary>
		public BorderKitRecord2	Clone()
		{
			// The setters clone each BorderKitRecord, and that clone copies every kit, so the new
			// object shares no kit with this one.
			BorderKitRecord2	clone = new BorderKitRecord2();
			clone.Normal = this.Normal;
			clone.Selected = this.Selected;
			return clone;
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (myNormal != null)
				myNormal.Dispose();

			if (mySelected != null)
				mySelected.Dispose();
		}

		#endregion

		public	BorderKitRecord		Normal
		{
			get
			{
				return myNormal;
			}
			set
			{
				Param.NotNull(value);

				if (myNormal != null)
					myNormal.Dispose();

				myNormal = value.Clone();
			}
		}

		public	BorderKitRecord		Selected
		{
			get
			{
				return mySelected;
			}
			set
			{
				Param.NotNull(value);

				if (mySelected != null)
					mySelected.Dispose();

				mySelected = value.Clone();
			}
		}

		/// <summary>
		/// Returns the owned record, not a copy.
		/// </summary>
		internal BorderKitRecord	Get(bool isSelected)
		{
			return (isSelected) ? Selected : Normal;
		}

		internal void		Set(bool isSelected, BorderKitRecord val)
		{
			if (isSelected)
				Selected = val;
			else
				Normal = val;
		}


		/// <summary>
		/// Perform when load
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Both records load in place, Normal first, matching Save.
			myNormal.Load(formatter, stream);
			mySelected.Load(formatter, stream);

			// conversion for previous versions
			if (myNormal.Header is BorderKitGradient)
			{
				// Only the Normal header type is tested, but both headers are replaced, with false
				// for Normal and true for Selected, so the two states stay consistent.
				myNormal.Header.Dispose();
				myNormal.Header = new BorderKitHeader(false);

				mySelected.Header.Dispose();
				mySelected.Header = new BorderKitHeader(true);
			}
		}

		/// <summary>
		/// Perform when save
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			myNormal.Save(formatter, stream);
			mySelected.Save(formatter, stream);
		}
	}
	



	/// <summary>
	/// The theme class.
	/// </summary>
	[Serializable]
	public class ThemeRecord : IDisposable, INamedLoadSave, ILoadSave
	{
		#region Properties

		/// <summary>
		/// Alignment settings
		/// </summary>
		public			SAlignmentRecord		Alignment;
		/// <summary>
		/// Grid lines settings
		/// </summary>
		public			SGridLinesRecord		GridLines;
		/// <summary>
		/// Scroll bars visibility settings
		/// </summary>
		public			SScrollBarsRecord		ScrollBars;
		/// <summary>
		/// Direction settings
		/// </summary>
		public			SDirectionRecord		Direction;

		/// <summary>
		/// Foreground and background color settings
		/// </summary>
		public			SColorPairRecord2		ColorPairs;

		/// <summary>
		/// TrailingEmptyRowsCount starts at 2 and AltCount at -1; both property setters store any
		/// value unchanged.
		/// </summary>
		private			int						myTrailingEmptyRowsCount = 2;

		private			int						myAltCount = -1;

		// Resizeable style fonts
		private			FontRecord				myFonts;

		/// <summary>
		/// myFonts and myBorders are owned by the theme and released by Dispose; their public
		/// setters replace them with clones.
		/// </summary>
		private			BorderKitRecord2		myBorders;

		/// <summary>
		/// Orange matches the value Load passes to SafeGet for this key, so a new theme and one
		/// loaded from data without the key agree.
		/// </summary>
		private			Color					myLessCurrentBidAskColor = Color.Orange;

		private			string					myName = "";

		#endregion // public Properties


		/// <summary>
		/// ColorPairs is left at its default, so every color is Color.Empty until Load or the copy
		/// constructor sets it. FixValues is not run here, so the header colors stay empty as well.
		/// </summary>
		public ThemeRecord()
		{
			this.Alignment = SAlignmentRecord.CreateDefault();
			this.GridLines = SGridLinesRecord.CreateDefault();
			this.ScrollBars = SScrollBarsRecord.CreateDefault();
			this.Direction = SDirectionRecord.CreateDefault();

			// Resizeable Style settings
			this.myFonts = new FontRecord();

			this.myBorders = new BorderKitRecord2();
		}

		/// <summary>
		/// Copy constructor
		/// </summary>
		/// <param name="other">other object</param>
		public ThemeRecord(ThemeRecord other)
		{
			// The value-type settings are copied by assignment. Their nested structs hold only
			// Colors, ints, bools, enums and strings, so nothing mutable is shared with other.
			this.Alignment = other.Alignment;
			this.GridLines = other.GridLines;
			this.ScrollBars = other.ScrollBars;
			this.Direction = other.Direction;
			this.ColorPairs = other.ColorPairs;

			this.TrailingEmptyRowsCount = other.TrailingEmptyRowsCount;
			this.AltCount = other.AltCount;

			// Resizeable Style settings
			this.Fonts = other.Fonts;
			// Fonts and Borders go through their setters, which clone, so disposing either theme
			// leaves the other's fonts and border kits intact. The fields are still null at this
			// point, so the setters dispose nothing.
			this.Borders = other.Borders;
			this.LessCurrentBidAskColor = other.LessCurrentBidAskColor;

			this.Name = other.Name;
		}

		public	ThemeRecord	Clone()
		{
			return new ThemeRecord(this);
		}

		#region IDisposable Members

		public void Dispose()
		{
			if (this.myFonts != null)
				this.myFonts.Dispose();

			if (this.myBorders != null)
				this.myBorders.Dispose();
		}

		#endregion

		public	int		TrailingEmptyRowsCount
		{
			get { return this.myTrailingEmptyRowsCount; }
			set { this.myTrailingEmptyRowsCount = value; }
		}

		public	int		AltCount
		{
			get { return this.myAltCount; }
			set { this.myAltCount = value; }
		}


		/// <summary>
		/// The incoming FontRecord is cloned, so the caller still owns, and must dispose, the one
		/// it passed.
		/// </summary>
		public	FontRecord			Fonts
		{
			get { return myFonts; }
			set
			{
				Param.NotNull(value);
				if (myFonts != null)
					myFonts.Dispose();
				myFonts = value.Clone();
			}
		}

		public	BorderKitRecord2	Borders
		{
			get { return myBorders; }
			set
			{
				Param.NotNull(value);
				if (myBorders != null)
					myBorders.Dispose();
				myBorders = value.Clone();
			}
		}

		public	Color				LessCurrentBidAskColor
		{
			get { return myLessCurrentBidAskColor; }
			set { myLessCurrentBidAskColor = value; }
		}


		#region IXmlSaveLoad Members

		/// <summary>
		/// Process load XML Saver/Loader object
		/// </summary>
		public void Load(IFormatter formatter, Stream stream)
		{
			// Settings are looked up by key, and each cast assumes the stored value already has
			// that type. Fonts and Borders pass through their cloning setters, so the theme keeps
			// its own copies of the deserialized objects.
			NamedValues	values = (NamedValues) formatter.Deserialize(stream);

			Alignment = (SAlignmentRecord) values["Alignment"];
			GridLines = (SGridLinesRecord) values["GridLines"];
			ScrollBars = (SScrollBarsRecord) values["ScrollBars"];
			Direction = (SDirectionRecord) values["Direction"];
			ColorPairs = (SColorPairRecord2) values["ColorPairs"];
			TrailingEmptyRowsCount = (int)	values["TrailingEmptyRowsCount"];
			AltCount = (int) values["AltCount"];
			Fonts = (FontRecord) values["Fonts"];
			Borders = (BorderKitRecord2) values["Borders"];
			// Data saved without this key gets Color.Orange, the same value a new theme starts
			// with.
			LessCurrentBidAskColor = (Color) values.SafeGet("LessCurrentBidAskColor", Color.Orange);

			// FixValues runs after every load, so header colors are overwritten with the system
			// control colors whatever the stream held.
			FixValues();
		}

		/// <summary>
		/// Process save XML Saver/Loader object.
		/// </summary>
		public void Save(IFormatter formatter, Stream stream)
		{
			// Normalizing before the bag is built means the saved header colors match what Load
			// would produce anyway.
			FixValues();
			NamedValues	values = new NamedValues("ThemeRecord");

			values["Alignment"] = Alignment;
			values["GridLines"] = GridLines;
			values["ScrollBars"] = ScrollBars;
			values["Direction"] = Direction;
			values["ColorPairs"] = ColorPairs;
			values["TrailingEmptyRowsCount"] = TrailingEmptyRowsCount;
			values["AltCount"] = AltCount;
			values["Fonts"] = Fonts;
			values["Borders"] = Borders;
			values["LessCurrentBidAskColor"] = LessCurrentBidAskColor;

			formatter.Serialize(stream, values);
		}

		#endregion




		/// <summary>
		/// Builds drawing settings for one cell. Font, colors and border are chosen by cell type
		/// and selection state, alignment by cell type only, and spacing is fixed at 2 by 0.
		/// Example: (Header, true) takes ColorPairs.Selected.Header and Borders.Selected.Header.
		/// The font is the FontRecord's own instance.
		/// </summary>
		public DrawingResourceKit.CellKit	CreateCellKit(ECellType cellType, bool isSelected)
		{
			CellKit	kit = new CellKit();
			kit.Font = Fonts.Get(cellType);
			kit.ForeColor = ColorPairs.Get(isSelected).Get(cellType).Fg;
			kit.BackColor = ColorPairs.Get(isSelected).Get(cellType).Bg;
			kit.Border = Borders.Get(isSelected).Get(cellType);
			kit.HorizontalAlignment = Alignment.Get(cellType).HorAlign;
			kit.VerticalAlignment = Alignment.Get(cellType).VerAlign;
			kit.Spacing = new Size(2, 0);
			return kit;
		}

		public DrawingResourceKit.CellKitPair	CreateCellKitPair(ECellType cellType)
		{
			// The unselected kit is built first, then the selected one; both are disposed once the
			// pair is built, and only the pair leaves this method.
			CellKit	kit1 = CreateCellKit(cellType, false);
			CellKit	kit2 = CreateCellKit(cellType, true);
			CellKitPair	kit = new CellKitPair(kit1, kit2);
			kit1.Dispose();
			kit2.Dispose();
			return kit;
		}



		public string Name
		{
			get { return this.myName; }
			set { this.myName = value; }
		}



		/// <summary>
		/// Called from both Load and Save, so it applies to every theme that is read or written.
		/// </summary>
		public void	FixValues()
		{
			Direction.FixValues();
			AdjustHeaderColorScheme();
		}

		private void AdjustHeaderColorScheme()
		{
			// These writes go straight into nested struct fields. That works because ColorPairs,
			// Selected/Normal and Header are all fields; through a property the change would land
			// on a temporary copy. Both selection states get a SystemColors.Control background and
			// a ControlText foreground.
			ColorPairs.Selected.Header.Bg = ColorPairs.Normal.Header.Bg = SystemColors.Control;
			ColorPairs.Selected.Header.Fg = ColorPairs.Normal.Header.Fg = SystemColors.ControlText;
		}

	}
}
