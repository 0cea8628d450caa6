/*
 * Wraps a field-bound iterator as a study function. Each ComputeNext reads that iterator's current
 * double field, so its value follows wherever the iterator is positioned.
 */
namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{

	public class FieldBoundIteratorValueFunction : ScalarToVectorFunction
	{
		private FieldBoundTimeSeriesIterator myIterator;

		public FieldBoundIteratorValueFunction(FieldBoundTimeSeriesIterator it)
		{
			myIterator = it;
		}

		public override double ComputeNext(bool initial)
		{
			return myIterator.ReadDoubleField();
		}

		public override bool StructuralEquals(object o)
		{
			FieldBoundIteratorValueFunction func = o as FieldBoundIteratorValueFunction;
			return func != null && myIterator == func.myIterator;
		}

		public FieldBoundTimeSeriesIterator Iterator
		{
			get
			{
				return myIterator;
			}
			set
			{
				myIterator=value;
			}
		}

		public void ReplaceInputIterator(TimeSeriesIterator newIterator)
		{
			// Forwards to the wrapped iterator. StudyIterator.ReplaceInputIterator calls this for
			// each such function in its graph.
			myIterator.ReplaceInputIterator(newIterator);
		}
	}
}
