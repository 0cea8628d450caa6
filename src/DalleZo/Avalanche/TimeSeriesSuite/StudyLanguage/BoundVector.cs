namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
	/// <summary>
	/// Compile-time type of a vector expression bound to a point in time, such as close # (n) or a
	/// vector parameter of a scalar function. It only marks expressions in the type map; the
	/// generated code holds such values as Studies.VectorFunction (see BoundVectorTypeTranslator).
	/// </summary>
	public sealed class BoundVector
	{
		private BoundVector()
		{
		}
	}
}
