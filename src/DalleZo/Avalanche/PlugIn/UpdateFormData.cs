namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Data a form sends through AvalancheFormBase.RequestUpdate to every UpdateableForm of the
	/// same template on its page. The workspace keeps the last one per template so that forms
	/// added later can be brought up to date with it.
	/// </summary>
	public interface UpdateFormData
	{
	}
}
