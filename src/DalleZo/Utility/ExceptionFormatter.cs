namespace DalleZo.Utility
{
	public abstract class ExceptionFormatter
	{
		public static string Format(System.Exception e)
		{
			// first, select inner exceptions away
			while (e.InnerException != null)
				e = e.InnerException;

			// then make friendly message
			string msg = e.GetType().Name;

			// make a space for every capital letter in camelcased words
			// PnFException becomes "Pn F Exception" - note special rules to handle cases when
			// two capitals follow each other and when two more capitals follow a single one

			for (int i = 1; i < msg.Length-1; ++i)
			{
				// Inserts a space before an upper-case letter followed by lower-case, or one
				// preceded by lower-case; "PnFException" becomes "Pn F Exception". The index is
				// advanced past the inserted space.
				if (
					(char.IsUpper(msg[i]) && char.IsLower(msg[i+1])) // two capitals touch each other and no words are available
					// PnF, F = capital, is preceded by lower-case, but is not the last and follows
					// another upper-case - put space before it and skip our test next time
					|| (char.IsLower(msg[i-1]) && char.IsUpper(msg[i]) )
					)
				{
					msg = msg.Substring(0,i) + " " + msg.Substring(i);
					++i;
				}
			}


			// Removes the trailing " Exception", which is 10 characters, so "Pn F Exception"
			// becomes "Pn F".
			if (msg.EndsWith(" Exception"))
				msg = msg.Substring(0, msg.Length-10);

			if (e.Message!=null)
				return msg+": "+e.Message;
			else
				return msg;
		}
	}
}
