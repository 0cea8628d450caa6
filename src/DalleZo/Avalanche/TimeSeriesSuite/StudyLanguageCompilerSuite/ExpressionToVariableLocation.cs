using System.Collections;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
  /// <summary>
  /// Maps expressions to their locations. The variables of a study
  /// are initialized prior to run-time, so for a given expression
  /// it's possible to determine where that variable can be found.
  /// </summary>
  public class ExpressionToVariableLocation {
    public VariableLocation this[Expression key] {
      get {
        object retVal = myMap[key];
        // An unmapped expression yields the default VariableLocation rather than throwing. Callers
        // test its Value for null.
        if (retVal == null)
          return default(VariableLocation);
        return (VariableLocation) retVal;
      }
      set {
        Param.NotNull (key, value);
        myMap [key] = value;
      }
    }

    /// <summary>
    /// A live view of the stored locations, including every field defined during extraction.
    /// </summary>
    public ICollection Locations {
      get {
        return myMap.Values;
      }
    }

    private Hashtable myMap = new Hashtable();
  }
}
