/*
 * Shared option-board declarations: callback signatures for popup menus, paging and alphanumeric
 * key presses, enums for display, coloring and high/low states, and a price direction in which
 * Flat is an alias of Zero, so the two compare equal.
 */
using System;
using System.Windows.Forms;
using DalleZo.Windows.Forms;

namespace DalleZo.Avalanche.OptionBoard {
    public delegate MenuItem[] PopupMenuItemsDelegateType();
    public delegate void CtrlPagePressed(Boolean PageUp);
    public delegate void AlNumPressed(Char key);

    public enum EDisplayState : int {
        Inactive, WaitingQueryMessage, ErrorQueryMessage, WaitingUnderlyer, Full
    }
    public enum EColorChange : int {
        None, WholeRow, Symbol, Last
    }
    public enum EHighLowChange : int {
        None, WholeRow, HighLow
    }
    public enum EPrintColor : int {
        Normal, Up, Down, Zero
    }
    public enum PriceDirection { Down, Zero, Up, Flat = Zero }


    public delegate void RowDataChangedType(OBRowDataSource dataSource);

    public interface IOBSystemDnDHandler {
        void OnSystemDragStart(System.EventArgs e);
    }
}
