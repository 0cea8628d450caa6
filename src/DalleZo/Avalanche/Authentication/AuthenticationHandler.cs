using DalleZo.Utility;

namespace DalleZo.Avalanche.Authentication
{
	/// <summary>
	/// Signs the user in against an entitlement server and fetches what the subscription holds.
	/// EnablementsHandler runs it through AuthenticateAsync and reads the enablements once the
	/// callback reports success.
	/// </summary>
	public interface AuthenticationHandler
	{
		/// <summary>
		/// Signs in on a worker thread; callBack gets the outcome on the UI thread.
		/// </summary>
		void AuthenticateAsync(VoidFunctionBool callBack, bool fetchEnablements, bool forceLogin, bool systemCleanupOnError);

		/// <summary>
		/// Stops a sign-in started by AuthenticateAsync.
		/// </summary>
		void AbortAsync();

		AuthenticationResult AuthenticationResult { get; }

		/// <summary>
		/// True when the server refused the user name or the password.
		/// </summary>
		bool BadCredentials { get; }

		string LastExceptionMessage { get; }

		/// <summary>
		/// How far the sign-in got, shown with an unexpected error.
		/// </summary>
		int AuthStage { get; }

		/// <summary>
		/// False for a category the subscription does not hold.
		/// </summary>
		bool GetBoolEnablementFor(EnablementsCategories ec);

		/// <summary>
		/// 0 for a category the subscription does not hold.
		/// </summary>
		int GetIntEnablementFor(EnablementsCategories ec);

		PlattsCat[] GetPlattsCategories();

		/// <summary>
		/// The product codes the user is enabled for, in upper case; null when the handler does
		/// not provide them.
		/// </summary>
		string[] GetEnabledCodes();
	}
}
