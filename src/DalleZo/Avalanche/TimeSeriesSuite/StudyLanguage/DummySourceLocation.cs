/*
 * A serializable SourceLocation that adds no data and is built with no arguments.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage
{
  [Serializable]
	public class DummySourceLocation : SourceLocation
	{
		public DummySourceLocation () {}
	}
}
