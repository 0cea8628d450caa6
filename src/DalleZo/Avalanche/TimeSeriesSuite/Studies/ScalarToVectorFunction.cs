using System.Collections;
using System.Reflection;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// The base gets zero inputs and outputs; the input functions are found instead by reflection
	/// over the subclass's fields.
	/// </summary>
	public abstract class ScalarToVectorFunction : VectorFunction
	{
		/// <summary>
		/// zero count of inputs and outputs passed to the parent class, scalar to vector function takes no inputs and returns no vector outputs
		/// it returns a single value
		/// </summary>
		public ScalarToVectorFunction() : base(0,0)
		{ 
			// This runs in the base constructor, before any subclass constructor body, so it only
			// sees fields assigned by field initializers.
			InputFunctions = ConstructInputFunctions();
		}

		public override void SetInputRequirements()
		{
			InputFunctions = ConstructInputFunctions();
			foreach(VectorFunction func in InputFunctions)
			{
				func.RequireHistory(this.ExternalHistory);
			}
		}
		
		private VectorFunction[] ConstructInputFunctions()
		{
			ArrayList fields = new ArrayList();

			FieldInfo[] infos = GetType().GetFields( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

			foreach(FieldInfo fieldInfo in infos)
			{
				if(typeof(VectorFunction).IsAssignableFrom(fieldInfo.FieldType))
				{
					// A field of function type that is still null is added as null, and
					// SetInputRequirements would then fail on it.
					VectorFunction func = (VectorFunction)fieldInfo.GetValue(this);
					fields.Add(func);
				}
			}
			return (VectorFunction[])fields.ToArray(typeof(VectorFunction));
		}
	}
}
