using System;
using System.Windows.Forms;

using DalleZo.Utility;

namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// Binds the control that edits a kit's parameters to the dialog that shows it: the dialog
	/// asks it whether the content is valid, is told when the content changes, and has it apply
	/// the edits to the parameters on OK.
	/// </summary>
	public class KitParametersEditor : IDisposable
	{
		public KitParametersEditor(KitParameters kitParameters, Control control,
			ControlContentsChanged contentsChanged, BoolFunction isControlValid, VoidFunction applyControlChanges)
		{
			Param.NotNull(kitParameters, control, isControlValid, applyControlChanges);

			myControl = control;
			myContentsChanged = contentsChanged;
			myIsControlValid = isControlValid;
			myApplyControlChanges = applyControlChanges;

			if (myContentsChanged != null)
			{
				myContentsChanged.ContentsChanged += new VoidFunction(OnContentsChanged);
			}
		}

		/// <summary>
		/// Unhooks from the control; the control itself is disposed by its owner.
		/// </summary>
		public void Dispose()
		{
			if (myContentsChanged != null)
			{
				myContentsChanged.ContentsChanged -= new VoidFunction(OnContentsChanged);
				myContentsChanged = null;
			}
		}

		public Control Control
		{
			get { return myControl; }
		}

		public bool IsControlValid()
		{
			return myIsControlValid();
		}

		/// <summary>
		/// Writes the edits of the control into the parameters.
		/// </summary>
		public void ApplyControlChanges()
		{
			myApplyControlChanges();
		}

		/// <summary>
		/// Raised when the content of the control changed, so its validity may have too.
		/// </summary>
		public event VoidFunction ControlValidityChanged;

		private void OnContentsChanged()
		{
			if (ControlValidityChanged != null)
			{
				ControlValidityChanged();
			}
		}

		private Control myControl;
		private ControlContentsChanged myContentsChanged;
		private BoolFunction myIsControlValid;
		private VoidFunction myApplyControlChanges;
	}
}
