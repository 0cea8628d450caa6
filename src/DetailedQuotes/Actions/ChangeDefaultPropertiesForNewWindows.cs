using System;
using DalleZo.Utility.Undo;

namespace DetailedQuotes.Actions
{
	/// <summary>
	/// Makes display settings the ones new detailed quotes windows start with.
	/// </summary>
	[Serializable]
	public class ChangeDefaultPropertiesForNewWindows : UserAction, UndoAction
	{
		private DetailedQuotesProperties myNewProps;
		private DetailedQuotesProperties myOldProps;

		public ChangeDefaultPropertiesForNewWindows(DetailedQuotesProperties newProps)
		{
			myNewProps = newProps.Clone();
			myOldProps = DetailedQuotesTemplate.DefaultFormProperties.Clone();
		}

		public string GetActionName()
		{
			return "Change Default Detailed Quotes Display Settings";
		}

		public UndoAction PerformUserAction()
		{
			DetailedQuotesTemplate.DefaultFormProperties = myNewProps.Clone();
			return this;
		}

		public UserAction PerformUndoAction()
		{
			DetailedQuotesTemplate.DefaultFormProperties = myOldProps.Clone();
			return this;
		}
	}
}
