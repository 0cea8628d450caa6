namespace DalleZo.Avalanche.Expressions
{
	/// <summary>
	/// A macro collection whose change listeners receive it as MacroCollectionExt.
	/// </summary>
	public class MacroCollectionExt : MacroCollection
	{
	}
}
