/*
 * A QuantumNotifier for the check command: it prefixes each message with "jmaf?check&" and a fixed
 * ID, expects that same ID back and accepts only protocol 9 replies.
 */
using System.Windows.Forms;

using DalleZo.Utility;

namespace DalleZo.Avalanche.QuantumKitSuite
{
	class ConnectionChecker : QuantumNotifier
	{
		public ConnectionChecker(QuantumKit session)
		{
			Param.NotNull(session);
			myKit = session;
		}

		protected override string CreateInitialCommand()
		{
			return "jmaf?check&" + myID;
		}

        protected override string CreateIDString()
        {
            return myID;
        }
		
		protected override QuantumKit GetSession()
		{
			return myKit;
		}
		protected override int GetProtocol()
		{
			return 9;
		}

		QuantumKit myKit;
		string myID = "123";
	}
}
