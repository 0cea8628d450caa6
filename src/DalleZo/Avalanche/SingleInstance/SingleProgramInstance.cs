using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DalleZo.Avalanche.SingleInstance
{
	/// <summary>
	/// Tells the first running instance of the program from later ones by a named mutex that the
	/// first instance owns until it is disposed, and by the port of its single-instance channel:
	/// Mono does not share a named mutex between processes, so there a later instance finds the
	/// running one by that port already in use.
	/// </summary>
	public class SingleProgramInstance : IDisposable
	{
		private Mutex myMutex;
		private bool myOwnsMutex;
		private bool myIsSingleInstance;

		public SingleProgramInstance(string identifier, int port)
		{
			myMutex = new Mutex(true, identifier, out myOwnsMutex);
			myIsSingleInstance = myOwnsMutex;
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			try
			{
				listener.Start();
			}
			catch (SocketException)
			{
				myIsSingleInstance = false;
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>
		/// True when no other instance held the mutex or the port when this one was created.
		/// </summary>
		public bool IsSingleInstance
		{
			get { return myIsSingleInstance; }
		}

		public void Dispose()
		{
			if (myMutex != null)
			{
				if (myOwnsMutex)
				{
					myMutex.ReleaseMutex();
				}
				myMutex.Close();
				myMutex = null;
			}
		}
	}
}
