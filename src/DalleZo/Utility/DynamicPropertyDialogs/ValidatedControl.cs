namespace DalleZo.Utility.DynamicPropertyDialogs
{
	/// <summary>
	/// Implemented by dialog controls that can validate their content.
	/// </summary>
	public interface ValidatedControl
	{
		/// <summary>
		/// All three arguments are ref, so the control may rewrite content, fill errorMessage, and
		/// set dontShowError to keep the message hidden while still reporting invalid content.
		/// </summary>
		bool IsControlContentValid(ref string content, ref string errorMessage, ref bool dontShowError);
	}
}
