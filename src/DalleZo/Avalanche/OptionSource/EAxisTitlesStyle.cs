namespace DalleZo.Avalanche.OptionSource
{
	/// <summary>
	/// How the axes of a chart are titled: a title with a footer, value labels only, no titles,
	/// titles, or full titles. The first three are in the order of the settings dialog's list, whose
	/// index is cast to this type.
	/// </summary>
	public enum EAxisTitlesStyle
	{
		TitleFooter,
		Labels,
		Hide,
		Titles,
		FullTitles
	}
}
