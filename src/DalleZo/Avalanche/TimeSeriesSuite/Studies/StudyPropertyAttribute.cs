/*
 * Declares an attribute, allowed once per field, that tags the field with a string name.
 */
using System;

namespace DalleZo.Avalanche.TimeSeriesSuite.Studies
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
	public class StudyPropertyAttribute : Attribute
	{
		public readonly string Name;

		public StudyPropertyAttribute(string name)
		{
			Name = name;
		}
	}
}
