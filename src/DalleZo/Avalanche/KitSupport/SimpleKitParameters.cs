using System;

namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// Kit parameters made of a user name and a password. A null value means "keep the kit's
	/// current one".
	/// </summary>
	[Serializable]
	public class SimpleKitParameters : KitParameters
	{
		public SimpleKitParameters(string username, string password)
		{
			Username = username;
			Password = password;
		}

		public string Username;
		public string Password;

		public virtual object Clone()
		{
			return new SimpleKitParameters(Username, Password);
		}
	}
}
