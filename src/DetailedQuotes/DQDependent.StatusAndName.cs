/*
 * Declares the callback signatures for reporting a changed ergonomic name, or a status code with
 * its description.
 */
namespace DetailedQuotes
{
	using Avalanche=DalleZo.Avalanche;
	
	#region Delegates
	public delegate void NameChangedDelegate(Avalanche.ErgonomicName ename);
	public delegate void StatusChangedDelegate(Avalanche.StatusCode status, string description);

	#endregion Delegates
}
