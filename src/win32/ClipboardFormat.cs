namespace win32
{
	/// <summary>
	/// Standard clipboard format ids used in DDE transactions.
	/// </summary>
	public enum ClipboardFormat : uint
	{
		CF_TEXT = 1
	}
}
