/*
 * Routes user input on one value scale to the chart tool the context reports as active at each
 * event. The constructor stores the scale and context, attaches handlers for mouse, key, drag,
 * system drag, focus, tab and generation-change events, and installs the scale's single CanDrag,
 * IsInputChar and IsInputKey callbacks. Dispose detaches those handlers and sets the three
 * callbacks to null. Most handlers drop their sender and hand the tool the stored scale, while the
 * generation request passes on the scale carried by the event. Focus and selection changes go to
 * the context, not the tool.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche ;
using DalleZo.Avalanche.Charts ;
using DalleZo.Serialization ;
using DalleZo.Serialization.CleanXml ;
using DalleZo.Utility ;
using DalleZo.Utility.Serialization ;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Forwards the input, focus and drag events of one ValueScale to the active chart tool, and
	/// passes focus and selection changes to the chart context.
	/// </summary>
	public class ValueScaleShim : IDisposable
	{
		#region Constructors and Destructor
		public ValueScaleShim (ChartShimContext context, ValueScale vs)
		{
			// Both arguments are checked before any handler is attached.
			Param.NotNull (context, vs) ;

			// Readonly and set only here, so Dispose detaches from the same scale the constructor
			// subscribed to, and every handler but the generation request reports that scale.
			myScale = vs ;
			myContext = context ;
			
			// Each mouse event is forwarded one to one, to the tool method of the matching name,
			// with the stored scale in place of the sender.
			vs.Click += OnValueScaleClick ;
			vs.ContextMenu += OnValueScaleContextMenu ;
			vs.DoubleClick += OnValueScaleDoubleClick ;
			vs.MouseEnter += OnValueScaleMouseEnter ;
			vs.MouseDown += OnValueScaleMouseDown ;
			vs.MouseUp += OnValueScaleMouseUp ;
			vs.MouseMove += OnValueScaleMouseMove ;
			vs.MouseHover += OnValueScaleMouseHover ;
			vs.MouseWheel += OnValueScaleMouseWheel ;
			vs.MouseLeave += OnValueScaleMouseLeave ;
			
			vs.KeyDown += OnValueScaleKeyDown ;
			vs.KeyPress += OnValueScaleKeyPress ;
			vs.KeyUp += OnValueScaleKeyUp ;
			
			// These assignments replace the scale's single CanDrag, IsInputChar and IsInputKey
			// callbacks rather than adding to them.
			vs.CanDrag = CanValueScaleDrag ;
			
			vs.DragStart += OnValueScaleDragStart ;
			vs.Drag += OnValueScaleDrag ;
			vs.DragEnd += OnValueScaleDragEnd ;
			vs.DragInterrupted += OnValueScaleDragInterrupted ;
			
			// The system drag events reach tool methods named for the value scale, not the shared
			// overloads used for the mouse and drag events.
			vs.SystemDragEnter += OnValueScaleSystemDragEnter ;
			
			vs.SystemDragLeave += OnValueScaleSystemDragLeave ;
			
			vs.SystemDragOver += OnValueScaleSystemDragOver ;
			
			vs.SystemDragDrop += OnValueScaleSystemDragDrop ;
			
			vs.FocusableAndSelectableChanged += OnFocusOrSelectionChanged ;
			
			vs.IsInputChar = IsValueScaleInputChar ;
			
			vs.IsInputKey = IsValueScaleInputKey ;
			vs.ControlEnteredByTabOrShiftTab += OnValueScaleEnteredByTabOrShiftTab ;
			// Requests to change how the scale is generated also go to the tool, which receives
			// the scale that raised the request, not the stored one.
			vs.ValueScaleGenerationModificationRequested += OnValueScaleGenerationModificationRequested ;
		}

		/// <summary>
		/// Each removal must name the same handler as its subscription in the constructor, or the
		/// scale keeps calling into this shim after disposal.
		/// </summary>
		public void Dispose ()
		{
			// The stored scale is copied to a local and everything the constructor attached is
			// removed from it.
			ValueScale myscale = myScale ;
				
			myscale.Click -= OnValueScaleClick ;
			myscale.ContextMenu -= OnValueScaleContextMenu ;
			myscale.DoubleClick -= OnValueScaleDoubleClick ;
			myscale.MouseEnter -= OnValueScaleMouseEnter ;
			myscale.MouseDown -= OnValueScaleMouseDown ;
			myscale.MouseUp -= OnValueScaleMouseUp ;
			myscale.MouseMove -= OnValueScaleMouseMove ;
			myscale.MouseHover -= OnValueScaleMouseHover ;
			myscale.MouseWheel -= OnValueScaleMouseWheel ;
			myscale.MouseLeave -= OnValueScaleMouseLeave ;
			
			myscale.KeyDown -= OnValueScaleKeyDown ;
			myscale.KeyPress -= OnValueScaleKeyPress ;
			myscale.KeyUp -= OnValueScaleKeyUp ;
			
			// Cleared without checking who set it: if another object assigned its own CanDrag
			// after this shim was built, that callback is removed as well.
			myscale.CanDrag = null ;
			
			myscale.DragStart -= OnValueScaleDragStart ;
			myscale.Drag -= OnValueScaleDrag ;
			myscale.DragEnd -= OnValueScaleDragEnd ;
			myscale.DragInterrupted -= OnValueScaleDragInterrupted ;
			
			myscale.SystemDragEnter -= OnValueScaleSystemDragEnter ;
			
			myscale.SystemDragLeave -= OnValueScaleSystemDragLeave ;
			
			myscale.SystemDragOver -= OnValueScaleSystemDragOver ;
			
			myscale.SystemDragDrop -= OnValueScaleSystemDragDrop ;
			
			myscale.FocusableAndSelectableChanged -= OnFocusOrSelectionChanged ;
			
			// Like CanDrag, IsInputChar and IsInputKey are set to null whoever assigned them last.
			myscale.IsInputChar = null ;
			
			myscale.IsInputKey = null ;
			myscale.ControlEnteredByTabOrShiftTab -= OnValueScaleEnteredByTabOrShiftTab ;
			// The private handler is removed like the others, because delegate removal matches on
			// method and target, not on visibility.
			myscale.ValueScaleGenerationModificationRequested -= OnValueScaleGenerationModificationRequested ;
		}
		#endregion Constructors and Destructor
		#region Properties

		/// <summary>
		/// Returns the scale fixed at construction; Dispose does not clear the field, so this still
		/// answers afterwards.
		/// </summary>
		public ValueScale ValueScale {get{return myScale ;}}
		
		/// <summary>
		/// Resolved on every event, so the tool active at the moment of the event receives it.
		/// </summary>
		private ChartTool Tool {get{return myContext.ActiveTool () ;}}
		#endregion Properties
		#region Processing of events raised by ValueScale
		#region Support for ValueScale.Drag
		/// <summary>
		/// No special case here: the active tool alone decides whether and how the scale can be
		/// dragged.
		/// </summary>
		public ECanDrag CanValueScaleDrag (HostedComponent valueScale, MouseEventArgs args)
		{
			return Tool.CanDrag (myScale, args) ;
		}

		public void OnValueScaleDragStart (object valueScale, MouseEventArgs args)
		{
			// DragStart, Drag, DragEnd and DragInterrupted each look the tool up separately, so a
			// tool switch in mid-drag sends the rest of that drag to the new tool.
			Tool.OnDragStart (myScale, args) ;
		}
		
		public void OnValueScaleDrag (object valueScale, MouseEventArgs args)
		{
			Tool.OnDrag (myScale, args) ;
		}
		
		public void OnValueScaleDragEnd (object valueScale, MouseEventArgs args)
		{
			Tool.OnDragEnd (myScale, args) ;
		}
		
		public void OnValueScaleDragInterrupted (object valueScale, EventArgs args)
		{
			Tool.OnDragInterrupted (myScale, args) ;
		}
		
		#endregion Support for ValueScale.Drag

		#region Support for ValueScale.SystemDragEnter
		public void OnValueScaleSystemDragEnter (object valueScale, DragEventArgs args)
		{
			Tool.OnValueScaleSystemDragEnter (myScale, args) ;
		}
	
		#endregion Support for ValueScale.SystemDragEnter
		#region Support for ValueScale.SystemDragOver

		public void OnValueScaleSystemDragOver (object valueScale, DragEventArgs args)
		{
			Tool.OnValueScaleSystemDragOver (myScale, args) ;
		}
		#endregion Support for ValueScale.SystemDragOver
		#region Support for ValueScale.SystemDragLeave

		public void OnValueScaleSystemDragLeave (object valueScale, EventArgs args)
		{
			Tool.OnValueScaleSystemDragLeave (myScale, args) ;
		}
		#endregion Support for ValueScale.SystemDragLeave
		#region Support for ValueScale.SystemDragDrop

		public void OnValueScaleSystemDragDrop (object valueScaleObject, DragEventArgs args)
		{
			Tool.OnValueScaleSystemDragDrop (myScale, args) ;
		}
		#endregion Support for ValueScale.SystemDragDrop
		#region Support for ValueScale.DoubleClick

		public void OnValueScaleDoubleClick (object valueScale, MouseEventArgs args)
		{
			// Every double click goes to the tool with the stored scale; the sender's type is
			// never inspected.
			Tool.OnDoubleClick (myScale, args) ;
		}
		#endregion Support for ValueScale.DoubleClick
		#region Support for ValueScale.Click

		public void OnValueScaleClick (object valueScale, MouseEventArgs args)
		{
			Tool.OnClick (myScale, args) ;
		}
		#endregion Support for ValueScale.Click
		#region Support for ValueScale.MouseEnter

		public void OnValueScaleMouseEnter (object valueScale, EventArgs args)
		{
			Tool.OnMouseEnter (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseEnter
		#region Support for ValueScale.MouseDown

		public void OnValueScaleMouseDown (object valueScale, MouseEventArgs args)
		{
			Tool.OnMouseDown (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseDown
		#region Support for ValueScale.MouseUp

		public void OnValueScaleMouseUp (object valueScale, MouseEventArgs args)
		{
			Tool.OnMouseUp (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseUp
		#region Support for ValueScale.MouseMove

		public void OnValueScaleMouseMove (object valueScale, MouseEventArgs args)
		{
			Tool.OnMouseMove (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseMove
		#region Support for ValueScale.MouseHover

		public void OnValueScaleMouseHover (object valueScale, EventArgs args)
		{
			Tool.OnMouseHover (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseHover
		#region Support for ValueScale.MouseWheel

		public void OnValueScaleMouseWheel (object valueScale, MouseEventArgs args)
		{
			Tool.OnMouseWheel (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseWheel
		#region Support for ValueScale.MouseLeave

		public void OnValueScaleMouseLeave (object valueScale, EventArgs args)
		{
			Tool.OnMouseLeave (myScale, args) ;
		}
		#endregion Support for ValueScale.MouseLeave
		#region Support for ValueScale.KeyDown

		/// <summary>
		/// Keys already handled upstream are not passed on. The same rule applies to KeyPress and
		/// KeyUp.
		/// </summary>
		public void OnValueScaleKeyDown (object valueScale, KeyEventArgs key)
		{
			if (! key.Handled)
			{
				// The tool is looked up only after the Handled test, so a key already handled
				// upstream causes no tool lookup.
				Tool.OnKeyDown (myScale, key) ;
			}
		}
		#endregion Support for ValueScale.KeyDown
		#region Support for ValueScale.KeyPress

		public void OnValueScaleKeyPress (object valueScale, KeyPressEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyPress (myScale, key) ;
			}
		}
		#endregion Support for ValueScale.KeyPress
		#region Support for ValueScale.KeyUp

		public void OnValueScaleKeyUp (object valueScale, KeyEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyUp (myScale, key) ;
			}
		}
		#endregion Support for ValueScale.KeyUp

		#region Support for ValueScale.IsInputChar

		public bool IsValueScaleInputChar (char c)
		{
			// The answer comes from the tool active at the moment of the query, so a character can
			// count as input under one tool and not under another.
			return Tool.IsValueScaleInputChar (myScale, c) ;
		}
		#endregion Support for ValueScale.IsInputChar
		#region Support for ValueScale.IsInputKey

		public bool IsValueScaleInputKey (Keys k)
		{
			// Keys follow the same rule as characters: the tool active at query time decides.
			return 		Tool.IsValueScaleInputKey (myScale, k) ;
		}
		#endregion Support for ValueScale.IsInputKey
		#region Support for ValueScale.ContextMenu

		public void OnValueScaleContextMenu (object valueScale, MouseEventArgs args)
		{
			// Any sender's context menu request becomes a call on the overload that takes the
			// stored scale.
			Tool.OnContextMenu (myScale, args) ;
		}
		#endregion Support for ValueScale.ContextMenu
		#region Support for ValueScale.EnteredByTabOrShiftTab
		public void OnValueScaleEnteredByTabOrShiftTab (HostedComponent component, bool shift)
		{
			// The shift flag is passed through as received, and the component argument is dropped
			// in favour of the stored scale.
			Tool.OnControlEnteredByTabOrShiftTab (myScale, shift) ;
		}
		#endregion Support for ValueScale.EnteredByTabOrShiftTab
		
		/// <summary>
		/// The argument is ignored; the whole chart is reported as changed.
		/// </summary>
		public void OnFocusOrSelectionChanged (HostedComponent c)
		{
			// Subscribed only to FocusableAndSelectableChanged; the active tool is never looked up
			// here, so the report does not depend on which tool is active.
			myContext.OnChartChanged () ;
		}

		#region ValueScaleGenerationModificationRequestedHandler
		/// <summary>
		/// The sender's scale is passed on as given, unlike the other handlers, which use the
		/// stored scale.
		/// </summary>
		private void OnValueScaleGenerationModificationRequested (ValueScale valueScale)
		{
			// The tool is the one active when the request is raised, looked up at that moment like
			// every other handler here.
			Tool.OnGenerationModificationRequested (valueScale) ;
		}
		#endregion ValueScaleGenerationModificationRequestedHandler

		#endregion Processing of events raised by ValueScale
		#region Data members

		/// <summary>
		/// Dispose clears neither field, so the shim keeps its scale and context after disposal.
		/// </summary>
		private readonly ValueScale myScale ;
		private readonly ChartShimContext myContext ;
		#endregion Data members
	}
}
