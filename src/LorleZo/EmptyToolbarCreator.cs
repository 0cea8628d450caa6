/*
 * Makes placeholder toolbars flagged as empty, and disposes a released toolbar only when it
 * carries that flag.
 */
namespace LorleZo {
	internal class EmptyToolbarCreator {
		public static Toolbar Create() {
			Toolbar toolbar = new Toolbar();
			toolbar.IsEmpty = true;

			return toolbar;
		}

		public static void Release(Toolbar toolbar) {
			if (toolbar.IsEmpty) {
				toolbar.Dispose();
			}
		}
	}
}
