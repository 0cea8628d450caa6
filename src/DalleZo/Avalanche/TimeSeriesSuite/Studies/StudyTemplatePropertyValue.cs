using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	/// <summary>
	/// Base of the default values a study template property holds (IntValue, DoubleValue,
	/// EnumValue).
	/// </summary>
	[Serializable]
	public abstract class StudyTemplatePropertyValue
	{
	}
}
