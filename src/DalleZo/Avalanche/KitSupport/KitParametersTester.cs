namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// Checks kit parameters against the kit's servers before they are taken.
	/// </summary>
	public abstract class KitParametersTester
	{
		/// <summary>
		/// Tries the parameters. result tells whether they work, abort whether the user gave up
		/// the test, and message what went wrong.
		/// </summary>
		public abstract void TestParameters(KitParameters kitParameters, out bool result, out bool abort, out string message);
	}
}
