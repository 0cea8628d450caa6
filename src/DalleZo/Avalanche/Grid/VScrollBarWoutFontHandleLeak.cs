/*
 * Horizontal and vertical scroll bars whose OnFontChanged skips the base ScrollBar handling and
 * only copies the parent's font height into FontHeight. Each also shadows Value with a plain
 * pass-through to the base property.
 */
using System;
using System.Windows.Forms;

namespace DalleZo.Avalanche.Grid
{
// Leaking Font handles subclass:
internal class HScrollBarWoutFontHandleLeak : HScrollBar
{
    protected override void OnFontChanged(EventArgs e)
    {
        FontHeight = Parent.Font.Height;
    }

    new public Int32 Value
    {
        get
        {
            return base.Value;
        }
        set
        {
            base.Value = value;
        }
    }
}

// Leaking Font handles subclass:
internal class VScrollBarWoutFontHandleLeak : VScrollBar
{
    protected override void OnFontChanged(EventArgs e)
    {
        FontHeight = Parent.Font.Height;
    }

    new public Int32 Value
    {
        get
        {
            return base.Value;
        }
        set
        {
            base.Value = value;
        }
    }
}
}
