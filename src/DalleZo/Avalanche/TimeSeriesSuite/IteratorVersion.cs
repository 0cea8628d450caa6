using System;

namespace DalleZo.Avalanche.TimeSeriesSuite
{
	/// <summary>
	/// A counter shared by a series and its iterators. The series increments it whenever its
	/// bars change; an iterator that remembered an older Version is no longer valid.
	/// </summary>
	[Serializable]
	public class IteratorVersion
	{
		private int myVersion;

		public int Version
		{
			get { return myVersion; }
		}

		public int GetIteratorVersion()
		{
			return myVersion;
		}

		public void IncrementVersion()
		{
			myVersion++;
		}
	}
}
