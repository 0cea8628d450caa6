using System;
using System.Windows.Forms;
using System.Drawing;

namespace DalleZo.Windows.Forms.Utility
{
    /// <summary>
    /// Менеджер контекстного меню, который управляет жизнью только одного контекстного меню.
    /// "Одноразовое" контекстное меню.
    /// </summary>
    public class OneTimeContextMenuManager
    {
        /// <summary>
        /// Сохраняется только одно активное контекстное меню. При вызове Show,
        /// если текущее контекстное меню еще не было уничтожено, оно уничтожается.
        /// В этот момент меняется значение ourLastContextMenu.
        /// </summary>
        private static ContextMenu ourLastContextMenu;

        /// <summary>
        /// Отобразить контекстное меню.
        /// </summary>
        /// <param name="menu"></param>
        /// <param name="control"></param>
        /// <param name="controlPosition"></param>
        public static void Show(ContextMenu menu, Control control, Point controlPosition)
        {
            // Whatever menu was shown before is disposed, even when the new menu is null or is the
            // same menu.
            if (ourLastContextMenu != null)
                ourLastContextMenu.Dispose();

            if (menu != null) {
                ourLastContextMenu = menu;
                // The Disposed handler clears the static slot when the menu is disposed by anyone,
                // so a menu that has already been disposed is never disposed again.
                ourLastContextMenu.Disposed += new EventHandler(ourLastContextMenu_Disposed);
                ourLastContextMenu.Show(control, controlPosition);
            }
        }

        private static void ourLastContextMenu_Disposed(object sender, EventArgs e)
        {
            ourLastContextMenu = null;
        }
    }
}
