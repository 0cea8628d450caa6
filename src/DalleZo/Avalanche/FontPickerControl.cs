/*
 * Combines a face-name list, a size list and bold and italic toggles into one Font, and raises
 * SelectedFontChanged whenever that font is replaced. Face names come from a static cache of
 * FontFamilyInfo records shared by all instances; a timer-driven reader fills it in short steps,
 * and the first fill of the list blocks until that reader finishes. Any edit in a child control
 * reaches CreateFont, which builds a Font and assigns SelectedFont. That setter raises the event
 * and calls DisplayFont, which writes the font back into the child controls while
 * myDoNotCreateFont keeps their change events from re-entering CreateFont. AlignControls lays the
 * children out again on every resize and layout.
 */
#region Using directives

using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.InteropServices; // for MarshalAs

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Unmanaged.Utility; // for FontInfoUtility, FontFamilyFlags

#endregion

namespace DalleZo.Avalanche
{
	/// <summary>
	/// A user control for selecting a font from half-predefined alternatives and for observing changes to the selected font.
	/// </summary>
	public class FontPickerControl : System.Windows.Forms.UserControl
	{
		#region Constants

		/// <summary>
		/// Initial values of minSize and maxSize; DEFAULT_MAX_SIZE is also the last preset in the
		/// size list.
		/// </summary>
		private const int DEFAULT_MIN_SIZE = 6;
		private const int DEFAULT_MAX_SIZE = 72;

		#endregion

		#region States

		private System.Windows.Forms.ComboBox comboBoxFaceName;
		private System.Windows.Forms.ComboBox comboBoxFontSize;
		private System.Windows.Forms.CheckBox checkBoxBold;
		private System.Windows.Forms.CheckBox checkBoxItalic;

		// Required designer variable.
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Backing delegate for the explicit add/remove accessors of SelectedFontChanged.
		/// </summary>
		private SelectedFontChangedEventHandler myHandlers;
		private Font mySelectedFont;
		private int maxSize = DEFAULT_MAX_SIZE;
		private int minSize = DEFAULT_MIN_SIZE;
		/// <summary>
		/// While true, CreateFont returns at once, so programmatic edits of the child controls by
		/// DisplayFont or VerifyFontSizeCombobox do not build and publish a new font.
		/// </summary>
		private bool myDoNotCreateFont = false;
		/// <summary>
		/// Read by checkFontFamily each time the face list is refilled.
		/// </summary>
		private bool myFixedSizeFontsOnly = false;

		#endregion

		/// <summary>
		/// Passed to the reader as totalInterval for its timer and busyInterval, the per-tick
		/// budget checked against StopWatch.ElapsedMs, so each tick analyzes families for about 50
		/// ms.
		/// </summary>
		private const int PRECACHE_STEP_PERIOD = 2000;
		private const int PRECACHE_STEP_TIME = 50;
		
		#region State: FontFamilyInfoAsyncReader

		/// <summary>
		/// Task to analyze font families (because it is too slow to analyze fonts synchronously).
		/// </summary>
		private class FontFamilyInfoAsyncReader
		{
			/// <summary>
			/// Takes a snapshot of FontFamily.Families and starts ticking at once, so analysis
			/// begins before any caller asks for results.
			/// </summary>
			public FontFamilyInfoAsyncReader( int totalInterval, int busyInterval )
			{
				myBusyInterval = busyInterval;
				myTimer = new CommonTimer( totalInterval, new EventHandler( OnTimer ) );

				myFamilies = FontFamily.Families;
				myNextToAnalyzeIndex = 0;
				myInfos = new ArrayList();
				myCompleted = false;

				myTimer.Start();
			}

			/// <summary>
			/// After complete() the timer is disposed; the flag still makes a late tick a no-op.
			/// </summary>
			private void OnTimer( object sender, EventArgs args )
			{
				if( !myCompleted )
					// do regular calc step
					procStep( false );
			}

			/// <summary>
			/// Analyzes all remaining families on the calling thread, then returns the sorted list;
			/// a second call finds myCompleted set and only copies the list.
			/// </summary>
			public FontFamilyInfo[] Get()
			{
				// do full calc
				procStep( true );

				return (FontFamilyInfo[]) myInfos.ToArray( typeof( FontFamilyInfo ) );
			}

