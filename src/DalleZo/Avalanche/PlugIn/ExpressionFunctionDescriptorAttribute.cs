using System;

namespace DalleZo.Avalanche.PlugIn
{
	/// <summary>
	/// Names, for a plug-in assembly, the file that describes the expression functions it adds.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public class ExpressionFunctionDescriptorAttribute : Attribute
	{
		private readonly string myFileName;

		public ExpressionFunctionDescriptorAttribute(string fileName)
		{
			myFileName = fileName;
		}

		public string FileName
		{get{return myFileName;}}
	}
}
