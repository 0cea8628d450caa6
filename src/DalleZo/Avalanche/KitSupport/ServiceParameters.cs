using System;

namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// The parameters of one server a kit talks to: its address and port, and the credentials
	/// to sign in with.
	/// </summary>
	[Serializable]
	public class ServiceParameters : SimpleKitParameters
	{
		public ServiceParameters(string serverAddress, int serverPort, string username, string password)
			: base(username, password)
		{
			ServerAddress = serverAddress;
			ServerPort = serverPort;
		}

		public string ServerAddress;
		public int ServerPort;

		public override object Clone()
		{
			return new ServiceParameters(ServerAddress, ServerPort, Username, Password);
		}
	}
}
