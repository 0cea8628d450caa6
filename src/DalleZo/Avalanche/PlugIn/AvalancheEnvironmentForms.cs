namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// A level of the window hierarchy (one form, a page, all pages) that holds forms. Each level
	/// knows the one above it; the top level has no parent. Forms keep their level in
	/// AvalancheForm.AvalancheEnvironment.
	/// </summary>
	public interface AvalancheEnvironmentForms
	{
		/// <summary>
		/// The enclosing level, or null at the top.
		/// </summary>
		AvalancheEnvironmentForms ParentEnvironment { get; }

		/// <summary>
		/// Name shown to the user, e.g. in "Apply Settings To ..." menus.
		/// </summary>
		string AvalancheEnvironmentName { get; }

		/// <summary>
		/// Every form of this level.
		/// </summary>
		AvalancheForm[] FormSet { get; }

		/// <summary>
		/// The forms of this level that are live now; symbol links only reach these.
		/// </summary>
		AvalancheForm[] ActiveFormSet { get; }
	}
}
