using System;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.DDE
{
	/// <summary>
	/// Plain stand-in for the provider that publishes live values to spreadsheet real-time-data
	/// (RTD) clients. Publishing goes through the native RTD client library (RtdLib_CLR), which this
	/// platform does not have and which stays out of the build; the provider keeps the kit it was
	/// started with between InitInstance and DeinitInstance, and serves no topics.
	/// </summary>
	public class RtdDataProvider : IDisposable
	{
		private static RtdDataProvider ourInstance = null;

		private Kit myKit;

		public static void InitInstance(Kit kit)
		{
			if (ourInstance == null)
			{
				ourInstance = new RtdDataProvider(kit);
			}
		}

		public static void DeinitInstance()
		{
			if (ourInstance != null)
			{
				ourInstance.Dispose();
				ourInstance = null;
			}
		}

		private RtdDataProvider(Kit kit)
		{
			myKit = kit;
		}

		public void Dispose()
		{
			myKit = null;
		}
	}
}
