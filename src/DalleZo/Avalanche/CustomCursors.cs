/*
 * Cursors are created once, when the class is first used, and shared by every caller through these
 * static fields, so code should assign them to controls rather than dispose them.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche {
	// use this class to load custom cursors from resource file
	public class CustomCursors {

		/// <summary>
		/// The Type argument selects the assembly and namespace in which each named .cur resource
		/// is looked up.
		/// </summary>
		public static readonly Cursor MoveHand = new Cursor(typeof (CustomCursors), "Hand.cur");
		public static readonly Cursor MoveHandGrabbing = new Cursor(typeof (CustomCursors), "GrabHand.cur");
		public static readonly Cursor MoveHandWithArrow = new Cursor(typeof (CustomCursors), "HandArrow.cur");
		public static readonly Cursor FourDirectionsArrow = new Cursor(typeof (CustomCursors), "FourDirectonsArrow.cur");
		public static readonly Cursor HorizontalTwoDirectionsArrow = new Cursor(typeof (CustomCursors), "HorizontalTwoDirectionsArrow.cur");
		public static readonly Cursor VerticalTwoDirectionsArrow = new Cursor(typeof (CustomCursors), "VerticalTwoDirectionsArrow.cur");
		public static readonly Cursor NoMovementArrow = new Cursor(typeof (CustomCursors), "NoMovementArrow.cur");
	}
}
