/*
 * Forwards the input, focus and drag events raised by one LayerGroup to whichever ChartTool the
 * shared ChartShimContext reports as active when each event arrives, so switching tools needs no
 * rewiring of the group. The constructor subscribes the handlers and installs three callback
 * delegates on the group (CanDrag, IsInputChar, IsInputKey). Dispose removes the same
 * subscriptions and sets those delegates to null, so the shim should be disposed before another
 * one takes over the group. Most handlers ignore the sender and pass the shim's own layer group to
 * the tool. Change and focus notifications go to the context rather than to the tool, and Escape
 * during a system drag is settled here without asking the tool.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Charts; 
using DalleZo.Serialization ;
using DalleZo.Serialization.CleanXml ;
using DalleZo.Utility ;
using DalleZo.Utility.Serialization ;
using DalleZo.Windows.Forms.Utility  ;

namespace DalleZo.Avalanche.Charts
{
	public class LayerGroupShim : IDisposable
	{
		#region Constructors and Destructor
		public LayerGroupShim (ChartShimContext context, LayerGroup layerGroup)
		{
			Param.NotNull (context, layerGroup) ;

			myLayerGroup = layerGroup ;
			myContext = context ;
			
			// Each subscription below has a matching removal in Dispose; an event added here but
			// not removed there keeps this shim reachable from the layer group and still
			// forwarding after disposal.
			layerGroup.Click += OnLayerGroupClick ;
			layerGroup.ContextMenu += OnLayerGroupContextMenu ;
			layerGroup.DoubleClick += OnLayerGroupDoubleClick ;
			layerGroup.MouseEnter += OnLayerGroupMouseEnter ;
			layerGroup.MouseDown += OnLayerGroupMouseDown ;
			layerGroup.MouseUp += OnLayerGroupMouseUp ;
			layerGroup.MouseMove += OnLayerGroupMouseMove ;
			layerGroup.MouseHover += OnLayerGroupMouseHover ;
			layerGroup.MouseWheel += OnLayerGroupMouseWheel ;
			layerGroup.MouseLeave += OnLayerGroupMouseLeave ;
			
			layerGroup.KeyDown += OnLayerGroupKeyDown ;
			layerGroup.KeyPress += OnLayerGroupKeyPress ;
			layerGroup.KeyUp += OnLayerGroupKeyUp ;
			
			// CanDrag is assigned, not subscribed, so it replaces any callback already set on the
			// group, and Dispose clears it by setting null rather than with -=.
			layerGroup.CanDrag = CanLayerGroupDrag ;
			
			layerGroup.DragStart += OnLayerGroupDragStart ;
			layerGroup.Drag += OnLayerGroupDrag ;
			layerGroup.DragEnd += OnLayerGroupDragEnd ;
			layerGroup.DragInterrupted += OnLayerGroupDragInterrupted ;
			
			layerGroup.FocusableAndSelectableChanged += OnFocusOrSelectionChanged ;
			
			// Like CanDrag, these are single callbacks whose answers come entirely from the active
			// tool, so assigning them overwrites any earlier owner's callbacks.
			layerGroup.IsInputChar = IsLayerInputChar ;
			
			layerGroup.IsInputKey = IsLayerInputKey ;
			layerGroup.ControlEnteredByTabOrShiftTab += OnLayerGroupEnteredByTabOrShiftTab ;
			
			layerGroup.SystemDragStart += OnLayerGroupSystemDragStart ;
			
			layerGroup.SystemDragEnter += OnLayerGroupSystemDragEnter ;
			
			layerGroup.SystemDragOver += OnLayerGroupSystemDragOver ;
			
			layerGroup.SystemDragLeave += OnLayerGroupSystemDragLeave ;
			
			layerGroup.SystemDragDrop += OnLayerGroupSystemDragDrop ;
			
			layerGroup.SystemQueryContinueDrag += OnLayerGroupSystemQueryContinueDrag ;
			
			layerGroup.LayerGroupChanged += OnLayerGroupChanged ;
		}

		/// <summary>
		/// Undoes the constructor's wiring in the same grouping; myLayerGroup is not cleared, so
		/// the LayerGroup property still returns the group after disposal.
		/// </summary>
		public void Dispose ()
		{
			LayerGroup mylayerGroup = myLayerGroup ;
			
			mylayerGroup.Click -= OnLayerGroupClick ;
			mylayerGroup.ContextMenu -= OnLayerGroupContextMenu ;
			mylayerGroup.DoubleClick -= OnLayerGroupDoubleClick ;
			mylayerGroup.MouseEnter -= OnLayerGroupMouseEnter ;
			mylayerGroup.MouseDown -= OnLayerGroupMouseDown ;
			mylayerGroup.MouseUp -= OnLayerGroupMouseUp ;
			mylayerGroup.MouseMove -= OnLayerGroupMouseMove ;
			mylayerGroup.MouseHover -= OnLayerGroupMouseHover ;
			mylayerGroup.MouseWheel -= OnLayerGroupMouseWheel ;
			mylayerGroup.MouseLeave -= OnLayerGroupMouseLeave ;
			
			mylayerGroup.KeyDown -= OnLayerGroupKeyDown ;
			mylayerGroup.KeyPress -= OnLayerGroupKeyPress ;
			mylayerGroup.KeyUp -= OnLayerGroupKeyUp ;
			
			// The three delegate properties are nulled here instead of unsubscribed, which also
			// removes a callback another owner may have assigned after this shim did.
			mylayerGroup.CanDrag = null ;
			
			mylayerGroup.DragStart -= OnLayerGroupDragStart ;
			mylayerGroup.Drag -= OnLayerGroupDrag ;
			mylayerGroup.DragEnd -= OnLayerGroupDragEnd ;
			mylayerGroup.DragInterrupted -= OnLayerGroupDragInterrupted ;
			
			mylayerGroup.FocusableAndSelectableChanged -= OnFocusOrSelectionChanged ;
			
			mylayerGroup.IsInputChar = null ;
			
			mylayerGroup.IsInputKey = null ;
			mylayerGroup.ControlEnteredByTabOrShiftTab -= OnLayerGroupEnteredByTabOrShiftTab ;
			
			mylayerGroup.SystemDragStart -= OnLayerGroupSystemDragStart ;
			
			mylayerGroup.SystemDragEnter -= OnLayerGroupSystemDragEnter ;
			
			mylayerGroup.SystemDragOver -= OnLayerGroupSystemDragOver ;
			
			mylayerGroup.SystemDragLeave -= OnLayerGroupSystemDragLeave ;
			
			mylayerGroup.SystemDragDrop -= OnLayerGroupSystemDragDrop ;
			
			mylayerGroup.SystemQueryContinueDrag -= OnLayerGroupSystemQueryContinueDrag ;
			
			mylayerGroup.LayerGroupChanged -= OnLayerGroupChanged;
		}
		#endregion Constructors and Destructor
		#region Properties

		public LayerGroup LayerGroup {get{return myLayerGroup ;}}
			

		/// <summary>
		/// Looked up anew on every call, so a tool change in the context takes effect on the next
		/// event without touching the layer group.
		/// </summary>
		private ChartTool Tool {get{return myContext.ActiveTool () ;}}
		#endregion Properties
		#region Processing of events raised by LayerGroup

		#region Support for LayerGroup.SystemDragStart
		/// <summary>
		/// The system-drag handlers pass myLayerGroup, not the sender, to the tool's
		/// OnLayerGroupSystem... methods, keeping them apart from the tool's OnDrag... methods used
		/// for the group's own drag events.
		/// </summary>
		public void OnLayerGroupSystemDragStart (object layerGroup, MouseEventArgs args)
		{
			Tool.OnLayerGroupSystemDragStart (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.SystemDragStart

		#region Support for LayerGroup.SystemDragEnter
		public void OnLayerGroupSystemDragEnter (object layerGroup, DragEventArgs args)
		{
			Tool.OnLayerGroupSystemDragEnter (myLayerGroup, args) ;
		}

		#endregion Support for LayerGroup.SystemDragEnter
		#region Support for LayerGroup.SystemDragOver

		public void OnLayerGroupSystemDragOver (object layerGroup, DragEventArgs args)
		{
			Tool.OnLayerGroupSystemDragOver (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.SystemDragOver

		#region Support for LayerGroup.SystemDragLeave
		public void OnLayerGroupSystemDragLeave (object layerGroup, EventArgs args)
		{
			Tool.OnLayerGroupSystemDragLeave (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.SystemDragLeave

		#region Support for LayerGroup.SystemDragDrop
		
		public void OnLayerGroupSystemDragDrop (object layerGroupObject, DragEventArgs args)
		{
			Tool.OnLayerGroupSystemDragDrop (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.SystemDragDrop

		#region Support for LayerGroup.SystemQueryContinueDrag
		/// <summary>
		/// Handled here without the tool: Escape sets the action to Cancel, and in every other case
		/// args.Action is left as it arrived.
		/// </summary>
		public void OnLayerGroupSystemQueryContinueDrag (object layerGroup, QueryContinueDragEventArgs args)
		{
			if (args.EscapePressed)
			{
				args.Action = DragAction.Cancel ;
			}
		}
		#endregion Support for LayerGroup.SystemQueryContinueDrag

		#region Support for LayerGroup.DragStart
		/// <summary>
		/// These four handlers cover the group's own drag sequence (start, move, end, interruption)
		/// and are separate from the System... drag events above.
		/// </summary>
		public void OnLayerGroupDragStart (object layerGroup, MouseEventArgs args)
		{
			Tool.OnDragStart (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.DragStart

		#region Support for LayerGroup.Drag
		public void OnLayerGroupDrag (object layerGroup, MouseEventArgs args)
		{
			Tool.OnDrag (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.Drag

		#region Support for LayerGroup.DragEnd
		public void OnLayerGroupDragEnd (object layerGroup, MouseEventArgs args)
		{
			Tool.OnDragEnd (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.DragEnd

		#region Support for LayerGroup.DragInterrupted
		public void OnLayerGroupDragInterrupted (object layerGroup, EventArgs args)
		{
			Tool.OnDragInterrupted (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.DragInterrupted

		#region Support for LayerGroup.Click
		public void OnLayerGroupClick (object layerGroup, MouseEventArgs args)
		{
			Tool.OnClick (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.Click

		#region Support for LayerGroup.DoubleClick
		/// <summary>
		/// The sender may be the group or a LayerObject; for the group the stored myLayerGroup is
		/// passed, and any other sender is cast to LayerObject, so a sender of a third type throws
		/// InvalidCastException.
		/// </summary>
		public void OnLayerGroupDoubleClick (object layerGroupOrLayerObject, MouseEventArgs args)
		{
			if (layerGroupOrLayerObject is LayerGroup)
			{
				Tool.OnDoubleClick (myLayerGroup, args) ;
			}
			else
			{
				Tool.OnDoubleClick ((LayerObject) layerGroupOrLayerObject, args) ;
			}
		}
		#endregion Support for LayerGroup.DoubleClick

		#region Support for LayerGroup.MouseEnter
		public void OnLayerGroupMouseEnter (object layerGroup, EventArgs args)
		{
			Tool.OnMouseEnter (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.MouseEnter

		#region Support for LayerGroup.MouseDown
		public void OnLayerGroupMouseDown (object layerGroup, MouseEventArgs args)
		{
			Tool.OnMouseDown (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.MouseDown

		#region Support for LayerGroup.MouseUp
		public void OnLayerGroupMouseUp (object layerGroup, MouseEventArgs args)
		{
			Tool.OnMouseUp (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.MouseUp

		#region Support for LayerGroup.MouseMove
		public void OnLayerGroupMouseMove (object layerGroup, MouseEventArgs args)
		{
			Tool.OnMouseMove (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.MouseMove

		#region Support for LayerGroup.MouseHover
		public void OnLayerGroupMouseHover (object layerGroup, EventArgs args)
		{
			Tool.OnMouseHover (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.MouseHover

		#region Support for LayerGroup.MouseWheel
		public void OnLayerGroupMouseWheel (object layerGroup, MouseEventArgs args)
		{
			Tool.OnMouseWheel (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.MouseWheel

		#region Support for LayerGroup.MouseLeave
		public void OnLayerGroupMouseLeave (object layerGroup, EventArgs args)
		{
			Tool.OnMouseLeave (myLayerGroup, args) ;
		}
	
		#endregion Support for LayerGroup.MouseLeave
		#region Support for LayerGroup.KeyDown

		/// <summary>
		/// A key event already marked Handled by an earlier handler on the group never reaches the
		/// tool; KeyPress and KeyUp below apply the same rule.
		/// </summary>
		public void OnLayerGroupKeyDown (object layerGroup, KeyEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyDown (myLayerGroup, key) ;
			}
		}
		#endregion Support for LayerGroup.KeyDown
		#region Support for LayerGroup.KeyPress

		public void OnLayerGroupKeyPress (object layerGroup, KeyPressEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyPress (myLayerGroup, key) ;
			}
		}
		#endregion Support for LayerGroup.KeyPress
		#region Support for LayerGroup.KeyUp

		public void OnLayerGroupKeyUp (object layerGroup, KeyEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyUp (myLayerGroup, key) ;
			}
		}
		#endregion Support for LayerGroup.KeyUp

		#region Support for LayerGroup.EnteredByTabOrShiftTab

		/// <summary>
		/// The component argument is ignored; only the shift flag, which tells the direction of
		/// entry, goes to the tool with myLayerGroup.
		/// </summary>
		public void OnLayerGroupEnteredByTabOrShiftTab (HostedComponent component, bool shift)
		{
			Tool.OnControlEnteredByTabOrShiftTab (myLayerGroup, shift) ;
		}
		#endregion Support for LayerGroup.EnteredByTabOrShiftTab

		#region Support for LayerGroup.ContextMenu
		/// <summary>
		/// Unlike the other handlers this one passes the sender itself, choosing the tool overload
		/// by its runtime type; a sender matching none of the three types is silently ignored.
		/// </summary>
		public void OnLayerGroupContextMenu (object sender, MouseEventArgs args)
		{
			if (sender is LayerGroup)
			{
				Tool.OnContextMenu ((LayerGroup) sender, args) ;
			}
			else if (sender is HeaderCellWithAssociatedVisualObject)
			{
				Tool.OnContextMenu ((HeaderCellWithAssociatedVisualObject) sender, args) ;
			}
			else if (sender is HeaderCellWithAssociatedGenerationSettings)
			{
				Tool.OnContextMenu ((HeaderCellWithAssociatedGenerationSettings) sender, args) ;
	 		}
		}
		#endregion Support for LayerGroup.ContextMenu
		#region Support for LayerGroup.IsInputChar

		public bool IsLayerInputChar (char c)
		{
			return Tool.IsLayerInputChar (myLayerGroup, c) ;
		}
		#endregion Support for LayerGroup.IsInputChar
		#region Support for LayerGroup.IsInputKey

		public bool IsLayerInputKey (Keys k)
		{
			return Tool.IsLayerInputKey (myLayerGroup, k) ;
		}
		#endregion Support for LayerGroup.IsInputKey
		#region Support for LayerGroup.Drag

		/// <summary>
		/// For example, a press whose point (args.X, args.Y) lies over a Plot while the active tool
		/// is a SelectionTool returns ECanDrag.System without asking the tool; the same point under
		/// any other tool, or a point off any Plot, is decided by Tool.CanDrag. Tool is read twice
		/// here, once per lookup.
		/// </summary>
		public ECanDrag CanLayerGroupDrag (HostedComponent layerGroup, MouseEventArgs args)
		{
			if (myLayerGroup.GetObjectAt (args.X, args.Y) is Plot
				&& Tool is SelectionTool)
			{
				return ECanDrag.System  ;
			}
			return Tool.CanDrag (myLayerGroup, args) ;
		}
		#endregion Support for LayerGroup.Drag

		#region Support for LayerGroup.LayerGroupChanged
		/// <summary>
		/// Any change to the group is reported to the context as a chart change; the group argument
		/// is not used.
		/// </summary>
		public void OnLayerGroupChanged (LayerGroup g)
		{
			myContext.OnChartChanged () ;
		}
		#endregion Support for LayerGroup.LayerGroupChanged

		/// <summary>
		/// A change in whether the group can be focused or selected is also treated as a chart
		/// change, so both notifications share one path in the context.
		/// </summary>
		public void OnFocusOrSelectionChanged (HostedComponent c)
		{
			myContext.OnChartChanged () ;
		}
		#endregion Processing of events raised by LayerGroup
		#region Data members

		/// <summary>
		/// Both fields are set once by the constructor and never change, so every handler works on
		/// the same group and context for the life of the shim.
		/// </summary>
		private readonly LayerGroup myLayerGroup ;
		private readonly ChartShimContext myContext  ;
		#endregion Data members
	}
}
