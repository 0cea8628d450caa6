namespace DalleZo.Avalanche.BooleanExpressions
{
	/// <summary>
	/// Raised by a BooleanDataSource with its newly computed value.
	/// </summary>
	public delegate void BooleanValueUpdatedDelegate(bool newValue);
}
