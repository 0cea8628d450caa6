/*
 * Reads a one-byte news server status, in which only the value 1 means up. Run tells the kit only
 * when the server is up, and a down status dispatches nothing.
 */
using System.IO;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	/// <summary>
	/// Summary description for QuantumNewsServerUpOrDownUpdate.
	/// </summary>
    internal class QuantumNewsServerUpOrDownUpdate : AbstractUpdate
	{	
		public QuantumNewsServerUpOrDownUpdate(QuantumKit session)
		{
			mySession = session;
		}
	
		public void Read(BinaryReader input)
		{
			byte statusInInt = input.ReadByte();
			if (statusInInt == 1)
				this.myIsNewsServerUp = true;
			else
				this.myIsNewsServerUp = false;
		}

		public void Run()
		{
			if (this.myIsNewsServerUp)
			{
				mySession.DispatchNewsServerUp();
			}
		}

		private QuantumKit mySession;
		private bool myIsNewsServerUp;
	}
}
