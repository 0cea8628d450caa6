using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	/// <summary>
	/// Where a node of the syntax tree comes from in the study source. Each reader records its own
	/// kind of position in a subclass; errors carry it back to the editor.
	/// </summary>
	[Serializable]
	public abstract class SourceLocation
	{
	}
}
