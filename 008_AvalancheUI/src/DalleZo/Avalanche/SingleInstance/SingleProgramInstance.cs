using System;
using System.Threading;

namespace DalleZo.Avalanche.SingleInstance
{
	/// <summary>
	/// Tells the first running instance of the program from later ones by a named mutex that the
	/// first instance owns until it is disposed.
	/// </summary>
	public class SingleProgramInstance : IDisposable
	{
		private Mutex myMutex;
		private bool myIsSingleInstance;

		public SingleProgramInstance(string identifier)
		{
			myMutex = new Mutex(true, identifier, out myIsSingleInstance);
		}

		/// <summary>
		/// True when no other instance held the mutex when this one was created.
		/// </summary>
		public bool IsSingleInstance
		{
			get { return myIsSingleInstance; }
		}

		public void Dispose()
		{
			if (myMutex != null)
			{
				if (myIsSingleInstance)
				{
					myMutex.ReleaseMutex();
				}
				myMutex.Close();
				myMutex = null;
			}
		}
	}
}
