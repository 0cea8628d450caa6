using System;

namespace LorleZo {
	/// <summary>
	/// Toolbar used 1 layout manager to set the size of Controls in the same row by this interface
	/// </summary>
	public interface IAlignableLength
	{
		/// <summary>
		/// Current position of this control "parallel" in layout direction (X if horizontal, Y if layout is Vertical)
		/// </summary>
		int Position {get; set;}

		/// <summary>
		/// Length of this control
		/// </summary>
		int Length {get; set;}
		/// <summary>
		/// Minimal Length of this item
		/// </summary>
		int MinimalLength{get;}
		/// <summary>
		/// Optimal Length of this item
		/// </summary>
		int OptimalLength {get;}
		
		/// <summary>
		/// Item co khuynh huong bi limit trong vung cho phep. Neu true, moi khi Item bi layout lai, no se ko Relayout
		/// </summary>
		bool IsLimited {get;}
		/// <summary>
		/// Raised when Position, Length or their limits need a new layout pass.
		/// </summary>
		event EventHandler AlignDefinitionChanged;
	}

}