			/// <summary>
			/// Resumes at myNextToAnalyzeIndex, and the end test comes before the time test, so the
			/// last step always reaches complete(). With busyInterval 50, a tick adds families
			/// until 50 ms have elapsed and the next tick continues from there; forceComplete skips
			/// the time test. An empty family array completes on the first step.
			/// </summary>
			private void procStep( bool forceComplete )
			{
				if( myCompleted )
					return ;

				StopWatch timer = new StopWatch();
				while( true )
				{
					if( myNextToAnalyzeIndex >= myFamilies.Length )
					{
						// complete calc
						complete();
						break;
					}

					if( !forceComplete && timer.ElapsedMs > myBusyInterval )
						break;

					// Each FontFamilyInfo queries FontInfoUtility by name; this is the slow work
					// being split across ticks.
					myInfos.Add( new FontFamilyInfo( myFamilies[ myNextToAnalyzeIndex ] ) );
					myNextToAnalyzeIndex++;
				}
			}

			/// <summary>
			/// Runs once: it stops further ticks and sorts the collected records with
			/// FontFamilyInfo.CompareTo.
			/// </summary>
			private void complete()
			{
				if( !myCompleted )
				{
					myCompleted = true;

					if( myTimer != null )
					{
						myTimer.Dispose();
						myTimer = null;
					}

					// sort list
					myInfos.Sort();

				}
			}

			private int myBusyInterval;
			private CommonTimer myTimer;

			private FontFamily[] myFamilies;
			private int myNextToAnalyzeIndex;
			private ArrayList myInfos;
			private bool myCompleted;
		}

		#endregion

		#region State: FontFamilyInfo

		/// <summary>
		/// Data structure for summary info about a font family.
		/// </summary>
		private class FontFamilyInfo : IComparable
		{
			/// <summary>
			/// Copies the style, charset and pitch flags that FontInfoUtility reports for the
			/// family name.
			/// </summary>
			public FontFamilyInfo( FontFamily family )
			{
				Name = family.Name;

				FontFamilyFlags flags = FontInfoUtility.GetFontFamilyFlags(family.Name);

				IsMonospaced = flags.IsMonospaced;
				IsSymbol = flags.IsSymbol;
				IsValidCharSet = flags.IsValidCharSet;
				HasRegularStyle = flags.HasRegularStyle;
				HasBoldStyle = flags.HasBoldStyle;
				HasItalicStyle = flags.HasItalicStyle;
				HasBoldItalicStyle = flags.HasBoldItalicStyle;

			}

			/// <summary>
			/// A family passes checkFontFamily only if all four style combinations exist.
			/// </summary>
			public bool HasAllStyles
			{
				get
				{
					return HasRegularStyle && HasBoldStyle
						&& HasItalicStyle && HasBoldItalicStyle;
				}
			}
			public bool HasAnyStyle
			{
				get
				{
					return HasRegularStyle || HasBoldStyle
						|| HasItalicStyle || HasBoldItalicStyle;
				}
			}

			/// <summary>
			/// Compares upper-cased names, so "arial" and "Arial" sort as equal; only
			/// FontFamilyInfo arguments are expected, which is all the sorted list holds.
			/// </summary>
			public int CompareTo( object obj )
			{
				FontFamilyInfo cp = obj as FontFamilyInfo;
				string thisName = this.Name.ToUpper();
				string cpName = cp.Name.ToUpper();
				return thisName.CompareTo( cpName );
			}

			public string Name;
			public bool HasRegularStyle;
			public bool HasBoldStyle;
			public bool HasItalicStyle;
			public bool HasBoldItalicStyle;
			public bool IsSymbol;
			public bool IsValidCharSet;
			public bool IsMonospaced;

		}
		#endregion

		#region Public Interface

		/// <summary>
		/// Default constructor.
		/// </summary>
		public FontPickerControl()
		{
			// Child controls must exist before DrawItem is hooked and before InitSelectedFont
			// fills them.
			InitializeComponent();
			comboBoxFaceName.DrawItem += new DrawItemEventHandler( drawFaceNameItem );

			// this.Font is the Tahoma 8.25 pt set by InitializeComponent; this call blocks until
			// the font cache is complete.
			InitSelectedFont( this.Font );
		}

