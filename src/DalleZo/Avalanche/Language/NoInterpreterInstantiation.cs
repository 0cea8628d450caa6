namespace DalleZo.Avalanche.Language
{
	/// <summary>
	/// Marks a type that an expression given to the ExpressionInterpreter may not create with
	/// "new".
	/// </summary>
	public interface NoInterpreterInstantiation
	{
	}
}
