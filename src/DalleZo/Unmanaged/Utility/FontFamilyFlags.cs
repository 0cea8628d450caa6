namespace DalleZo.Unmanaged.Utility
{
	/// <summary>
	/// Summary facts about a font family, as gathered by FontInfoUtility.GetFontFamilyFlags.
	/// </summary>
	public struct FontFamilyFlags
	{
		public bool IsMonospaced;
		public bool IsSymbol;
		/// <summary>
		/// False for symbol, OEM and Macintosh character sets.
		/// </summary>
		public bool IsValidCharSet;
		public bool HasRegularStyle;
		public bool HasBoldStyle;
		public bool HasItalicStyle;
		public bool HasBoldItalicStyle;
	}
}
