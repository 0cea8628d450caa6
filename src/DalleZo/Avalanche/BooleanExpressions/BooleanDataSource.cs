using DalleZo.Utility;

namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// A live true/false value, such as the result of a condition over quotes. ReadCurrentValue is
	/// meaningful only while IsValid is true; BooleanValueUpdated is raised with each new value.
	/// </summary>
	public interface BooleanDataSource : RefCounted, StatusSource
	{
		bool IsValid();

		bool ReadCurrentValue();

		/// <summary>
		/// The caller owns the returned reference.
		/// </summary>
		ErgonomicName GetErgonomicName();

		event BooleanValueUpdatedDelegate BooleanValueUpdated;
	}
}
