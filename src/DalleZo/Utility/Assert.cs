using System.Diagnostics;

namespace DalleZo.Utility
{
	/// <summary>
	/// Debug-time assertions: unlike Param they don't throw, the code after them handles the
	/// failed case.
	/// </summary>
	public static class Assert
	{
		/// <summary>
		/// Reports a failed condition in debug builds.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Check(bool condition)
		{
			Debug.Assert(condition);
		}

		/// <summary>
		/// Traces a failed condition as information.
		/// </summary>
		public static void Info(bool condition)
		{
			Trace.WriteLineIf(!condition, "Assert.Info: condition not met at " + new StackTrace(1, true));
		}
	}
}
