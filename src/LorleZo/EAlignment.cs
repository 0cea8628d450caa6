namespace LorleZo {
	/// <summary>
	/// How items are placed along the toolbar's layout direction.
	/// </summary>
	public enum EAlignment
	{
		Near = 0, //LEFT TOP
		Far, //RIGHT BOTTOM
		Center, //CENTER
		Justify //JUSTIFY CONTROLS
	}
}
