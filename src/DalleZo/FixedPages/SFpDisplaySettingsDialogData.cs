/*
 * Flat copy of a fixed-pages display theme. Import fills the fields from an FpThemeRecord and
 * Export writes them back. Clone duplicates the struct field by field, passing every font through
 * FpFontRecord.Clone. The mapping is not one to one: several theme entries have no field of their
 * own, and on export they take the normal text font and foreground.
 */
using System;
using System.Drawing;

namespace DalleZo.FixedPages
{
    /// <summary>
    /// This class is used to transfer data between FormFpDisplaySettings dialog
    /// and the FixedPagesForm.
    /// </summary>
    [Serializable]
    public struct SFpDisplaySettingsDialogData
    {
        /// <summary>
        /// The theme name is copied as is in both directions.
        /// </summary>
        public string Name;

        /// <summary>
        /// Each style is a font plus a foreground and a background colour. Color is a value type,
        /// so the colour fields are copied by value.
        /// </summary>
        public FpFontRecord PlainTextFont;
        public Color PlainTextFgColor;
        public Color PlainTextBgColor;

        /// <summary>
        /// On Export, the normal text settings also supply the font for both link styles and all
        /// table styles, and the foreground for odd and even rows.
        /// </summary>
        public FpFontRecord TextFont;
        public Color TextFgColor;
        public Color TextBgColor;
        /// <summary>
        /// Link and mouse-over link keep only their colours here; Import does not read their fonts.
        /// </summary>
        public Color LinkFgColor;
        public Color LinkBgColor;
        public Color MouseOverLinkFgColor;
        public Color MouseOverLinkBgColor;

        public FpFontRecord PageTitleFont;
        public Color PageTitleFgColor;
        public Color PageTitleBgColor;

        public FpFontRecord Heading1Font;
        public Color Heading1FgColor;
        public Color Heading1BgColor;

        public FpFontRecord Heading2Font;
        public Color Heading2FgColor;
        public Color Heading2BgColor;

        /// <summary>
        /// The table header has colours only, and for odd and even rows only the background is
        /// kept.
        /// </summary>
        public Color TblHeaderFgColor;
        public Color TblHeaderBgColor;
        public Color OddRowBgColor;
        public Color EvenRowBgColor;

        /// <summary>
        /// These flags are copied straight across in both directions.
        /// </summary>
        public bool ShowScrollbars;
        public bool FlashOnUpdate;

        /// <summary>
        /// Import from theme record
        /// </summary>
        public void Import(FpThemeRecord themeRecord)
        {
            // Precondition: every style the record refers to must be set, because its Font and
            // ColorPair are dereferenced without checks.
            Name = themeRecord.Name;

            PlainTextFont = themeRecord.PlainText.Font.Clone();
            PlainTextFgColor = themeRecord.PlainText.ColorPair.Fg;
            PlainTextBgColor = themeRecord.PlainText.ColorPair.Bg;

            TextFont = themeRecord.NormalText.Font.Clone();
            TextFgColor = themeRecord.NormalText.ColorPair.Fg;
            TextBgColor = themeRecord.NormalText.ColorPair.Bg;
            // Link fonts are skipped. A theme whose link font differs from its normal text font
            // therefore loses that difference after an Import followed by an Export.
            LinkFgColor = themeRecord.Link.ColorPair.Fg;
            LinkBgColor = themeRecord.Link.ColorPair.Bg;
            MouseOverLinkFgColor = themeRecord.MouseOverLink.ColorPair.Fg;
            MouseOverLinkBgColor = themeRecord.MouseOverLink.ColorPair.Bg;

            PageTitleFont = themeRecord.PageTitle.Font.Clone();
            PageTitleFgColor = themeRecord.PageTitle.ColorPair.Fg;
            PageTitleBgColor = themeRecord.PageTitle.ColorPair.Bg;

            Heading1Font = themeRecord.Heading1.Font.Clone();
            Heading1FgColor = themeRecord.Heading1.ColorPair.Fg;
            Heading1BgColor = themeRecord.Heading1.ColorPair.Bg;

            Heading2Font = themeRecord.Heading2.Font.Clone();
            Heading2FgColor = themeRecord.Heading2.ColorPair.Fg;
            Heading2BgColor = themeRecord.Heading2.ColorPair.Bg;

            TblHeaderFgColor = themeRecord.TableHeader.ColorPair.Fg;
            TblHeaderBgColor = themeRecord.TableHeader.ColorPair.Bg;
            // Row foreground colours are not read either.
            OddRowBgColor = themeRecord.TableOddRows.ColorPair.Bg;
            EvenRowBgColor = themeRecord.TableEvenRows.ColorPair.Bg;

            ShowScrollbars = themeRecord.ShowScrollbars;
            FlashOnUpdate = themeRecord.FlashOnUpdate;
        }