		/// <summary>
		/// Visibility of controlls for face name selection.
		/// </summary>
		[DefaultValue( true )]
		public bool FaceNameVisible
		{
			get { return comboBoxFaceName.Visible; }
			// Each visibility setter re-runs AlignControls so the face combo absorbs or gives up
			// the freed width.
			set
			{
				comboBoxFaceName.Visible = value;
				AlignControls();
			}
		}

		/// <summary>
		/// Visibility of controlls for font size control.
		/// </summary>
		[DefaultValue( true )]
		public bool FontSizeVisible
		{
			get { return comboBoxFontSize.Visible; }
			set
			{
				comboBoxFontSize.Visible = value;
				AlignControls();
			}
		}

		/// <summary>
		/// Visibility of controlls for bold style control.
		/// </summary>
		[DefaultValue( true )]
		public bool BoldVisible
		{
			get { return checkBoxBold.Visible; }
			set
			{
				checkBoxBold.Visible = value;
				AlignControls();
			}
		}

		/// <summary>
		/// Visibility of controlls for italic style control.
		/// </summary>
		[DefaultValue( true )]
		public bool ItalicVisible
		{
			get { return checkBoxItalic.Visible; }
			set
			{
				checkBoxItalic.Visible = value;
				AlignControls();
			}
		}

		/// <summary>
		/// Upper bound for font size.
		/// </summary>
		[DefaultValue( DEFAULT_MAX_SIZE )]
		public int MaxSize
		{
			get
			{
				return maxSize;
			}
			set
			{
				// VerifyFontSizeCombobox filters the entries currently in the list, so sizes
				// dropped by a narrower range stay dropped if the range is widened again.
				maxSize = value;
				VerifyFontSizeCombobox();
			}
		}
		/// <summary>
		/// Lower bound fot font size.
		/// </summary>
		[DefaultValue( DEFAULT_MIN_SIZE )]
		public int MinSize
		{
			get
			{
				return minSize;
			}
			set
			{
				minSize = value;
				VerifyFontSizeCombobox();
			}
		}

		/// <summary>
		/// Filter for selecting only fixed-sized (monospaced) fonts.
		/// </summary>
		[ DefaultValue( false ) ]
		public bool FixedSizeFontsOnly
		{
			get
			{
				return myFixedSizeFontsOnly;
			}
			set
			{
				myFixedSizeFontsOnly = value;

				// This call modifies list with font names after internal flag change has been done.
				// But if DesidgnMode is true, the call does nothing. VisualStudio System.Drawing.FontFamily.Families
				// fails with exception when called from control.
				if( DesignMode )
					return ;

				// If the current face is not monospaced while the filter is on, the generic
				// monospace family is preselected; refilling the list can change the selection and
				// so, through CreateFont, publish a new font.
				Font selected = (SelectedFont != null) ? SelectedFont : this.Font;
				string faceName = selected.Name;

				if( myFixedSizeFontsOnly && !isFixedSizeFace( faceName ) )
					faceName = FontFamily.GenericMonospace.Name;

				FillFontFaceNamesCombo( faceName );
			}
		}

		#endregion

		#region Event Handling

		public event SelectedFontChangedEventHandler SelectedFontChanged
		{
			add
			{
				myHandlers += value;
			}
			remove
			{
				myHandlers -= value;
			}
		}

		/// <summary>
		/// Invokes all subscribers synchronously on the calling thread.
		/// </summary>
		protected void OnSelectedFontChanged( SelectedFontChangedArgs args )
		{
			if( myHandlers != null )
				myHandlers( this, args );
		}

		public class SelectedFontChangedArgs : EventArgs
		{
			private Font myFont;

			public SelectedFontChangedArgs( Font newFont )
			{
				myFont = newFont;
			}

			public Font Font
			{
				get
				{
					return myFont;
				}
			}
		}

		public delegate void SelectedFontChangedEventHandler( object sender, SelectedFontChangedArgs args );

		#endregion

		/// <summary>
		/// Selected font.
		/// </summary>
		public Font SelectedFont
		{
			get
			{
				return mySelectedFont;
			}
			// Subscribers are notified before DisplayFont updates the child controls; a null value
			// is passed to them, and DisplayFont then returns without changes.
			set
			{
				mySelectedFont = value;
				OnSelectedFontChanged( new SelectedFontChangedArgs( value ) );
				DisplayFont();
			}
		}

