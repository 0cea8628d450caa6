/*
 * Exception for expression errors that keeps the InputPosition where the problem was found,
 * readable afterwards through the property.
 */
using System;

namespace DalleZo.Avalanche.Expressions
{
	public class ExpressionException : Exception
	{
		private InputPosition myInputPosition;

		public ExpressionException(string text, InputPosition pos) : base(text)
		{
			myInputPosition = pos;
		}

		public InputPosition InputPosition
		{get{return myInputPosition;}}
	}
}