        /// <summary>
        /// Export to theme record
        /// </summary>
        public void Export(ref FpThemeRecord themeRecord)
        {
            // Writes go into the caller's record through the ref parameter. The derived entries
            // below are overwritten from the normal text settings.
            themeRecord.Name = Name;
            
            themeRecord.PlainText.Font = PlainTextFont.Clone();
            themeRecord.PlainText.ColorPair.Fg = PlainTextFgColor;
            themeRecord.PlainText.ColorPair.Bg = PlainTextBgColor;

            themeRecord.NormalText.Font = TextFont.Clone();
            themeRecord.NormalText.ColorPair.Fg = TextFgColor;
            themeRecord.NormalText.ColorPair.Bg = TextBgColor;
            // Both link styles take the normal text font.
            themeRecord.Link.Font = TextFont.Clone();
            themeRecord.Link.ColorPair.Fg = LinkFgColor;
            themeRecord.Link.ColorPair.Bg = LinkBgColor;
            themeRecord.MouseOverLink.Font = TextFont.Clone();
            themeRecord.MouseOverLink.ColorPair.Fg = MouseOverLinkFgColor;
            themeRecord.MouseOverLink.ColorPair.Bg = MouseOverLinkBgColor;

            themeRecord.PageTitle.Font = PageTitleFont.Clone();
            themeRecord.PageTitle.ColorPair.Fg = PageTitleFgColor;
            themeRecord.PageTitle.ColorPair.Bg = PageTitleBgColor;

            themeRecord.Heading1.Font = Heading1Font.Clone();
            themeRecord.Heading1.ColorPair.Fg = Heading1FgColor;
            themeRecord.Heading1.ColorPair.Bg = Heading1BgColor;

            themeRecord.Heading2.Font = Heading2Font.Clone();
            themeRecord.Heading2.ColorPair.Fg = Heading2FgColor;
            themeRecord.Heading2.ColorPair.Bg = Heading2BgColor;

            // All table styles use the normal text font. Odd and even rows also take the normal
            // text foreground, so only their backgrounds can differ: a black normal foreground
            // gives black text on every row, whatever the row colours are.
            themeRecord.TableHeader.Font = TextFont.Clone();
            themeRecord.TableHeader.ColorPair.Fg = TblHeaderFgColor;
            themeRecord.TableHeader.ColorPair.Bg = TblHeaderBgColor;

            themeRecord.TableOddRows.Font = TextFont.Clone();
            themeRecord.TableOddRows.ColorPair.Fg = TextFgColor;
            themeRecord.TableOddRows.ColorPair.Bg = OddRowBgColor;

            themeRecord.TableEvenRows.Font = TextFont.Clone();
            themeRecord.TableEvenRows.ColorPair.Fg = TextFgColor;
            themeRecord.TableEvenRows.ColorPair.Bg = EvenRowBgColor;

            themeRecord.ShowScrollbars = ShowScrollbars;
            themeRecord.FlashOnUpdate  = FlashOnUpdate;
        }

        /// <summary>
        /// Clone the structure
        /// </summary>
        public SFpDisplaySettingsDialogData Clone()
        {
            // Fields are copied one by one so that each font goes through FpFontRecord.Clone
            // instead of being assigned the way plain struct copying would. A new field must be
            // added here as well as in Import and Export.
            SFpDisplaySettingsDialogData clone = new SFpDisplaySettingsDialogData();
            clone.Name = this.Name;
            clone.PlainTextFont = this.PlainTextFont.Clone();
            clone.PlainTextFgColor = this.PlainTextFgColor;
            clone.PlainTextBgColor = this.PlainTextBgColor;
            clone.TextFont = this.TextFont.Clone();
            clone.TextFgColor = this.TextFgColor;
            clone.TextBgColor = this.TextBgColor;
            clone.LinkFgColor = this.LinkFgColor;
            clone.LinkBgColor = this.LinkBgColor;
            clone.MouseOverLinkFgColor = this.MouseOverLinkFgColor;
            clone.MouseOverLinkBgColor = this.MouseOverLinkBgColor;
            clone.PageTitleFont = this.PageTitleFont.Clone();
            clone.PageTitleFgColor = this.PageTitleFgColor;
            clone.PageTitleBgColor = this.PageTitleBgColor;
            clone.Heading1Font = this.Heading1Font.Clone();
            clone.Heading1FgColor = this.Heading1FgColor;
            clone.Heading1BgColor = this.Heading1BgColor;
            clone.Heading2Font = this.Heading2Font.Clone();
            clone.Heading2FgColor = this.Heading2FgColor;
            clone.Heading2BgColor = this.Heading2BgColor;
            clone.TblHeaderFgColor = this.TblHeaderFgColor;
            clone.TblHeaderBgColor = this.TblHeaderBgColor;
            clone.OddRowBgColor = this.OddRowBgColor;
            clone.EvenRowBgColor = this.EvenRowBgColor;
            clone.ShowScrollbars = this.ShowScrollbars;
            clone.FlashOnUpdate = this.FlashOnUpdate;
            return clone;
        }
    }

}
