/*
 * Records a change to a Detailed Quotes form's display properties as an undoable user action. The
 * constructor takes a snapshot of the new properties, the form's current properties and the four
 * splitter distances of its display control, so it must be built before the form is changed.
 * PerformUserAction applies a copy of the new properties. PerformUndoAction restores the old
 * properties and then the saved splitter positions.
 */
#region Using Directives

using System;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Runtime.Serialization.Formatters;

using DalleZo.Avalanche;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Utility;
using DalleZo.Utility.Serialization;
using DalleZo.Utility.Undo;

using DalleZo.Avalanche.RecordFunctions;

#endregion

namespace DetailedQuotes.Actions
{
	#region ChangeFormDisplaySettingsAction
	[SerializableAttribute]
	public class ChangeFormDisplaySettingsAction : UserAction, UndoAction
	{
		[SerializeReferenceOnly]
		private DetailedQuotesForm myDQForm;
		private DetailedQuotesProperties myNewProps;
		private DetailedQuotesProperties myOldProps;
		private int myOldMainHorizontalSplitter;
		private int myOldMainVerticalSplitter;
		private int myOldHeaderHorizontalSplitter;
		private int myOldHeaderVerticalSplitter;
		public ChangeFormDisplaySettingsAction(DetailedQuotesForm form, DetailedQuotesProperties newprops)
		{
			myDQForm = form;
			// Both property sets are cloned, so later edits to the caller's object or to the
			// form's live properties do not alter what redo and undo apply.
			myNewProps = newprops.Clone();
			myOldProps = form.FormProperties.Clone();
			myOldHeaderHorizontalSplitter = form.DetailQuoteDisplayControl.HorizontalHeaderSplitterDistance;
			myOldHeaderVerticalSplitter = form.DetailQuoteDisplayControl.VerticalHeaderSplitterDistance;
			myOldMainHorizontalSplitter = form.DetailQuoteDisplayControl.HorizontalMainSplitterDistance;
			myOldMainVerticalSplitter = form.DetailQuoteDisplayControl.VerticalMainSplitterDistance;
		}

		public string GetActionName()
		{
			return "Change Detailed Quotes Display Settings";
		}

		public UndoAction PerformUserAction()
		{
			// A fresh clone is assigned on each call, so repeated redo never hands the form the
			// same instance this action keeps.
			myDQForm.FormProperties = myNewProps.Clone();
			myDQForm.ApplyProperties();
			return this;
		}

		public UserAction PerformUndoAction()
		{
			// The flag is set before the old properties are applied. The saved splitter distances
			// are written only after ApplyProperties, so they are the last values set before
			// SetSplitters runs.
			myDQForm.DetailQuoteDisplayControl.SkipAutoSizeForPropertiesChange = true;
			myDQForm.FormProperties = myOldProps.Clone();
			myDQForm.ApplyProperties();
			myDQForm.DetailQuoteDisplayControl.HorizontalHeaderSplitterDistance = myOldHeaderHorizontalSplitter;
			myDQForm.DetailQuoteDisplayControl.VerticalHeaderSplitterDistance = myOldHeaderVerticalSplitter;
			myDQForm.DetailQuoteDisplayControl.HorizontalMainSplitterDistance = myOldMainHorizontalSplitter;
			myDQForm.DetailQuoteDisplayControl.VerticalMainSplitterDistance = myOldMainVerticalSplitter;
			myDQForm.DetailQuoteDisplayControl.SetSplitters();
			return this;
		}
	}



	#endregion
}
