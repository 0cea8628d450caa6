using System.Windows.Forms;

namespace AvalancheResources
{
	/// <summary>
	/// Class provides application-specific cursors from embedded resources. 
	/// System cursors can be accessed by SystemCursors class.
	/// </summary>
	public class AvalancheCursors
	{
		/// <summary>
		/// Caching cursors from embedded resources.
		/// It means that cursor will be loaded once from resources and then use this instance.
		/// </summary>
		private static CursorHolder ourFourDirectionsArrow = new CursorHolder("Cursors.FourDirectionsArrow.cur");
		/// <summary>
		/// Cursor holders are static like the icon holders, so each cursor file is loaded once and
		/// shared by every caller.
		/// </summary>
		private static CursorHolder ourGrabHand = new CursorHolder("Cursors.GrabHand.cur");
		/// <summary>
		/// Resource names are case-sensitive when looked up in the assembly, so the upper-case file
		/// names must match the embedded names exactly.
		/// </summary>
		private static CursorHolder ourHandPoint = new CursorHolder("Cursors.H_POINT.CUR");
		private static CursorHolder ourHandMove = new CursorHolder("Cursors.H_MOVE.CUR");
		private static CursorHolder ourHandMoveVertical = new CursorHolder("Cursors.HandArrow.cur");
		private static CursorHolder ourHand = new CursorHolder("Cursors.Hand.cur");
		private static CursorHolder ourHorizontalTwoDirectionsArrow = new CursorHolder("Cursors.HorizontalTwoDirectionsArrow.cur");
		private static CursorHolder ourZoomIn = new CursorHolder("Cursors.ZoomIn.cur");

		/// <summary>
		/// Gets default cursor.
		/// </summary>
		public static Cursor Default
		{
			// System cursors pass straight through to Cursors so callers can take every cursor
			// from this one class.
			get { return Cursors.Default; }
		}
		/// <summary>
		/// Gets arrow cursor.
		/// </summary>
		public static Cursor Arrow
		{
			get { return Cursors.Arrow; }
		}

		/// <summary>
		/// Gets up arrow cursor.
		/// </summary>
		public static Cursor UpArrow
		{
			get { return Cursors.UpArrow; }
		}

		/// <summary>
		/// Gets application starting cursor.
		/// </summary>
		public static Cursor AppStarting
		{
			get { return Cursors.AppStarting; }
		}

		/// <summary>
		/// Gets waiting cursor.
		/// </summary>
		public static Cursor WaitCursor
		{
			get { return Cursors.WaitCursor; }
		}

		/// <summary>
		/// Gets cross cursor.
		/// </summary>
		public static Cursor Cross
		{
			get { return Cursors.Cross; }
		}

		/// <summary>
		/// Gets edit cursor.
		/// </summary>
		public static Cursor IBeam
		{
			get { return Cursors.IBeam; }
		}

		/// <summary>
		/// Gets help cursor.
		/// </summary>
		public static Cursor Help
		{
			get { return Cursors.Help; }
		}
		
		/// <summary>
		/// Gets vertically resizing cursor.
		/// </summary>
		public static Cursor HSplit
		{
			get { return Cursors.HSplit; }
		}

		/// <summary>
		/// Gets horizontally resizing cursor.
		/// </summary>
		public static Cursor VSplit
		{
			get { return Cursors.VSplit; }
		}

		/// <summary>
		/// Gets point hand cursor.
		/// </summary>
		public static Cursor HandPoint
		{
			// The embedded cursors are shared instances; disposing one breaks it for every later
			// caller.
			get { return ourHandPoint.Cursor; }
		}

		/// <summary>
		/// Gets move hand cursor.
		/// </summary>
		public static Cursor HandMove
		{
			get { return ourHandMove.Cursor; }
		}

		/// <summary>
		/// Gets grab hand cursor.
		/// </summary>
		public static Cursor HandGrab
		{
			get { return ourGrabHand.Cursor; }
		}

		/// <summary>
		/// Gets move hand with vertical arrow cursor.
		/// </summary>
		public static Cursor HandMoveVertical
		{
			get { return ourHandMoveVertical.Cursor; }
		}

		/// <summary>
		/// Gets horizontal two direction arrow cursor.
		/// </summary>
		public static Cursor HorizontalTwoDirectionsArrow
		{
			get { return ourHorizontalTwoDirectionsArrow.Cursor; }
		}

		/// <summary>
		/// Gets four direction arrows cursor.
		/// </summary>
		public static Cursor FourDirectionsArrow
		{
			get { return ourFourDirectionsArrow.Cursor; }
		}

		/// <summary>
		/// Gets the Zoom in cursor
		/// </summary>
		public static Cursor ZoomIn
		{
			get { return ourZoomIn.Cursor; }
		}
	}
}
