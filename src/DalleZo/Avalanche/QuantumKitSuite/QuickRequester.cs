using System.IO;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Instance of QuickRequester represents a single connection-request
	/// sequence. It will be executed sometimes in the future and will not
	/// keep the caller waiting.
	/// </summary>
	class QuickRequester
	{
		/// <summary>
		/// Only a delegate is held, so executing it runs the snapshot's ComposeRequest, or any
		/// other writer, against the connection's stream.
		/// </summary>
		RequesterDelegate myFunction;

		/// <summary>
		/// Create a new instance of QuickRequester out of a delegate.
		/// </summary>
		/// <param name="function">the delegate</param>
		public QuickRequester(RequesterDelegate function)
		{
			myFunction = function;
		}

		/// <summary>
		/// Execute an instance of QuickRequester. This would include
		/// calling a certain function as a delegate with two parameters
		/// - the output stream and the sequence number.
		/// </summary>
		/// <param name="outStream">the output stream</param>
		/// <param name="queryNumber">the query sequence number</param>
		public void Execute(BinaryWriter outStream, int queryNumber)
		{
			// Whatever the delegate throws reaches the caller, because nothing is caught here.
			myFunction(outStream, queryNumber);
		}
	}
}
