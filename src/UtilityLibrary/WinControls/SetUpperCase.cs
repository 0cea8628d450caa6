/*
 * An internal class with only an empty constructor and no state.
 */
using System.Windows.Forms;


namespace UtilityLibrary.WinControls
{
    class SetUpperCase
    {
        public SetUpperCase()
        {


        }

    }
}
