namespace DalleZo.Utility {

	using System;
	using System.Diagnostics;

	public class ExceptionLog {

		#region Temporary: Static Constructor

		static ExceptionLog() {
			ExceptionListeners += new ExceptionListener(DebugOutputExceptionListener);
		}

		#endregion

		#region Public

		public static ExceptionListener ExceptionListeners;

		#endregion

		#region Static Methods

		public static void Log(Exception e) {
			ExceptionListeners(e);
		}

		#endregion

		#region Debugging

		public static void DebugOutputExceptionListener(Exception e) {
#if TRACE
			Trace.WriteLine(Platform.Instance.GetExceptionString(e));
#endif
		}

		#endregion
	}
}
