using System;
using System.CodeDom.Compiler;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Resources;
using System.Xml.Schema;
using System.Xml.Serialization;

using DalleZo.Avalanche;

using DalleZo.Utility;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.Charts.Annotations
{
	/// <summary>
	/// Summary description for AnnotationToolAction.
	/// </summary>
	[Serializable()]
	public class AnnotationToolAction : UserAction
	{
		[SerializeReferenceOnly()]
		protected AnnotationTool myTool;
		[SerializeReferenceOnly()]
		protected LayerObject myLayerObject;
		[SerializeReferenceOnly()]
		protected Layer myLayer;

		/// <summary>
		/// With UndoBuffer for AnnotationToolAction, only one action
		/// can be performed at a time for any object!
		/// </summary>
		public AnnotationToolAction(AnnotationTool tool)
		{
			Param.NotNull(tool);
			myTool = tool;
		}
		#region UserAction Members

		/// <summary>
		/// The base action does nothing and returns null, so there is nothing to undo unless a
		/// subclass overrides it.
		/// </summary>
		public virtual UndoAction PerformUserAction()
		{
			return null;
		}
		public virtual string GetActionName()
		{
			// Subclasses override this to give a more specific name in the undo list.
			return "Change object settings";
		}

		#endregion
	}
}
