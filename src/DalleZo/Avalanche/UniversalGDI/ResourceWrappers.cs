/*
 * Bookkeeping and wrappers for drawing resources. Counter items tally creations and deletions and
 * pass each tally up to a parent, giving counts per kind and a total. UniColor stores one GDI+
 * Color and converts it to a packed GDI value on demand. The two font repositories hand one shared
 * font to all callers asking for the same family, size and style, counting references and freeing
 * the font when the last one is released. UniFont, UniPen and UniBrush each forward to a holder
 * object from AvalancheResources and release it on Dispose or finalization, only once.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.GDI;

namespace DalleZo.Avalanche.UniversalGDI
{
	/// <summary>
	/// Provides functions for simple counting of GDI resources.
	/// If you are having resource problems, look here first.
	/// Then help yourself with best-practices tips at 
	/// http://msdn2.microsoft.com/en-us/library/ms810675.aspx#gdi_guidelines .
	/// </summary>
	public class GdiResourcesCounterItem
	{
		int          myCreated;
		int          myDeleted;
		string       myName;
		/// <summary>
		/// Optional parent; every count change is repeated on it, so a parent totals its children.
		/// </summary>
		GdiResourcesCounterItem myParent;

		public GdiResourcesCounterItem(string name, GdiResourcesCounterItem parent)
		{
			myName = name;
			myParent = parent;
		}

		public GdiResourcesCounterItem(string name)
		{
			myName = name;
		}

		/// <summary>
		/// Example: with Fonts and Pens under Total, one font and two pen creations leave Fonts at
		/// 1, Pens at 2 and Total at 3.
		/// </summary>
		public void OnCreated()
		{
			++myCreated;
			if (myParent != null)
				myParent.OnCreated();
		}

		public void OnDeleted()
		{
			++myDeleted;
			if (myParent != null)
				myParent.OnDeleted();
		}

		public string   Name
		{
			get {return myName;}
		}

		public int      Created
		{
			get {return myCreated;}
		}

		public int      Deleted
		{
			get {return myDeleted;}
		}

		/// <summary>
		/// The difference is the number of objects still alive, provided every creation and
		/// deletion was reported.
		/// </summary>
		public override string ToString()
		{
			return Name + ": Created " + Created + "; Deleted " + Deleted + "; Difference = " + (Created-Deleted);
		}
	}

	/// <summary>
	/// Provides functions for simple counting of GDI resources.
	/// If you are having resource problems, look here first.
	/// Then help yourself with best-practices tips at 
	/// http://msdn2.microsoft.com/en-us/library/ms810675.aspx#gdi_guidelines .
	/// </summary>
	public class GdiResourcesCounter
	{
		static GdiResourcesCounterItem Total;
		static GdiResourcesCounterItem Fonts;
		static GdiResourcesCounterItem Brushes;
		static GdiResourcesCounterItem Pens;
		
		static System.Windows.Forms.Timer myTimer;

		/// <summary>
		/// Fonts, Brushes and Pens are chained to Total here, so each of the On...Created and
		/// On...Deleted calls below also updates the total.
		/// </summary>
		static GdiResourcesCounter()
		{
			Total = new GdiResourcesCounterItem("Total");
			Fonts = new GdiResourcesCounterItem("Fonts", Total); 
			Brushes = new GdiResourcesCounterItem("Brushes", Total);
			Pens = new GdiResourcesCounterItem("Pens", Total);
		
			myTimer = new System.Windows.Forms.Timer();
			myTimer.Interval = 5000; // Display once every 5 seconds.
			// Each tick of this timer calls Display.
			myTimer.Tick += new System.EventHandler(OnTimer);
		}

		////////////////
		// Font wrapper:
		
		public static void OnFontCreated()
		{
			Fonts.OnCreated();
		}
		
		public static void OnFontDeleted()
		{
			Fonts.OnDeleted();
		}
		
		///////////////////
		// Brushs wrapper:
		
		public static void OnBrushCreated()
		{
			Brushes.OnCreated();
		}

		public static void OnBrushDeleted()
		{
			Brushes.OnDeleted();
		}

		/////////////////
		// Pen wrapper:
		
		public static void OnPenCreated()
		{
			Pens.OnCreated();
		}

		public static void OnPenDeleted()
		{
			Pens.OnDeleted();
		}
		
		public static void Display()
		{
		}

		static void OnTimer(object source, System.EventArgs e)
		{
			Display();
		}
	}

	//* Note that UniColor wraps a Color and not a Pen or a Brush.
	//* That's because the same Color struct instance can be used for Pens and Brushes.

	/// <summary>
	/// UniColor is a wrapper for the Color struct.
	/// Currently Color is a struct, so cached of Color can be shared safely.
	/// In Avalanche.UniversalGDI we use Color for both GDI+ drawing (as System.Drawing.Color)
	/// and raw GDI drawing (as a uint).
	/// </summary>
	public struct UniColor
	{
		/// <summary>
		/// The only state; the GDI value is computed from it on each read, so the two forms cannot
		/// disagree. Alpha is not carried into the GDI value.
		/// </summary>
		Color myGdiPlusColor;

		//////////////
		// Creation:

		public UniColor(int R, int G, int B)
		{
			myGdiPlusColor = Color.FromArgb(R, G, B);
		}
		
		public UniColor(Color gdiPlusColor)
		{
			myGdiPlusColor = gdiPlusColor;
		}

		public UniColor(UniColor other)
		{
			myGdiPlusColor = other.GdiPlusColor;
		}

		public UniColor Clone()
		{
			return new UniColor(this);
		}

		public uint GdiColor
		{
			get 
			{
				return GdiValueFromRGB(myGdiPlusColor.R, myGdiPlusColor.G, myGdiPlusColor.B);
			}
		}

		public Color GdiPlusColor
		{
			get {return myGdiPlusColor;}
			set {myGdiPlusColor = value;}
		}

		public int R
		{
			get {return myGdiPlusColor.R;}
		}
		
		public int G
		{
			get {return myGdiPlusColor.G;}
		}

		public int B
		{
			get {return myGdiPlusColor.B;}
		}

		/// <summary>
		/// Packs red into the low byte, green into the next and blue into the third: (255, 128, 0)
		/// gives 0x0080FF. Inputs are not range-checked, so a component above 255 spills into the
		/// next byte.
		/// </summary>
		public static uint GdiValueFromRGB(int red, int green, int blue)
		{
			return (uint)(red + (green << 8) + (blue << 16));
		}

		public static uint GdiValueFromGdiPlusColor(Color gdiPlusColor)
		{
			return GdiValueFromRGB(gdiPlusColor.R, gdiPlusColor.G, gdiPlusColor.B);
		}
	}
	
	/////////////////////////////
	// Repository of GDI+ Fonts:

	public class GdiPlusFontRepository : System.Collections.CollectionBase
	{
		/// <summary>
		/// Returns the Font shared by every caller asking for the same family name, size and style;
		/// each call adds one reference, which the caller gives back by passing the returned Font
		/// to Release.
		/// </summary>
		public Font Create(FontFamily family, float fontSize, FontStyle fontStyle)
		{
			return CreateOrReuseRecord(family.Name, fontSize, fontStyle).font;
		}

		public Font Create(string familyName, float fontSize)
		{
			return CreateOrReuseRecord(familyName, fontSize, FontStyle.Regular).font;
		}

		/// <summary>
		/// Only the family name, size and style of f are used to find or build the shared font; any
		/// other setting of f is ignored.
		/// </summary>
		public Font Create(Font f)
		{
			return CreateOrReuseRecord(f.FontFamily.Name, f.Size, f.Style).font;
		}

		/// <summary>
		/// A font the repository does not hold is ignored. Example: two Create calls with equal
		/// arguments share one record with count 2; the first Release lowers it to 1, the second
		/// disposes the font and removes the record.
		/// </summary>
		public void Release(Font f)
		{
			FontRecord record = FindRecordWithExactFont(f);
			if (record == null)
				return;
			record.refCount--;
			if (record.refCount == 0)
			{
				record.font.Dispose();
				List.Remove(record);
			}
		}
		
		/// <summary>
		/// One shared font with its reference count; the key fields repeat the creation arguments
		/// so lookups compare plain values.
		/// </summary>
		class FontRecord
		{
			public Font     font;
			public int      refCount;
			
			public string   familyName;
			public float    fontSize;
			public FontStyle fontStyle;
		}
		
		FontRecord CreateOrReuseRecord(string familyName, float fontSize, FontStyle fontStyle)
		{
			FontRecord record = FindRecord(familyName, fontSize, fontStyle);
			if (record != null)
			{
				record.refCount++;
				return record;
			}
			return CreateRecord(familyName, fontSize, fontStyle);
		}
		
		FontRecord CreateRecord(string familyName, float fontSize, FontStyle fontStyle)
		{
			FontRecord record = new FontRecord();
			
			record.familyName = familyName;
			record.fontSize = fontSize;
			record.fontStyle = fontStyle;
			
			record.font = new Font(familyName, fontSize, fontStyle);
			record.refCount = 1;
			
			List.Add(record);
			return record;
		}
		
		/// <summary>
		/// Linear search for an exact match; sizes compare as floats, so any difference in size
		/// yields a separate font.
		/// </summary>
		FontRecord FindRecord(string familyName, float fontSize, FontStyle fontStyle)
		{
			foreach (FontRecord record in List)
			{
				if (record.familyName == familyName && record.fontSize == fontSize && record.fontStyle == fontStyle)
					return record;
			}
			return null;
		}
		
		FontRecord FindRecordWithExactFont(Font font)
		{
			foreach (FontRecord record in List)
			{
				if (record.font == font)
					return record;
			}
			return null;
		}
	}
	
	///////////////////////////////////
	// Fast-Fetch cache for GDI+ Fonts:

	public class GdiFontRepository : System.Collections.CollectionBase
	{
		/// <summary>
		/// Same sharing scheme as GdiPlusFontRepository, but hands out an HFONT made from a GDI+
		/// font the record keeps; callers release by that handle.
		/// </summary>
		public IntPtr Create(Font gdiPlusFont)
		{
			return CreateOrReuseRecord(gdiPlusFont.FontFamily.Name, gdiPlusFont.Size, gdiPlusFont.Style).gdiFont;
		}

		public void Release(IntPtr gdiFont)
		{
			FontRecord record = FindRecordWithExactFont(gdiFont);
			if (record == null)
				return;
			record.refCount--;
			if (record.refCount == 0)
			{
				// The record owns both the HFONT and the GDI+ font it was made from, so both are
				// freed when the last reference goes.
				GdiAPI.DeleteObject(record.gdiFont);
				record.gdiPlusFont.Dispose();
				List.Remove(record);
			}
		}
		
		class FontRecord
		{
			public Font     gdiPlusFont;
			/// <summary>HFONT</summary>
			public IntPtr    gdiFont;
			public int      refCount;
			
			public string   familyName;
			public float    fontSize;
			public FontStyle fontStyle;
		}
		
		FontRecord CreateOrReuseRecord(string familyName, float fontSize, FontStyle fontStyle)
		{
			FontRecord record = FindRecord(familyName, fontSize, fontStyle);
			if (record != null)
			{
				record.refCount++;
				return record;
			}
			return CreateRecord(familyName, fontSize, fontStyle);
		}
		
		FontRecord CreateRecord(string familyName, float fontSize, FontStyle fontStyle)
		{
			FontRecord record = new FontRecord();
			
			record.familyName = familyName;
			record.fontSize = fontSize;
			record.fontStyle = fontStyle;
			
			record.gdiPlusFont = new Font(familyName, fontSize, fontStyle);
			// ToHfont makes a new GDI handle that is not freed with the Font, which is why Release
			// calls DeleteObject on it.
			record.gdiFont = record.gdiPlusFont.ToHfont();
			record.refCount = 1;
			
			List.Add(record);
			return record;
		}
		
		FontRecord FindRecord(string familyName, float fontSize, FontStyle fontStyle)
		{
			foreach (FontRecord record in List)
			{
				if (record.familyName == familyName && record.fontSize == fontSize && record.fontStyle == fontStyle)
					return record;
			}
			return null;
		}
		
		FontRecord FindRecordWithExactFont(IntPtr gdiFont)
		{
			foreach (FontRecord record in List)
			{
				if (record.gdiFont == gdiFont)
					return record;
			}
			return null;
		}
	}

	/// <summary>
	/// UniFont is a wrapper/enhancement of GDI+ Font and GDI HFONT .
	/// UniFont has built-in resource management, resource sharing, and access to both fonts.
	/// </summary>
	[Serializable]
	public class UniFont : IDisposable
	{
		/// <summary>
		/// Every constructor, setter and property of UniFont forwards to this holder.
		/// </summary>
		AvalancheResources.FontHolder myFontHolder = new AvalancheResources.FontHolder();

		//////////////////////////////
		// Creators and Dispossessor:

		public UniFont()
		{
		}

		public UniFont(FontFamily family, float fontSize, FontStyle fontStyle)
		{
			myFontHolder.SetFont(family.Name, fontSize, fontStyle);
		}
		
		public UniFont(string familyName, float fontSize, FontStyle fontStyle)
		{
			myFontHolder.SetFont(familyName, fontSize, fontStyle);
		}
		
		public UniFont(string familyName, float fontSize)
		{
			myFontHolder.SetFont(familyName, fontSize, FontStyle.Regular);
		}
		
		public UniFont(Font gdiPlusFont)
		{
			myFontHolder.SetFont(gdiPlusFont);
		}

		/// <summary>
		/// Copies the other font's settings into this instance's own holder, so each UniFont keeps
		/// and disposes a separate holder.
		/// </summary>
		public UniFont(UniFont other)
		{
			myFontHolder.SetFont(other.myFontHolder);
		}

		/// <summary>
		/// The finalizer and Dispose share releaseResources, so a UniFont that is never disposed is
		/// still released when collected.
		/// </summary>
		~UniFont()
		{
			releaseResources();
		}
		
		public UniFont Clone()
		{
			return new UniFont(this);
		}
		
		#region IDisposable Members

		public void Dispose()
		{
			releaseResources();
		}

		#endregion

		//////////////////////
		// Resource handling:
		
		public void SetFont(UniFont other)
		{
			myFontHolder.SetFont(other.myFontHolder);
		}

		public void SetFont(Font f)
		{
			myFontHolder.SetFont(f);
		}

		public void SetFont(string familyName, float fontSize, FontStyle fontStyle)
		{
			myFontHolder.SetFont(familyName, fontSize, fontStyle);
		}

		/// <summary>
		/// Nulling the holder makes later calls do nothing, so Dispose followed by finalization
		/// releases only once; after that the accessors must not be used.
		/// </summary>
		private void releaseResources()
		{
			if (myFontHolder != null)
			{
				myFontHolder.Dispose();
				myFontHolder = null;
			}
		}

		////////////
		// Access:

		public IntPtr GdiFont
		{
			get {return myFontHolder.GdiFont;}
		}

		public Font GdiPlusFont
		{
			get {return myFontHolder.Font;}
			set {myFontHolder.SetFont(value);}
		}

		public string FamilyName
		{
			get {return myFontHolder.FamilyName;}
			set {myFontHolder.FamilyName = value;}
		}

		public float Size
		{
			get {return myFontHolder.Size;}
			set {myFontHolder.Size = value;}
		}		
		
		public FontStyle Style
		{
			get {return myFontHolder.Style;}
			set {myFontHolder.Style = value;}
		}
	}

	///////////////////
	// UniPen wrapper:
	
	[Serializable]
	public class UniPen : IDisposable
	{
		/// <summary>
		/// Each UniPen owns one holder and releases it on Dispose or finalization.
		/// </summary>
		AvalancheResources.PenHolder myPenHolder;

		//////////////////////////////
		// Creators and Dispossessor:

        public UniPen(UniColor uniColor, int width)
        {
            myPenHolder = new AvalancheResources.PenHolder(uniColor.GdiPlusColor, width);
        }

		public UniPen(Color gdiPlusColor, int width)
		{
            myPenHolder = new AvalancheResources.PenHolder(gdiPlusColor, width);
		}
		
		public UniPen(Pen gdiPlusPen)
		{
            myPenHolder = new AvalancheResources.PenHolder(gdiPlusPen);
		}

		public UniPen(UniPen other)
		{
            // The copy clones the holder instead of sharing it, so disposing either pen leaves the
            // other usable.
            myPenHolder = other.myPenHolder.Clone();
		}

		~UniPen()
		{
			releaseResources();
		}
		
		public UniPen Clone()
		{
			return new UniPen(this);
		}
		
		#region IDisposable Members

		public void Dispose()
		{
			releaseResources();
		}

		#endregion

		//////////////////////
		// Resource handling:
		
		private void releaseResources()
		{
			if (myPenHolder != null)
			{
                myPenHolder.Dispose();
				myPenHolder = null;
			}
		}

		////////////
		// Access:

		public IntPtr GdiPen
		{
			get { return myPenHolder.GdiPen; }
		}

		public Pen GdiPlusPen
		{
			get { return myPenHolder.Pen; }
			set { myPenHolder.Pen = value; }
		}

		public Color GdiPlusColor
		{
			get { return myPenHolder.Color; }
			set { myPenHolder.Color = value; }
		}	

		/// <summary>
		/// Built from the holder's color with UniColor's packing, so alpha is dropped.
		/// </summary>
		public uint GdiColor
		{
			get 
			{
				return UniColor.GdiValueFromGdiPlusColor(myPenHolder.Color);
			}
		}
		
		public int Width
		{
			get {return myPenHolder.Width;}
			set {myPenHolder.Width = value;}
		}		
	}

	///////////////////////
	// UniBrush wrapper:
	
	[Serializable]
	public class UniBrush : IDisposable
	{
        AvalancheResources.BrushHolder myBrushHolder;

        //////////////////////////////
        // Creators and Dispossessor:

		public UniBrush(Color gdiPlusColor)
		{
            myBrushHolder = new AvalancheResources.BrushHolder(gdiPlusColor);
		}
		
		public UniBrush(Brush gdiPlusBrush)
		{
            myBrushHolder = new AvalancheResources.BrushHolder(gdiPlusBrush);
		}

		public UniBrush(UniBrush other)
		{
            // The copy clones the holder instead of sharing it, so each brush releases only its
            // own.
            myBrushHolder = other.myBrushHolder.Clone();
		}
		
		~UniBrush()
		{
			releaseResources();
		}
		
		public UniBrush Clone()
		{
			return new UniBrush(this);
		}

		#region IDisposable Members

		public void Dispose()
		{
			releaseResources();
		}

		#endregion

		//////////////////////
		// Resource handling:
		
		private void releaseResources()
		{
			if (myBrushHolder != null)
			{
                myBrushHolder.Dispose();
				myBrushHolder = null;
			}
		}
	
		////////////
		// Access:

		public IntPtr GdiBrush
		{
            get { return myBrushHolder.GdiBrush; }
		}

		public Brush GdiPlusBrush
		{
            get { return myBrushHolder.Brush; }
            set { myBrushHolder.SetBrush(value); }
		}

        /// <summary>
        /// Returns a new UniColor built from the holder's color at the time of the call.
        /// </summary>
        public UniColor BrushColor
        {
            get { return new UniColor(myBrushHolder.Color); }
        }
	}
}