		/// <summary>
		/// Owner-draws one face-list item as its name in its own face at the list's font size. A
		/// negative index draws only the background. If the face cannot be built, the list's own
		/// font and a "*** " prefix are used; faces with a rejected charset are drawn as the name
		/// in the list font followed by "ABCXYZ" in the face, 10 px further right.
		/// </summary>
		private void drawFaceNameItem( object sender, DrawItemEventArgs args )
		{
			if( args.Index < 0 )
			{
				args.DrawBackground();
				return ;
			}

			Graphics surface = args.Graphics;
			Rectangle bounds = args.Bounds;
			object obj = comboBoxFaceName.Items[ args.Index ];
			string fontName = obj.ToString();
			Font usedFont = args.Font;
			Brush brush = new SolidBrush( args.ForeColor );

			args.DrawBackground();

			// build sample font
			Font font = null;
			string pref = "";
			try
			{
				font = new Font( fontName, usedFont.Size, FontStyle.Regular, GraphicsUnit.Point, 0 );
			}
			catch
			{
				font = usedFont;
				pref = "*** ";
			}

			// build sample string

			if( !isValidCharSetFont( font ) )
			{
				string symbols = "ABCXYZ";
				SizeF nameSize = surface.MeasureString( fontName, usedFont );
				SizeF symbolSize = surface.MeasureString( symbols, font );

				int nameWidth = (int) Math.Ceiling( nameSize.Width );
				int symbolWidth = (int) Math.Ceiling( symbolSize.Width );

				Rectangle textBounds = new Rectangle( bounds.X, bounds.Y, nameWidth, bounds.Height );
				Rectangle symbolBounds = new Rectangle( textBounds.Right + 10, bounds.Y, symbolWidth, bounds.Height );

				surface.DrawString( fontName, usedFont, brush, textBounds );
				surface.DrawString( symbols, font, brush, symbolBounds );
			}
			else
			{
				surface.DrawString( pref + fontName, font, brush, bounds );
			}

			// args.Font belongs to the event, so only a sample font built here is disposed.
			if( font != usedFont )
				font.Dispose();

			brush.Dispose();
		}

		private bool isSymbolFont( Font font )
		{
			return GetCharSet( font ) == NativeCharset.SYMBOL_CHARSET;
		}

		private bool isAnsiCharSetFont( Font font )
		{
			return GetCharSet( font ) == NativeCharset.ANSI_CHARSET;
		}

		private bool isDefaultCharSetFont( Font font )
		{
			return GetCharSet( font ) == NativeCharset.DEFAULT_CHARSET;
		}

		/// <summary>
		/// Rejects symbol, OEM and Mac charsets; every other value, DEFAULT_CHARSET included,
		/// counts as valid.
		/// </summary>
		private bool isValidCharSetFont( Font font )
		{
			NativeCharset charSet = GetCharSet( font );
			if( charSet == NativeCharset.SYMBOL_CHARSET )
				return false;
			if( charSet == NativeCharset.OEM_CHARSET )
				return false;
			if( charSet == NativeCharset.MAC_CHARSET )
				return false;
			return true;
		}

		private bool isFixedSizeFont( Font font )
		{
			return isFixedSizeFace( font.FontFamily.Name );
		}

		/// <summary>
		/// Decided by FontInfoUtility from the family name alone.
		/// </summary>
		private bool isFixedSizeFace( string faceName )
		{
			return FontInfoUtility.IsFontFamilyMonospaced(faceName);
		}

		/// <summary>
		/// Internal OS character set designation (equivalent to Encoding).
		/// </summary>
		public enum NativeCharset : byte
		{
			/// <summary>
			/// The byte base type lets the enum sit in LOGFONT's one-byte lfCharSet field.
			/// </summary>
			ANSI_CHARSET = 0,
			DEFAULT_CHARSET = 1,
			SYMBOL_CHARSET = 2,
			SHIFTJIS_CHARSET = 128,
			HANGEUL_CHARSET = 129,
			GB2312_CHARSET = 134,
			CHINESEBIG5_CHARSET = 136,
			OEM_CHARSET = 255,
			JOHAB_CHARSET = 130,
			HEBREW_CHARSET = 177,
			ARABIC_CHARSET = 178,
			GREEK_CHARSET = 161,
			TURKISH_CHARSET = 162,
			VIETNAMESE_CHARSET = 163,
			THAI_CHARSET = 222,
			EASTEUROPE_CHARSET = 238,
			RUSSIAN_CHARSET = 204,
			MAC_CHARSET = 77,
			BALTIC_CHARSET = 186,
		}

