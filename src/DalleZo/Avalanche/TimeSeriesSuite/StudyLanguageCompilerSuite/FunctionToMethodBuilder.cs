/*
 * Associates each parsed Function with the MethodBuilder emitted for it, in a Hashtable keyed by
 * the Function object.
 */
using System.Collections;
using System.Reflection.Emit;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
  /// <summary>
  /// Maps Function objects to their CLR MethodBuilder objects.
  /// </summary>
  public class FunctionToMethodBuilder {
    public MethodBuilder this[Function key] {
      get {
        // A Function with no stored builder yields null rather than throwing.
        return (MethodBuilder) myMap[key];
      }
      set {
        Param.NotNull (key, value);
        myMap [key] = value;
      }
    }
		
    private Hashtable myMap = new Hashtable();
  }
}
