using System;
using System.Collections;
using System.Xml;
using DalleZo.Avalanche.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts
{
  /// <summary>
  /// An abstract base class of all generation settings classes.
  /// </summary>
  [Serializable]
  public abstract class GenerationSettingsBase : GenerationSettings, Saveable
  {
    /// <summary>
    /// Holds the expressions as strings; Expressions casts every element to string.
    /// </summary>
    protected ArrayList myExpressions;

    /// <summary>
    /// Initializes a new instance of the GenerationSettingsBase class.
    /// </summary>
    protected GenerationSettingsBase()
    {
      myExpressions = new ArrayList();
    }

    /// <summary>
    /// Initializes a new instance of the GenerationSettingsBase class from the XML reader.
    /// </summary>
    /// <param name="reader">The Xml reader.</param>
    protected GenerationSettingsBase(XmlReader reader)
    {
      myExpressions = new ArrayList();
    }

    /// <summary>
    /// Gets the expressions defined in this generation setting.
    /// </summary>
    /// <value>The expressions defined in this generation setting.</value>
    public string[] Expressions
    {
      // Copies the list into a new string array, so callers cannot change the settings through the
      // result. Any element that is not a string makes ToArray throw an InvalidCastException.
      get { return (string[])myExpressions.ToArray(typeof(string)); }
    }

    /// <summary>
    /// Returns true if this generation setting generates all layers.
    /// </summary>
    /// <returns>True if this generation setting generates all layers.</returns>
    public bool IsEmpty()
    {
      // An empty list means every layer is generated, not none.
      return myExpressions.Count == 0;
    }

    /// <summary>
    /// Determines whether this setting produces a layer containing a given expression as shortname.
    /// </summary>
    /// <param name="expression">The expression that should be used as shortname of the layer.</param>
    /// <returns>True if this setting produces a layer containing a given expression as shortname.</returns>
    public virtual bool IsGenerated(string expression)
    {
      // ArrayList.Contains compares with string equality, which is case-sensitive and ordinal. A
      // null expression matches only a null element.
      return myExpressions.Contains(expression);
    }

    /// <summary>
    /// Determines whether this setting produces a given layer object.
    /// </summary>
    /// <param name="expression">The expression.</param>
    /// <param name="layerObject">The layer object.</param>
    /// <returns>True if this setting produces a given layer object.</returns>
    public bool IsGenerated(string expression, LayerObject layerObject)
    {
      // Matches only when the expression is the layer's short name with a leading "=", e.g. short
      // name "Vol" matches "=Vol" but not "Vol". The expression list is not consulted here.
      return "=" + layerObject.GetShortName() == expression;
    }

    /// <summary>
    /// Determines whether this setting produces a given layer object.
    /// </summary>
    /// <param name="layerObject">The LayerObject.</param>
    /// <returns>True if this setting produces a given layer object.</returns>
    public abstract bool IsGenerated(LayerObject layerObject);

    /// <summary>
    /// Saves this setting using the provided XmlWriter. Returns true if succesful, false otherwise.
    /// </summary>
    /// <param name="writer">Writer to save to.</param>
    /// <param name="sharedObjects">Associates shared objects with an Id.</param>
    /// <param name="pathManager">Used to register objects path in an undoable operation.</param>
    public abstract void Save(XmlWriter writer, ObjectToIdMap sharedObjects, ObjectPathManager pathManager);

    /// <summary>
    /// Returns a copy of this GenerationSettingsBase.
    /// </summary>
    /// <returns>A copy of this GenerationSettingsBase.</returns>
    public abstract GenerationSettings Copy();

    /// <summary>
    /// Removes this setting from the LayerObject (sets the corresponding viewstyle to false).
    /// </summary>
    /// <param name="layerObject">The LayerObject corresponding to this GenerationSettings.</param>
    public abstract void Remove(LayerObject layerObject);

    /// <summary>
    /// Removes the provided expression.
    /// </summary>
    /// <param name="expression">The expression to remove.</param>
    public virtual void Remove(string expression)
    {
      // Removes only the first equal entry, so a duplicate stays listed and still counts for
      // IsGenerated. Removing an expression that is not present does nothing. Removing the last
      // one makes IsEmpty true, which means all layers are generated.
      myExpressions.Remove(expression);
    }

    /// <summary>
    /// The name of the generation setting.
    /// </summary>
    /// <value>The name of the generation setting.</value>
    public abstract string Name { get; }

    /// <summary>
    /// A description of the generation setting.
    /// </summary>
    /// /// <value> The description of the generation setting </value>
    public abstract string Description { get; }
  }
}