		/// <summary>
		/// Partial image of the LOGFONT native OS structure.
		/// </summary>
		[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 8 )]
		public struct LOGFONT
		{
			public int lfHeight;
			public int lfWidth;
			public int lfEscapement;
			public int lfOrientation;
			public int lfWeight;
			public byte lfItalic;
			public byte lfUnderline;
			public byte lfStrikeOut;
			/// <summary>
			/// Marshals the enum as a single byte so the following fields keep the native offsets.
			/// </summary>
			[MarshalAs( UnmanagedType.U1 )]
			public NativeCharset lfCharSet;
			public byte lfOutPrecision;
			public byte lfClipPrecision;
			public byte lfQuality;
			public byte lfPitchAndFamily;
			/// <summary>
			/// The face name is an inline array of 32 characters; CharSet.Auto decides whether it
			/// is marshaled as ANSI or wide characters.
			/// </summary>
			[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 32 )]
			public string lfFaceName;
		}

		/// <summary>
		/// Convert native OS character set representation to .NET-readable form.
		/// </summary>
		private NativeCharset GetCharSet( Font font )
		{
			LOGFONT logFont = new LOGFONT();
			// Font.ToLogFont fills a reference-type argument, so the struct is boxed, filled in
			// its boxed form and unboxed again; filling a struct passed directly would leave the
			// local unchanged.
			object temp = logFont;
			font.ToLogFont( temp );
			logFont = (LOGFONT) temp;

			NativeCharset charSet = logFont.lfCharSet;
			return charSet;
		}

		private bool IsMonospacedUsingLOGFONT( Font font )
		{
			LOGFONT logFont = new LOGFONT();
			object temp = logFont;
			font.ToLogFont( temp );
			logFont = (LOGFONT) temp;

			byte pitchAndFamily = logFont.lfPitchAndFamily;
			// True when either bit of the 0x30 mask is set in the pitch-and-family byte.
			return (pitchAndFamily & 0x30) != 0;
		}

		/// <summary>
		/// Exact float comparison of the widths of "i" and "W" in the given font.
		/// </summary>
		private bool IsMonospacedByMeasurement( Font font )
		{
			Graphics gr = this.CreateGraphics();
			SizeF iSize = gr.MeasureString( "i", font );
			SizeF WSize = gr.MeasureString( "W", font );
			float iWidth = iSize.Width, WWidth = WSize.Width;
			gr.Dispose();
			return iWidth == WWidth;
		}

		private void InitSelectedFont( Font initSelectedFont )
		{
			// Order matters: lay out, fill the face list (waiting on the cache), add the preset
			// sizes, then assign SelectedFont, which selects the matching entries and raises
			// SelectedFontChanged once.
			AlignControls();

			// Fill comboboxes

			FillFontFaceNamesCombo( initSelectedFont.Name );

			int[] sizes = new int[] 
				{6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, DEFAULT_MAX_SIZE};
			// MinSize and MaxSize are not applied here; only a later MinSize or MaxSize assignment
			// filters these presets.
			foreach( int val in sizes)
				comboBoxFontSize.Items.Add( val );

			// apply initial font

			SelectedFont = initSelectedFont;
		}

		/// <summary>
		/// The combo is Sorted, so item order comes from the combo; if selectedName was filtered
		/// out, nothing is selected.
		/// </summary>
		private void FillFontFaceNamesCombo( string selectedName )
		{
			comboBoxFaceName.Items.Clear();

			FontFamilyInfo[] list = analyzeFontFamilies();
			foreach( FontFamilyInfo info in list )
			{
				if( checkFontFamily( info ) )
					comboBoxFaceName.Items.Add( info.Name );
			}

			if( comboBoxFaceName.Items.Contains( selectedName ) )
				comboBoxFaceName.SelectedItem = selectedName;
		}

		/// <summary>
		/// Shared by every instance; once filled, the cache is never rebuilt for the life of the
		/// process.
		/// </summary>
		private static FontFamilyInfo[] ourSavedFontFamilyInfos = null;
		private static FontFamilyInfoAsyncReader ourAsyncReader = null;

		/// <summary>
		/// Does nothing if the cache is filled or a reader is already running, so repeated calls
		/// start at most one reader.
		/// </summary>
		private static void BeginPreCache()
		{
			if( ourSavedFontFamilyInfos != null )
				return ;

			// not done, reader exists and is busy
			if( ourAsyncReader != null )
				return ;

			// not done, create new reader
			ourAsyncReader = new FontFamilyInfoAsyncReader( PRECACHE_STEP_PERIOD, PRECACHE_STEP_TIME );
		}

		/// <summary>
		/// Creates a reader if none exists, blocks in Get until every family is analyzed, stores
		/// the sorted array and drops the reader.
		/// </summary>
		private static void EndPreCache()
		{
			if( ourSavedFontFamilyInfos != null )
				return ;

			if( ourAsyncReader == null )
				BeginPreCache();

			// wait
			ourSavedFontFamilyInfos = ourAsyncReader.Get();

			// remove obsolete reader
			ourAsyncReader = null;
		}

		private static FontFamilyInfo[] analyzeFontFamilies()
		{
			// wait for pre-cache
			EndPreCache();

			// completed
			return ourSavedFontFamilyInfos;
		}

		/// <summary>
		/// Check family and falg if this family should/should not be handled.
		/// </summary>
		private bool checkFontFamily( FontFamily family )
		{
			// check that family has all known styles

			FontStyle regular = FontStyle.Regular;
			FontStyle bold = FontStyle.Bold;
			FontStyle italic = FontStyle.Italic;
			FontStyle boldItalic = bold | italic;

			bool noAbsentStyle = family.IsStyleAvailable( regular ) && family.IsStyleAvailable( bold )
				&& family.IsStyleAvailable( italic ) && family.IsStyleAvailable( boldItalic );

			if( !noAbsentStyle )
				return false;

			// check other

			bool isFixedSize = isFixedSizeFace( family.Name );
			Font sample = new Font( family, 10f );
			bool isSymbol = isSymbolFont( sample );
			bool isValidCharset = isValidCharSetFont( sample );
			sample.Dispose();

			if( isSymbol )
				return false;

			if( !isValidCharset )
				return false;

			if( myFixedSizeFontsOnly && !isFixedSize )
				return false;

			return true;
		}
		/// <summary>
		/// Example: a family with no italic style fails the first test; with FixedSizeFontsOnly
		/// set, a proportional family that passes the other tests is still rejected.
		/// </summary>
		private bool checkFontFamily( FontFamilyInfo info )
		{
			// check that family has all known styles

			if( !info.HasAllStyles )
				return false;

			// check other

			// Fonts which are not truly monospaced but with fixed width (like Perpetual) may go incorrectly.
			// That is all right because it is enough pretty check.

			if( info.IsSymbol )
				return false;

			if( !info.IsValidCharSet )
				return false;

			if( myFixedSizeFontsOnly && !info.IsMonospaced )
				return false;

			return true;
		}

		#region Helpers

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// Suppresses finalization when disposing explicitly; components, if any, are
				// disposed before the base class.
				GC.SuppressFinalize( this );
			}
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.comboBoxFaceName = new System.Windows.Forms.ComboBox();
			this.comboBoxFontSize = new System.Windows.Forms.ComboBox();
			this.checkBoxBold = new System.Windows.Forms.CheckBox();
			this.checkBoxItalic = new System.Windows.Forms.CheckBox();
			this.SuspendLayout();
			// 
			// comboBoxFaceName
			// 
			this.comboBoxFaceName.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.comboBoxFaceName.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFaceName.Name = "comboBoxFaceName";
			this.comboBoxFaceName.Size = new System.Drawing.Size(168, 22);
			this.comboBoxFaceName.Sorted = true;
			this.comboBoxFaceName.TabIndex = 0;
			this.comboBoxFaceName.SelectedIndexChanged += new System.EventHandler(this.comboBoxFaceName_SelectedIndexChanged);
			// 
			// comboBoxFontSize
			// 
			this.comboBoxFontSize.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxFontSize.Location = new System.Drawing.Point(168, 0);
			this.comboBoxFontSize.Name = "comboBoxFontSize";
			this.comboBoxFontSize.Size = new System.Drawing.Size(40, 21);
			this.comboBoxFontSize.TabIndex = 1;
			this.comboBoxFontSize.SelectedIndexChanged += new System.EventHandler(this.comboBoxFontSize_SelectedIndexChanged);
			// 
			// checkBoxBold
			// 
			this.checkBoxBold.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxBold.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxBold.Location = new System.Drawing.Point(208, 0);
			this.checkBoxBold.Name = "checkBoxBold";
			this.checkBoxBold.Size = new System.Drawing.Size(24, 24);
			this.checkBoxBold.TabIndex = 2;
			this.checkBoxBold.Text = "B";
