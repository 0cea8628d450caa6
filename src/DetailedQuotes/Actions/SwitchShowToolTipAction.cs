/*
 * Makes a change of the form's ShowToolTip flag undoable. The constructor stores the requested
 * value along with the form's current one. PerformUserAction writes the requested value and
 * PerformUndoAction writes the stored one, each returning this same instance.
 */
#region Using directives

using System;
using DalleZo.Utility.Undo;
using DalleZo.Utility;

#endregion

namespace DetailedQuotes.Actions
{
  [Serializable]
  public class SwitchShowToolTipAction : UserAction, UndoAction
  {
    bool newValue;
    bool oldValue;

    [SerializeReferenceOnly]
    DetailedQuotesForm myDetailedQuotesForm;

    public SwitchShowToolTipAction(DetailedQuotesForm form, bool newValue)
    {
      myDetailedQuotesForm = form;
      this.newValue = newValue;
      // The value restored on undo is the ShowToolTip setting at construction.
      oldValue = form.ShowToolTip;
    }

    #region UndoAction Members

    public string GetActionName()
    {
      return "Switch Show ToolTip";
    }

    public DalleZo.Utility.Undo.UndoAction PerformUserAction()
    {
      myDetailedQuotesForm.ShowToolTip = newValue;
      return this;
    }

    public DalleZo.Utility.Undo.UserAction PerformUndoAction()
    {
      myDetailedQuotesForm.ShowToolTip = oldValue;
      return this;
    }

    #endregion
  }
}
