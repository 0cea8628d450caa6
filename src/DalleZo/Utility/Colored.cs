namespace DalleZo.Utility
{
	using System.Drawing;

	/// <summary>
	/// Implemented by objects that have a color.
	/// </summary>
	public interface Colored
	{
		Color Color
		{
			get; set;
		}

		/// <summary>
		/// Tells whether Color is meaningful for this object; check it before relying on Color.
		/// </summary>
		bool IsColored
		{
			get;
		}

		/// <summary>
		/// Handlers receive the new color as an argument, so they need not read Color back.
		/// </summary>
		event ColoredChanged ColoredChanged;
	}

	/// <summary>
	/// Fired when the color of a Colored object changes.
	/// </summary>
	public delegate void ColoredChanged(Colored colored, Color newColor);

	/// <summary>
	/// Implemented by objects that have an alternate color.
	/// </summary>
	public interface AlternateColored
	{
		Color AlternateColor
		{
			get; set;
		}

		bool IsAlternateColored
		{
			get;
		}

		/// <summary>
		/// Handlers receive the new alternate color as an argument, so they need not read
		/// AlternateColor back.
		/// </summary>
		event AlternateColoredChanged AlternateColoredChanged;
	}

	/// <summary>
	/// Fired when the alternate color of an AlternateColored object changes.
	/// </summary>
	public delegate void AlternateColoredChanged(AlternateColored colored, Color newColor);

	/// <summary>
	/// Implemented by objects that hold a Colored object.
	/// </summary>
	public interface WithColored
	{
		Colored Colored
		{
			get;
		}
	}
}
