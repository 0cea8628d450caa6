namespace DalleZo.Avalanche.StripCalculator
{
	/// <summary>
	/// How far FormHierarchyUtility climbs from a form when collecting forms: ParentOnly takes the
	/// forms of the parent environment, the workspace.
	/// </summary>
	public enum NavigationHierarchyType
	{
		ParentOnly = 1
	}
}
