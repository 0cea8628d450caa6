using System.Collections;
using DalleZo.Avalanche.TimeSeriesSuite.StudyLanguage;
using DalleZo.Utility;

namespace DalleZo.Avalanche.TimeSeriesSuite.StudyLanguageCompilerSuite {
  /// <summary>
  /// Expression type map. Maps Expression objects to their 
  /// types. Since some primitive "constants", such as bool or
  /// int, don't have a matching Type object as a static Type
  /// member, the map queries the class name of the expression when
  /// it hits a miss, and tries to resolve the type by reference
  /// to constants. A class of Constant or Enum is missing the
  /// enum name, since the same class is used to respresent all
  /// enums, hence the enumFinder is used to supply the missing
  /// type when an enum constant is the key into the map.
  /// </summary>
  public class ExpressionTypeMap {
    private EnumFinder myEnumFinder;

    private Hashtable myMap = new Hashtable();

    public ExpressionTypeMap(EnumFinder enumFinder) {
      myEnumFinder = enumFinder;
    }

    /// <summary>
    /// Returns null for an expression that has no entry and is not one of the constant kinds below.
    /// Callers must treat null as "unknown type".
    /// </summary>
    public System.Type this[Expression key] {
      get {
        // An entry stored explicitly overrides the defaults inferred from the expression's class.
        System.Type retVal = (System.Type) myMap[key];
        if (retVal != null)
          return retVal;
        if (key is ConstantBool)
          return typeof(bool);
        if (key is ConstantInteger)
          return typeof(int);
        if (key is ConstantDouble)
          return typeof(double);
        if (key is IntToDouble)
          return typeof(double);
        if (key is LogicExpression)
          return typeof(bool);
        // All enum constants share one class, so the concrete enum type comes from its name. An
        // unknown name throws instead of returning null.
        if (key is ConstantEnum) {
          ConstantEnum enu = (ConstantEnum) key;
          return myEnumFinder.Find(enu.EnumName, new DummySourceLocation());
        }
        return null;
      }
      set {
        // A null key or value is rejected, so a stored null never hides the fallback rules.
        Param.NotNull (key, value);
        myMap [key] = value;
      }
    }
  }
}
