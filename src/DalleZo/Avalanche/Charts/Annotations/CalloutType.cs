using DalleZo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	// this specifies whether the marker callout is
	// placed up (and the mark is down)
	// or down
	/// </summary>
	public enum CalloutType
	{
		/// <summary>
		/// callout up
		/// </summary>
		Up,
		/// <summary>
		/// callout down
		/// </summary>
		Down,
		/// <summary>
		/// simple marker
		/// </summary>
		Plain
	}
}