#pragma warning disable 618
			this.checkBoxBold.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
#pragma warning restore 618
			this.checkBoxBold.CheckedChanged += new System.EventHandler(this.checkBoxBold_CheckedChanged);
			// 
			// checkBoxItalic
			// 
			this.checkBoxItalic.Appearance = System.Windows.Forms.Appearance.Button;
			this.checkBoxItalic.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.checkBoxItalic.Location = new System.Drawing.Point(232, 0);
			this.checkBoxItalic.Name = "checkBoxItalic";
			this.checkBoxItalic.Size = new System.Drawing.Size(24, 24);
			this.checkBoxItalic.TabIndex = 3;
			this.checkBoxItalic.Text = "I";
#pragma warning disable 618
			this.checkBoxItalic.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
#pragma warning restore 618
			this.checkBoxItalic.CheckedChanged += new System.EventHandler(this.checkBoxItalic_CheckedChanged);
			// 
			// FontPickerControl
			// 
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
			this.checkBoxItalic,
			this.checkBoxBold,
			this.comboBoxFontSize,
			this.comboBoxFaceName});
			this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.Name = "FontPickerControl";
			this.Size = new System.Drawing.Size(264, 24);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Places the visible controls from the right edge leftward; the face combo takes whatever
		/// width is left. At width 264 with all visible: italic Left 240, bold Left 216, size combo
		/// Left 176 (width 40), face combo width 176. The buttons sit 2 px down and are 4 px
		/// shorter than the combo.
		/// </summary>
		protected void AlignControls()
		{
			int clientWidth = ClientSize.Width;
			int hSpacing = 0;
			int vExtraSpacingBtn = 2;

			checkBoxItalic.Top = checkBoxBold.Top = vExtraSpacingBtn;
			comboBoxFontSize.Top = comboBoxFaceName.Top = 0;

			comboBoxFontSize.Height = comboBoxFaceName.Height;
			checkBoxItalic.Height = checkBoxBold.Height = comboBoxFaceName.Height - 2 * vExtraSpacingBtn;

			// italic
			if( checkBoxItalic.Visible )
			{
				checkBoxItalic.Left = clientWidth - checkBoxItalic.Width;
				clientWidth -= checkBoxItalic.Width + hSpacing;
			}

			// bold
			if( checkBoxBold.Visible )
			{
				checkBoxBold.Left = clientWidth - checkBoxBold.Width;
				clientWidth -= checkBoxBold.Width + hSpacing;
			}

			// size
			if( comboBoxFontSize.Visible )
			{
				comboBoxFontSize.Left = clientWidth - comboBoxFontSize.Width;
				clientWidth -= comboBoxFontSize.Width + hSpacing;
			}

			// name
			if( comboBoxFaceName.Visible )
			{
				comboBoxFaceName.Left = 0;
				comboBoxFaceName.Width = clientWidth;
			}
		}

		/// <summary>
		/// Keeps only sizes within minSize..maxSize and restores the selection if it survived.
		/// Example: MaxSize 20 removes 22 to 72; a selected 24 leaves nothing selected. The saved
		/// flag is restored rather than cleared, so this works inside DisplayFont too.
		/// </summary>
		private void VerifyFontSizeCombobox()
		{
			object[] sizes = new Object[comboBoxFontSize.Items.Count];
			comboBoxFontSize.Items.CopyTo( sizes, 0 );
			object selectedSize = comboBoxFontSize.SelectedItem;
			bool doNotCreateFont = myDoNotCreateFont;
			myDoNotCreateFont = true;

			comboBoxFontSize.Items.Clear();
			foreach( int size in sizes )
			{
				if( minSize <= size && size <= maxSize )
					comboBoxFontSize.Items.Add( size );
			}
			if( selectedSize != null && comboBoxFontSize.Items.Contains( selectedSize ) )
				comboBoxFontSize.SelectedItem = selectedSize;
			myDoNotCreateFont = doNotCreateFont;
		}

		protected override void OnResize( EventArgs e )
		{
			base.OnResize( e );
			// Keeps the right-to-left layout correct for the new width.
			AlignControls();
		}

		protected override void OnLayout( LayoutEventArgs e )
		{
			base.OnLayout( e );
			AlignControls();
		}

		/// <summary>
		/// Needs both a face and a size selected; otherwise SelectedFont is left unchanged.
		/// Example: bold checked, italic not, "Tahoma" and 12 give new Font("Tahoma", 12,
		/// FontStyle.Bold).
		/// </summary>
		protected void CreateFont()
		{
			if( myDoNotCreateFont )
				return ;

			FontStyle style = (FontStyle) (( checkBoxBold.Checked ? (int)FontStyle.Bold : 0)
				| ( checkBoxItalic.Checked ? (int) FontStyle.Italic : 0));


			object nameObj = comboBoxFaceName.SelectedItem;
			object sizeObj = comboBoxFontSize.SelectedItem;

			if( nameObj != null && sizeObj != null )
			{
				string faceName = (string) nameObj;
				// Size items are boxed ints, so the cast must be to int before widening to float.
				float fontSize = (int) sizeObj;
				SelectedFont = new Font( faceName, fontSize, style );
			}
		}

		/// <summary>
		/// Writes SelectedFont into the child controls. The size is truncated (8.25 becomes 8), and
		/// a size or face not yet listed is added so the current font can always be shown.
		/// </summary>
		protected void DisplayFont()
		{
			if( SelectedFont == null )
				return ;

			myDoNotCreateFont = true;

			// styles
			checkBoxBold.Checked = SelectedFont.Bold;
			checkBoxItalic.Checked = SelectedFont.Italic;

			// size
			int fontSize = (int) SelectedFont.Size;
			if( comboBoxFontSize.FindString( fontSize.ToString() ) < 0 )
				comboBoxFontSize.Items.Add( fontSize );

			int index = comboBoxFontSize.FindString( fontSize.ToString() );
			if( index >= 0 )
				comboBoxFontSize.SelectedIndex = index;

			// name
			string fontName = SelectedFont.Name;
			if( comboBoxFaceName.FindString( fontName ) < 0 )
				comboBoxFaceName.Items.Add( fontName );

			index = comboBoxFaceName.FindString( fontName );
			if( index >= 0 )
				comboBoxFaceName.SelectedIndex = index;

			// Cleared rather than restored, so edits by the user trigger CreateFont again.
			myDoNotCreateFont = false;
		}

		/// <summary>
		/// All four child-control change handlers route to CreateFont, which myDoNotCreateFont
		/// gates.
		/// </summary>
		private void comboBoxFaceName_SelectedIndexChanged( object sender, EventArgs e )
		{
			CreateFont();
		}

		private void comboBoxFontSize_SelectedIndexChanged( object sender, EventArgs e )
		{
			CreateFont();
		}

		private void checkBoxBold_CheckedChanged( object sender, EventArgs e )
		{
			CreateFont();
		}

		private void checkBoxItalic_CheckedChanged( object sender, EventArgs e )
		{
			CreateFont();
		}

		/// <summary>
		/// Perform font analysis in the back.
		/// Can be used for shortening control initial creation time.
		/// </summary>
		/// <remarks>
		/// Control does analysis automatically when analysis results are required.
		/// </remarks>
		public static void PreCacheFontInfos()
		{
			// Starts the timer-driven reader without blocking; a control created later only has to
			// finish the families not yet analyzed.
			BeginPreCache();
		}
	}
}
