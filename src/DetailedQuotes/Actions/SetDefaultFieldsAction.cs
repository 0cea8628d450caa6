#region Using directives

using System;
using System.Linq;
using DalleZo.Utility.Undo;
using DalleZo.Utility;

#endregion

namespace DetailedQuotes.Actions
{
  /// <summary>
  /// Undo action that replaces the template's default instrument fields with the fields added to
  /// the data source.
  /// </summary>
  [Serializable]
  public class SetDefaultFieldsAction : UserAction, UndoAction
  {
    [SerializeReferenceOnly]
    DetailedQuotesDataSource dataSource;
    int[] oldFieldIndices;
    string[] oldFieldNames;
    int[] newFieldIndices;
    string[] newFieldNames;

    public SetDefaultFieldsAction(DetailedQuotesDataSource dataSource)
    {
      this.dataSource = dataSource;
      // With a null data source the arrays stay null; both perform methods check dataSource first,
      // so they never touch them.
      if (dataSource != null)
        {
        // ElementAt is called per index, so each copy walks AddedFields again; the count is taken
        // once here and the loop assumes the sequence does not change.
        int newFieldsCount =  dataSource.AddedFields.Count();
        //////- make new lists
        newFieldIndices = new int[newFieldsCount];
        newFieldNames = new string[newFieldsCount];
        oldFieldIndices = new int[DetailedQuotesTemplate.InstrumentFields.Default.Count];
        oldFieldNames = new string[DetailedQuotesTemplate.InstrumentFields.Default.Count];
        //////- copy existing field and new fields to array
        for (int i = 0; i < newFieldsCount; i++)
        {
          newFieldIndices[i] = dataSource.AddedFields.ElementAt(i).Index;
          newFieldNames[i] = dataSource.AddedFields.ElementAt(i).RecordName;
        }

        // Both snapshots are taken at construction, so redo and undo always replay these arrays,
        // not the live collection.
        int j = 0;
        foreach (var pair in DetailedQuotesTemplate.InstrumentFields.Default)
        {
          oldFieldIndices[j] = pair.Key ;
          oldFieldNames[j++] = pair.Value;
        }
      }

    }

    #region UndoAction Members
    
    public string GetActionName()
    {
      return "Set Default Fields";
    }

    /// <summary>
    /// Redos user action
    /// </summary>
    /// <returns>returns new undo action</returns>
    public DalleZo.Utility.Undo.UndoAction PerformUserAction()
    {
      // Replaces the whole default collection; Add takes index and name pairs in the order they
      // were captured.
      if (dataSource != null)
      {
        //////- clear the collection
        DetailedQuotesTemplate.InstrumentFields.Default.Clear();

        //////- add new fields to the start of array
        for (int i = 0; i < newFieldNames.Length; i++)
        {
          DetailedQuotesTemplate.InstrumentFields.Default.Add(newFieldIndices[i], newFieldNames[i]);
        }
      }

      return this;
    }

    #endregion



    /// <summary>
    /// Undo user action
    /// </summary>
    /// <returns>returns new user action</returns>
    public DalleZo.Utility.Undo.UserAction PerformUndoAction()
    {
      // Restores the defaults as they were when the action was built.
      if (dataSource != null)
      {
        //////- clear the collection
        DetailedQuotesTemplate.InstrumentFields.Default.Clear();

        //////- add back the old fields to the list
        for (int i = 0; i < oldFieldNames.Length; i++)
        {
          DetailedQuotesTemplate.InstrumentFields.Default.Add(oldFieldIndices[i], oldFieldNames[i]);
        }
      }

      return this;
    }
  }
}
