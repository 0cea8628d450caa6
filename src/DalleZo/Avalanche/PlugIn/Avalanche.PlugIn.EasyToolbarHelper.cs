/*
 * Picks the first argument that is non-null and non-empty, else null.
 */
namespace DalleZo.Avalanche.PlugIn {
	class EasyToolbarHelper
	{

		public static string FirstNotEmpty(params string[] vals) {
			foreach (string s in vals) {
				if (s != null && s.Length > 0)
					return s;
			}
			return null;
		}

	}

}
