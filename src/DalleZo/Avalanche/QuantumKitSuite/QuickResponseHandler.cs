using System;
using System.IO;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// QuickResponseHandler is, by analogy to QuickRequester, an encapsulation
	/// for a delegate that will process the answer afterwards.
	/// </summary>
	class QuickResponseHandler
	{
		ResponseHandlerDelegate myFunction;
		QuantumKit myKit;
		ResponseErrorDelegate myErrorFunction;

		/// <summary>
		/// Create an instance of QuickResponseHandler from a BinaryReader
		/// delegate.
		/// </summary>
		/// <param name="function"> the delegate </param>
		public QuickResponseHandler(ResponseHandlerDelegate function)
		{
			myFunction = function;
		}

		/// <summary>
		/// The error delegate is required for Execute to report failures. The single-argument
		/// constructor leaves it null.
		/// </summary>
		public QuickResponseHandler(ResponseHandlerDelegate function, ResponseErrorDelegate errorFunction, QuantumKit kit)
		{
			myFunction = function;
			myErrorFunction = errorFunction;
			myKit = kit;
		}

		/// <summary>
		/// Executes a QuickResponseHandler object. This is sinimon to calling a delegate for
		/// a certain input ptream.
		/// </summary>
		/// <param name="inStream"> the BinaryReader object for the input </param>
		public void Execute(BinaryReader inStream)
		{
			try
			{
				// Any exception during parsing, including a truncated stream, goes to the error
				// delegate, when one is set, instead of the caller.
				myFunction(inStream);
			}
			catch (Exception e)
			{
				if (myErrorFunction == null)
					throw;
				myErrorFunction(e);
			}
		}
	}
}
