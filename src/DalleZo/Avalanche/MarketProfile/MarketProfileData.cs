/*
 * Holds the display settings of a market profile chart: two fonts, a set of colors, display flags
 * and an IBBars count, all set to defaults by the parameterless constructor. The two fonts are
 * owned by each instance. The font setters copy the given font and dispose the one they replace,
 * and Dispose releases both. Clone and IsEqual work field by field, so each setting must appear in
 * both. Settings are saved through ISerializable as a versioned set of named values: GetObjectData
 * always writes version 4, and the deserialization constructor reads older versions by loading
 * only the keys that version had.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;

using DalleZo.Utility;

namespace DalleZo.Avalanche.MarketProfile {
	[Serializable]
	public class MarketProfileData : ISerializable, IDisposable {
		/// <summary>
		/// Font is not written directly; GetObjectData stores each font as name, size and style,
		/// and the deserialization constructor rebuilds it from those values.
		/// </summary>
		[NonSerialized]
		private Font myTextFont;
		[NonSerialized]
		private Font mySnapshotFont;
		/// <summary>
		/// Each public field is handled by hand in Clone, IsEqual, GetObjectData and the
		/// deserialization constructor, so a new setting needs all four, and a new serialized key
		/// needs a version check on the reading side.
		/// </summary>
		public Color TextColor, BackgroundColor, GridColor;
		public Color OpenColor, LastColor, MiddleColor;
		public Color InitialBalanceColor, VolumeColor, ValueAreaColor;
		public Color PointOfControlColor, CursorBackgroundColor,
			CursorForegroundColor;
		public bool ShowHorizontalAxis, ShowVerticalAxis, DisplayVolume,
			DisplayCursor;
		public bool DisplayTPO;
		/// <summary>
		/// Defaults to 2. Neither the setter path nor deserialization checks its range.
		/// </summary>
		public Int32 IBBars;
		//snapshot windows
		public bool ShowSnapshotWindow, SnapshotHorizontal;
		public Color SnapshotBackgroundColor, SnapshotForegroundColor;
		// Property for backward compatibility
		private string myAdditionalSettings;

		#region Properties
		public Font TextFont {
			get {
				return myTextFont;
			}
			// Throws through Param.NotNull on null, then disposes the current font before storing
			// a new one.
			set {
				Param.NotNull(value);
				if (myTextFont != null) {
					myTextFont.Dispose();
				}
				// A new Font is built from name, size and style, so the caller keeps ownership of
				// the passed font. Clone relies on this when it passes its own font to the copy.
				myTextFont = new Font(value.Name, value.Size, value.Style);
			}
		}
		public Font SnapshotFont {
			get {
				return mySnapshotFont;
			}
			set {
				Param.NotNull(value);
				if (mySnapshotFont != null) {
					mySnapshotFont.Dispose();
				}
				mySnapshotFont = new Font(value.Name, value.Size, value.Style);
			}
		}
		#endregion
		#region IDisposable Members

		/// <summary>
		/// Releases the fonts held by this instance; fonts handed to the setters belong to their
		/// callers and are not touched.
		/// </summary>
		public void Dispose() {
			if (myTextFont != null) {
				myTextFont.Dispose();
			}
			if (mySnapshotFont != null) {
				mySnapshotFont.Dispose();
			}
		}

		#endregion
		/// <summary>
		/// The deserialization constructor chains here, so any setting that older saved data lacks
		/// keeps the value set below.
		/// </summary>
		public MarketProfileData() {
			TextFont = new Font("Tahoma", 8.25F);
			SnapshotFont = new Font("Tahoma", 8.25F);
			TextColor = SystemColors.WindowText;
			BackgroundColor = SystemColors.Window;
			GridColor = SystemColors.WindowFrame;
			OpenColor = Color.Blue;
			LastColor = Color.DarkGreen;
			MiddleColor = Color.LightGreen;
			InitialBalanceColor = Color.Red;
			VolumeColor = Color.Cyan;
			ValueAreaColor = Color.Magenta;
			PointOfControlColor = Color.MediumPurple;
			CursorBackgroundColor = Color.LemonChiffon;
			CursorForegroundColor = Color.Black;
			ShowHorizontalAxis = true;
			ShowVerticalAxis = true;
			DisplayVolume = false;
			DisplayCursor = true;
			DisplayTPO = true;
			IBBars = 2;
			ShowSnapshotWindow = true;
			SnapshotHorizontal = true;
			SnapshotBackgroundColor = Color.Silver;
			SnapshotForegroundColor = Color.Black;
		}
		/// <summary>
		/// Builds a new instance from defaults, then copies each setting. The font setters make
		/// independent Font objects, so disposing either instance leaves the other usable.
		/// AdditionalSettings is not copied and stays null in the result.
		/// </summary>
		public MarketProfileData Clone() {
			MarketProfileData result = new MarketProfileData();
			result.TextFont = myTextFont;
			result.TextColor = TextColor;
			result.BackgroundColor = BackgroundColor;
			result.GridColor = GridColor;
			result.OpenColor = OpenColor;
			result.LastColor = LastColor;
			result.MiddleColor = MiddleColor;
			result.InitialBalanceColor = InitialBalanceColor;
			result.VolumeColor = VolumeColor;
			result.ValueAreaColor = ValueAreaColor;
			result.PointOfControlColor = PointOfControlColor;
			result.CursorBackgroundColor = CursorBackgroundColor;
			result.CursorForegroundColor = CursorForegroundColor;
			result.ShowHorizontalAxis = ShowHorizontalAxis;
			result.ShowVerticalAxis = ShowVerticalAxis;
			result.DisplayVolume = DisplayVolume;
			result.DisplayCursor = DisplayCursor;
			result.DisplayTPO = DisplayTPO;
			result.IBBars = IBBars;
			result.SnapshotFont = mySnapshotFont;
			result.ShowSnapshotWindow = ShowSnapshotWindow;
			result.SnapshotHorizontal = SnapshotHorizontal;
			result.SnapshotBackgroundColor = SnapshotBackgroundColor;
			result.SnapshotForegroundColor = SnapshotForegroundColor;
			return result;
		}
		/// <summary>
		/// Compares fonts by name, size and style rather than by reference, so a clone compares
		/// equal. other must not be null, and AdditionalSettings is not compared.
		/// </summary>
		public bool IsEqual(MarketProfileData other) {
			if (other.TextFont.Name != myTextFont.Name) return false;
			if (other.TextFont.Size != myTextFont.Size) return false;
			if (other.TextFont.Style != myTextFont.Style) return false;
			if (other.TextColor != TextColor) return false;
			if (other.BackgroundColor != BackgroundColor) return false;
			if (other.GridColor != GridColor) return false;
			if (other.OpenColor != OpenColor) return false;

			if (other.LastColor != LastColor) return false;
			if (other.MiddleColor != MiddleColor) return false;

			if (other.InitialBalanceColor != InitialBalanceColor) return false;
			if (other.VolumeColor != VolumeColor) return false;
			if (other.ValueAreaColor != ValueAreaColor) return false;
			if (other.PointOfControlColor != PointOfControlColor) return false;
			if (other.CursorBackgroundColor != CursorBackgroundColor) return false;
			if (other.CursorForegroundColor != CursorForegroundColor) return false;
			if (other.ShowHorizontalAxis != ShowHorizontalAxis) return false;
			if (other.ShowVerticalAxis != ShowVerticalAxis) return false;

			if (other.DisplayVolume != DisplayVolume) return false;

			if (other.DisplayCursor != DisplayCursor) return false;
			if (other.DisplayTPO != DisplayTPO) return false;
			if (other.IBBars != IBBars) return false;

			if (other.SnapshotFont.Name != mySnapshotFont.Name) return false;
			if (other.SnapshotFont.Size != mySnapshotFont.Size) return false;
			if (other.SnapshotFont.Style != mySnapshotFont.Style) return false;
			if (other.ShowSnapshotWindow != ShowSnapshotWindow) return false;
			if (other.SnapshotHorizontal != SnapshotHorizontal) return false;
			if (other.SnapshotBackgroundColor != SnapshotBackgroundColor) return false;
			if (other.SnapshotForegroundColor != SnapshotForegroundColor) return false;
			return true;
		}
		/// <summary>
		/// Each "if (version &gt;= n)" block reads only the keys that version n added. For version
		/// 1 data, only the text font, TextColor, BackgroundColor and the two axis flags are read,
		/// and everything else keeps the defaults from this().
		/// </summary>
		public MarketProfileData(SerializationInfo info, StreamingContext context)
			: this() {
			// If the "Version" entry is missing, GetValue throws, the exception is swallowed, and
			// the data is read as version 1.
			Int32 version = 1;
			try {
				version = (Int32)info.GetValue("Version", typeof(Int32));
			} catch (Exception) { }
			String fontName = (string)info.GetValue("FontName", typeof(string));
			float fontSize = (float)info.GetValue("FontSize", typeof(float));
			Int32 fontStyle = (Int32)info.GetValue("FontStyle", typeof(Int32));
			// Assigned to the field directly instead of through TextFont, so the setter's copy
			// step is skipped.
			myTextFont = new Font(fontName, fontSize, (FontStyle)fontStyle);
			TextColor = (Color)info.GetValue("TextColor", typeof(Color));
			BackgroundColor = (Color)info.GetValue("BackgroundColor", typeof(Color));
			// Version 2 added the grid, open, last, middle, initial balance, volume, value area,
			// point of control and cursor colors.
			if (version >= 2) {
				GridColor = (Color)info.GetValue("GridColor", typeof(Color));
				OpenColor = (Color)info.GetValue("OpenColor", typeof(Color));
				LastColor = (Color)info.GetValue("LastColor", typeof(Color));
				MiddleColor = (Color)info.GetValue("MiddleColor", typeof(Color));
				InitialBalanceColor = (Color)info.GetValue("InitialBalanceColor", typeof(Color));
				VolumeColor = (Color)info.GetValue("VolumeColor", typeof(Color));
				ValueAreaColor = (Color)info.GetValue("ValueAreaColor", typeof(Color));
				PointOfControlColor = (Color)info.GetValue("PointOfControlColor", typeof(Color));
				CursorBackgroundColor = (Color)info.GetValue("CursorBackgroundColor", typeof(Color));
				CursorForegroundColor = (Color)info.GetValue("CursorForegroundColor", typeof(Color));
			}
			ShowHorizontalAxis = info.GetBoolean("ShowHorizontalAxis");
			ShowVerticalAxis = info.GetBoolean("ShowVerticalAxis");
			// DisplayVolume is read from version 4 data; earlier data keeps the default value.
			if (version >= 2) {
				if (version >= 4) {
					DisplayVolume = info.GetBoolean("DisplayVolume");
				}
				// DisplayCursor, DisplayTPO and IBBars exist from version 2, so they are read for
				// versions 2, 3 and 4 alike.
				DisplayCursor = info.GetBoolean("DisplayCursor");
				DisplayTPO = info.GetBoolean("DisplayTPO");
				IBBars = info.GetInt32("IBBars");
			}
			// Version 3 added the snapshot font, layout and colors.
			if (version >= 3) {
				String snapshotFontName = (string)info.GetValue("SnapshotFontName", typeof(string));
				float snapshotFontSize = (float)info.GetValue("SnapshotFontSize", typeof(float));
				Int32 snapshotFontStyle = (Int32)info.GetValue("SnapshotFontStyle", typeof(Int32));
                mySnapshotFont = new Font(snapshotFontName, snapshotFontSize, (FontStyle)snapshotFontStyle);
				ShowSnapshotWindow = info.GetBoolean("ShowSnapshotWindow");
				SnapshotHorizontal = info.GetBoolean("SnapshotHorizontal");
				SnapshotBackgroundColor = (Color)info.GetValue("SnapshotBackgroundColor", typeof(Color));
				SnapshotForegroundColor = (Color)info.GetValue("SnapshotForegroundColor", typeof(Color));
			}
			// Only version 3 data carries AdditionalSettings. For example, version 3 data sets it
			// and leaves DisplayVolume false, while version 4 data reads DisplayVolume and leaves
			// AdditionalSettings null.
			if ((version >= 3) && (version < 4)) {
				myAdditionalSettings = info.GetString("AdditionalSettings");
			}
		}
		#region ISerializable Members

		/// <summary>
		/// Writes the full set of version 4 keys, so the version 2 and 3 reading branches also run.
		/// AdditionalSettings is not written, so it does not survive a save and reload.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Version", 4);

			info.AddValue("FontName", TextFont.Name);
			info.AddValue("FontSize", TextFont.Size);
			info.AddValue("FontStyle", (Int32)TextFont.Style);
			info.AddValue("TextColor", TextColor);
			info.AddValue("BackgroundColor", BackgroundColor);
			info.AddValue("GridColor", GridColor);
			info.AddValue("OpenColor", OpenColor);
			info.AddValue("LastColor", LastColor);
			info.AddValue("MiddleColor", MiddleColor);
			info.AddValue("InitialBalanceColor", InitialBalanceColor);
			info.AddValue("VolumeColor", VolumeColor);
			info.AddValue("ValueAreaColor", ValueAreaColor);
			info.AddValue("PointOfControlColor", PointOfControlColor);
			info.AddValue("CursorBackgroundColor", CursorBackgroundColor);
			info.AddValue("CursorForegroundColor", CursorForegroundColor);
			info.AddValue("ShowHorizontalAxis", ShowHorizontalAxis);
			info.AddValue("ShowVerticalAxis", ShowVerticalAxis);
			info.AddValue("DisplayVolume", DisplayVolume);
			info.AddValue("DisplayCursor", DisplayCursor);
			info.AddValue("DisplayTPO", DisplayTPO);
			info.AddValue("IBBars", IBBars);
			info.AddValue("SnapshotFontName", SnapshotFont.Name);
			info.AddValue("SnapshotFontSize", SnapshotFont.Size);
			info.AddValue("SnapshotFontStyle", (Int32)SnapshotFont.Style);
			info.AddValue("ShowSnapshotWindow", ShowSnapshotWindow);
			info.AddValue("SnapshotHorizontal", SnapshotHorizontal);
			info.AddValue("SnapshotBackgroundColor", SnapshotBackgroundColor);
			info.AddValue("SnapshotForegroundColor", SnapshotForegroundColor);
		}

		#endregion
		/// <summary>
		/// Read-only. It holds a value only after loading version 3 data and is null in all other
		/// cases.
		/// </summary>
		public String AdditionalSettings {
			get {
				return myAdditionalSettings;
			}
		}
	}
}
