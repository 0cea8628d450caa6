namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite
{
	/// <summary>
	/// Basic interface for mapping a string name to a Location
	/// This is used to allow users to name things in their 
	/// source code, and be able to reference them later.
	/// </summary>
	public interface IdentifierResolver
	{
	    /// <summary>
	    /// Returns the storage location bound to a name in the current scope.
	    /// </summary>
	    VariableLocation Resolve(string name);
	}
}
