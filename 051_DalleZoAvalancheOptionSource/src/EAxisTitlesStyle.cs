namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// How the axes of a chart are titled: no titles, value labels only, titles, full titles, or a title with a footer.
	/// </summary>
	public enum EAxisTitlesStyle
	{
		Hide,
		Labels,
		Titles,
		FullTitles,
		TitleFooter
	}
}
