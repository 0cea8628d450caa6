namespace DalleZo.Avalanche.Authentication
{
	/// <summary>
	/// The outcome of a sign-in. The first values are the status codes the servers send (the
	/// market data server sends them as one byte); the last ones describe failures to reach a
	/// server at all.
	/// </summary>
	public enum AuthenticationResult
	{
		SUCCESSFUL = 0,
		/// <summary>
		/// The user name and the password do not match.
		/// </summary>
		USERNAME_PASSWORD_MISMATCH = 1,
		/// <summary>
		/// The account may not sign in.
		/// </summary>
		NOT_AUTHORIZED = 2,
		/// <summary>
		/// The user is signed in elsewhere; signing in again with force disconnects the other
		/// session.
		/// </summary>
		AlreadyConnected = 3,
		/// <summary>
		/// The user is signed in elsewhere and that session cannot be forced off.
		/// </summary>
		AlreadyConnectedNoForceAvailable = 4,
		MustUpgrade = 5,
		BadUsername = 6,
		BadUsernameOrPassword = 7,
		ServerBusy = 8,
		InternalError = 9,
		MDSDown = 10,

		CommError = 100,
		ServerNotFound = 101,
		ServerPortClosed = 102,
		ServerNotAvailable = 103,
		ProxyError = 104
	}
}
