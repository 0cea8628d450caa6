/*
 * Declares callback delegate signatures and a value struct that bundles one row's editing flags,
 * an action title, an initial context string and a font.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using DalleZo.Utility;
using DalleZo.Windows.Forms.Utility;
using DalleZo.Avalanche.ExpressionFunctions;

namespace DalleZo.Avalanche.OptionSource
{
  using Font = System.Drawing.Font;

  #region Callback delegates
  public delegate void VoidFunctionString ( String s );
  public delegate void VoidFunctionType ( Type type );
  public delegate String StringCallbackDelegate ( );
  public delegate void SelectionChanged ( object before, object after );
  public delegate MenuItem[] ViewSymbolMenuItems ( String sym );
  #endregion

  #region SOSViewSetRowEditInfo
  /// <summary>
  /// Because this is a struct, assigning it copies every field, and a default instance has both
  /// flags false while its strings and font are null.
  /// </summary>
  public struct SOSRowEditInfo
  {
    public bool isEditable;
    public bool isUpdatable;
    public String editActionTitle;
    public String initEditCtx;
    public Font editFont;
  }
  #endregion
}
