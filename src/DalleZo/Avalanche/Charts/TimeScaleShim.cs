/*
 * Routes user input on one time scale to whichever chart tool the context reports as active when
 * each event arrives. The constructor stores the scale and context, attaches a handler to each
 * mouse, key, drag, system drag, focus and tab event, and installs the scale's single CanDrag,
 * IsInputChar and IsInputKey callbacks. Every handler ignores its sender, looks the tool up anew
 * and passes the stored scale with the event arguments. Focus and selection changes skip the tool
 * and go to the context as a chart change. Dispose detaches the handlers and clears the callbacks
 * it still owns.
 */
using System;
using System.Windows.Forms;
using DalleZo.Avalanche.Charts ;
using DalleZo.Serialization ;
using DalleZo.Serialization.CleanXml ;
using DalleZo.Utility ;
using DalleZo.Utility.Serialization ;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Forwards the input, focus and drag events of one TimeScale to the active chart tool, and
	/// passes focus and selection changes to the chart context.
	/// </summary>
	public class TimeScaleShim : IDisposable
	{
		#region Constructors and Destructor
		public TimeScaleShim (ChartShimContext context, TimeScale ts)
		{	
			// Both arguments are checked before any handler is attached.
			Param.NotNull (context, ts) ;
			// The fields are readonly and set only here, so every handler and Dispose act on this
			// one scale and context for the whole life of the shim.
			myScale = ts ;
			myContext = context ;
			
			// Each += here has a matching -= in Dispose that names the same method; a subscription
			// added without its removal keeps the scale calling into this shim after disposal.
			ts.Click += OnTimeScaleClick ;
			ts.ContextMenu += OnTimeScaleContextMenu ;
			ts.DoubleClick += OnTimeScaleDoubleClick ;
			ts.MouseEnter += OnTimeScaleMouseEnter ;
			ts.MouseDown += OnTimeScaleMouseDown ;
			ts.MouseUp += OnTimeScaleMouseUp ;
			ts.MouseMove += OnTimeScaleMouseMove ;
			ts.MouseHover += OnTimeScaleMouseHover ;
			ts.MouseWheel += OnTimeScaleMouseWheel ;
			ts.MouseLeave += OnTimeScaleMouseLeave ;
			
			ts.KeyDown += OnTimeScaleKeyDown ;
			ts.KeyPress += OnTimeScaleKeyPress ;
			ts.KeyUp += OnTimeScaleKeyUp ;
			
			ts.DragStart += OnTimeScaleDragStart ;
			ts.Drag += OnTimeScaleDrag ;
			ts.DragEnd += OnTimeScaleDragEnd ;
			ts.DragInterrupted += OnTimeScaleDragInterrupted ;
			
			// The system drag events reach tool methods named for the time scale, not the shared
			// overloads used for the mouse and drag events above.
			ts.SystemDragEnter += OnTimeScaleSystemDragEnter ;
			
			ts.SystemDragLeave += OnTimeScaleSystemDragLeave ;
			
			ts.SystemDragOver += OnTimeScaleSystemDragOver ;
			
			ts.SystemDragDrop += OnTimeScaleSystemDragDrop ;
			
			ts.FocusableAndSelectableChanged += OnFocusOrSelectionChanged ;
			ts.ControlEnteredByTabOrShiftTab += OnTimeScaleEnteredByTabOrShiftTab ;
			// These assignments replace the scale's single CanDrag, IsInputChar and IsInputKey
			// callbacks rather than adding to them.
			ts.CanDrag = CanTimeScaleDrag ;
			ts.IsInputChar = IsTimeScaleInputChar ;
			ts.IsInputKey = IsTimeScaleInputKey ;

		}

		/// <summary>
		/// The stored scale is copied to a local, and every handler the constructor attached is
		/// removed from it, so later events on the scale are no longer forwarded by this shim.
		/// </summary>
		public void Dispose ()
		{
			TimeScale ts = myScale ;
			ts.Click -= OnTimeScaleClick ;
			ts.ContextMenu -= OnTimeScaleContextMenu ;
			ts.DoubleClick -= OnTimeScaleDoubleClick ;
			ts.MouseEnter -= OnTimeScaleMouseEnter ;
			ts.MouseDown -= OnTimeScaleMouseDown ;
			ts.MouseUp -= OnTimeScaleMouseUp ;
			ts.MouseMove -= OnTimeScaleMouseMove ;
			ts.MouseHover -= OnTimeScaleMouseHover ;
			ts.MouseWheel -= OnTimeScaleMouseWheel ;
			ts.MouseLeave -= OnTimeScaleMouseLeave ;
			
			ts.KeyDown -= OnTimeScaleKeyDown ;
			ts.KeyPress -= OnTimeScaleKeyPress ;
			ts.KeyUp -= OnTimeScaleKeyUp ;
			
			ts.DragStart -= OnTimeScaleDragStart ;
			ts.Drag -= OnTimeScaleDrag ;
			ts.DragEnd -= OnTimeScaleDragEnd ;
			ts.DragInterrupted -= OnTimeScaleDragInterrupted ;
			
			ts.SystemDragEnter -= OnTimeScaleSystemDragEnter ;
			ts.SystemDragLeave -= OnTimeScaleSystemDragLeave ;
			ts.SystemDragOver -= OnTimeScaleSystemDragOver ;
			ts.SystemDragDrop -= OnTimeScaleSystemDragDrop ;
			
			ts.FocusableAndSelectableChanged -= OnFocusOrSelectionChanged ;
			ts.ControlEnteredByTabOrShiftTab -= OnTimeScaleEnteredByTabOrShiftTab ;
			// Only callbacks still pointing at this shim are cleared.
			if (ts.CanDrag != null && ts.CanDrag.Target == this) ts.CanDrag = null ;
			// A delegate made from an instance method of this shim has this shim as its Target, so
			// a callback assigned afterwards by another object fails the check and stays in place
			// instead of being silenced.
			if (ts.IsInputChar != null && ts.IsInputChar.Target == this) ts.IsInputChar = null ;
			if (ts.IsInputKey != null && ts.IsInputKey.Target == this) ts.IsInputKey = null ;
		}
		#endregion Constructors and Destructor
		#region Properties

		/// <summary>
		/// Returns the scale fixed at construction; the field is not cleared, so it still answers
		/// after Dispose.
		/// </summary>
		public TimeScale TimeScale {get{return myScale ;}}
		
		/// <summary>
		/// Resolved on every event, so a tool switch applies to the very next event.
		/// </summary>
		private ChartTool Tool {get{return myContext.ActiveTool () ;}}
		#endregion Properties
		#region Processing of events raised by TimeScale

		#region Support for TimeScale.SystemDragDrop
		/// <summary>
		/// The stored scale is passed on, not the sender, so the tool always gets the scale this
		/// shim was built for.
		/// </summary>
		public void OnTimeScaleSystemDragDrop (object timeScaleObject, DragEventArgs args)
		{
			Tool.OnTimeScaleSystemDragDrop (myScale, args) ;
		}
		#endregion Support for TimeScale.SystemDragDrop

		#region Support for TimeScale.Click
		public void OnTimeScaleClick (object timeScale, MouseEventArgs args)
		{
			Tool.OnClick (myScale, args) ;
		}
		#endregion Support for TimeScale.Click

		#region Support for TimeScale.DoubleClick

		public void OnTimeScaleDoubleClick (object timeScale, MouseEventArgs args)
		{
			// Every double click goes to the tool with the stored scale; the sender's type is
			// never inspected.
			Tool.OnDoubleClick (myScale, args) ;
		}
		#endregion Support for TimeScale.DoubleClick

		#region Support for TimeScale.MouseEnter
		public void OnTimeScaleMouseEnter (object timeScale, EventArgs args)
		{
			Tool.OnMouseEnter (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseEnter

		#region Support for TimeScale.MouseDown
		public void OnTimeScaleMouseDown (object timeScale, MouseEventArgs args)
		{
			Tool.OnMouseDown (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseDown

		#region Support for TimeScale.MouseUp
		public void OnTimeScaleMouseUp (object timeScale, MouseEventArgs args)
		{
			Tool.OnMouseUp (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseUp

		#region Support for TimeScale.MouseMove
		public void OnTimeScaleMouseMove (object timeScale, MouseEventArgs args)
		{
			Tool.OnMouseMove (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseMove

		#region Support for TimeScale.MouseHover
		public void OnTimeScaleMouseHover (object timeScale, EventArgs args)
		{
			Tool.OnMouseHover (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseHover

		#region Support for TimeScale.MouseWheel
		public void OnTimeScaleMouseWheel (object timeScale, MouseEventArgs args)
		{
			Tool.OnMouseWheel (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseWheel

		#region Support for TimeScale.MouseLeave
		public void OnTimeScaleMouseLeave (object timeScale, EventArgs args)
		{
			Tool.OnMouseLeave (myScale, args) ;
		}
		#endregion Support for TimeScale.MouseLeave
		#region Support for TimeScale.KeyDown

		/// <summary>
		/// Keys already handled upstream are not passed on. The same rule applies to KeyPress and
		/// KeyUp.
		/// </summary>
		public void OnTimeScaleKeyDown (object timeScale, KeyEventArgs key)
		{
			if (! key.Handled)
			{
				// The tool is looked up only after the Handled test, so a key already handled
				// upstream causes no tool lookup at all.
				Tool.OnKeyDown (myScale, key) ;
			}
		}
		#endregion Support for TimeScale.KeyDown
		#region Support for TimeScale.KeyPress

		public void OnTimeScaleKeyPress (object timeScale, KeyPressEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyPress (myScale, key) ;
			}
		}
		#endregion Support for TimeScale.KeyPress
		#region Support for TimeScale.KeyUp

		public void OnTimeScaleKeyUp (object timeScale, KeyEventArgs key)
		{
			if (! key.Handled)
			{
				Tool.OnKeyUp (myScale, key) ;
			}
		}
		#endregion Support for TimeScale.KeyUp

		#region Support for TimeScale.IsInputChar

		public bool IsTimeScaleInputChar (char c)
		{
			// The answer comes from the tool active at the moment of the query, so the same
			// character can count as input under one tool and not under another.
			return Tool.IsTimeScaleInputChar (myScale, c) ;
		}
		#endregion Support for TimeScale.IsInputChar
		#region Support for TimeScale.IsInputKey

		public bool IsTimeScaleInputKey (Keys k)
		{
			return Tool.IsTimeScaleInputKey (myScale, k) ;
		}
		#endregion Support for TimeScale.IsInputKey

		#region Support for TimeScale.Drag
		public void OnTimeScaleDragStart (object timeScale, MouseEventArgs args)
		{
			// DragStart, Drag, DragEnd and DragInterrupted each look the tool up separately, so if
			// the tool changes in mid-drag, the remaining events of that drag go to the new tool.
			Tool.OnDragStart (myScale, args) ;
		}
		
		public void OnTimeScaleDrag (object timeScale, MouseEventArgs args)
		{
			Tool.OnDrag (myScale, args) ;
		}
		
		public void OnTimeScaleDragEnd (object timeScale, MouseEventArgs args)
		{
			Tool.OnDragEnd (myScale, args) ;
		}
		
		public void OnTimeScaleDragInterrupted (object timeScale, EventArgs args)
		{
			Tool.OnDragInterrupted (myScale, args) ;
		}
		
		#endregion Support for TimeScale.Drag

		#region Support for TimeScale.SystemDragEnter
		
		public void OnTimeScaleSystemDragEnter (object timeScale, DragEventArgs args)
		{
			Tool.OnTimeScaleSystemDragEnter (myScale, args) ;
		}
		#endregion Support for TimeScale.SystemDragEnter
		#region Support for TimeScale.SystemDragOver
		
		public void OnTimeScaleSystemDragOver (object timeScale, DragEventArgs args)
		{
			Tool.OnTimeScaleSystemDragOver (myScale, args) ;
		}
		#endregion Support for TimeScale.SystemDragOver
		#region Support for TimeScale.SystemDragLeave
		
		public void OnTimeScaleSystemDragLeave (object timeScale, EventArgs args)
		{
			Tool.OnTimeScaleSystemDragLeave (myScale, args) ;
		}
		#endregion Support for TimeScale.SystemDragLeave
		
		/// <summary>
		/// No special case here: the active tool alone decides whether the time scale can be
		/// dragged.
		/// </summary>
		public ECanDrag CanTimeScaleDrag (HostedComponent timeScale, MouseEventArgs args)
		{
			// The ECanDrag value goes back to the scale unchanged through its CanDrag delegate.
			return Tool.CanDrag (myScale, args) ;
		}

		/// <summary>
		/// The argument is ignored; any focus or selection change marks the whole chart as changed.
		/// </summary>
		public void OnFocusOrSelectionChanged (HostedComponent c)
		{
			myContext.OnChartChanged () ;
		}
		#endregion Processing of events raised by TimeScale
		#region Support for TimeScale.EnteredByTabOrShiftTab

		public void OnTimeScaleEnteredByTabOrShiftTab (HostedComponent component, bool shift)
		{
			// The shift flag is passed through as received, and the component argument is dropped
			// in favour of the stored scale.
			Tool.OnControlEnteredByTabOrShiftTab (myScale, shift) ;
		}
		#endregion Support for TimeScale.EnteredByTabOrShiftTab
		#region Support for TimeScale.ContextMenu

		public void OnTimeScaleContextMenu (object timeScale, MouseEventArgs args)
		{
			// Any sender's context menu request becomes a call on the overload that takes the
			// stored scale.
			Tool.OnContextMenu (myScale, args) ;
		}
		#endregion Support for TimeScale.ContextMenu
		#region Data members

		private readonly TimeScale myScale ;
		private readonly ChartShimContext myContext ;
		#endregion Data members
	}
}
