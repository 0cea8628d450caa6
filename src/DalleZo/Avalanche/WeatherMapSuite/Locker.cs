/*
 * Holds a Monitor lock on the given object from construction until Dispose, for use in a using
 * block; a null object takes no lock.
 */
using System;
using System.Threading;

namespace DalleZo.Avalanche.WeatherMapSuite
{
	internal class Locker : IDisposable
	{
		private Object myToLock;

		public Locker(Object toLock)
		{
			myToLock = toLock;
			if(myToLock != null)
				Monitor.Enter(myToLock);
		}

		public void Dispose()
		{
			if(myToLock != null)
				Monitor.Exit(myToLock);
		}
	}
}
