/*
 * Lets the user zoom and pan a chart's time scale and value scale with mouse drags, keys and
 * double-clicks. A drag start records the pointer position and the scale's initial bar width or
 * displayed range, and every later drag step recomputes from those initial values rather than from
 * the previous step. Drag end applies the final value and executes an undo action only when
 * something changed, while an interrupted drag restores the recorded state. Keyboard and
 * double-click changes are applied through actions executed on the shared undo buffer, followed by
 * a refresh of the scale and its dependants.
 */
using System.Windows.Forms;
using System.Drawing;
using System;

using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Utility.Undo;
using DalleZo.Utility;
using DalleZo.Avalanche.Expressions;

namespace DalleZo.Avalanche.Charts
{
	public class ChartScalingTool : InactiveChartTool
	{
		#region Construction
		public ChartScalingTool( ChartContext context )
		{
			myContext   = context;
		}
		#endregion

		#region Interactions
		#region TimeScale
		/// <summary>
		/// Separate flags tell which scale's drag is active, so each drag handler ignores events
		/// belonging to the other scale's drag.
		/// </summary>
		private bool myIsTimeScaleScalingInProgress = false;
		/// <summary>
		/// Shared by time-scale and value-scale drags; the time scale reads only X and the value
		/// scale only Y.
		/// </summary>
		private Point myCurrentOperationInitialPoint;
		
		/// <summary>
		/// Captured once at drag start so each drag step scales from the original width instead of
		/// compounding earlier steps.
		/// </summary>
		private int myTimeScaleScalingInitialBarWidth;
		
		/// <summary>
		/// When this is true, the time scale refuses drags and ignores its input keys, and no
		/// no-move cursor is shown on enter.
		/// </summary>
		protected static bool IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt( TimeScale timeScale )
		{
			return timeScale.IsStretched && timeScale.HasFirstTime;
		}
		
		/// <summary>
		/// Clears both in-progress flags and then notifies every layer group in the context that
		/// its data changed.
		/// </summary>
		public override void OnSelected()
		{
			myIsTimeScaleScalingInProgress = false;
			myIsValueScaleScalingInProgress = false;
			
			foreach( var layerGroup in myContext.LayerGroups )
			{
				layerGroup.OnDataChanged();
			}
		}

		public override void OnMouseEnter( TimeScale timeScale, EventArgs args )
		{
			if( !IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt( timeScale ) )
			{
				timeScale.Cursor = Cursors.NoMoveHoriz;
			}
		}
		public override void OnMouseMove( TimeScale timeScale, MouseEventArgs args )
		{}
		public override ECanDrag CanDrag( TimeScale timeScale, MouseEventArgs args )
		{
			// A stretched scale with content is never dragged; otherwise only the left button
			// starts an internal drag.
			if( IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt( timeScale ) )
			{
				return ECanDrag.No;
			}
			else
			{
				if( args.Button == System.Windows.Forms.MouseButtons.Left ) return ECanDrag.Internal;
				else return ECanDrag.No;
			}
		}
		public override void OnDragStart( TimeScale timeScale, MouseEventArgs args )
		{
			myIsTimeScaleScalingInProgress = true;
			myCurrentOperationInitialPoint = new Point(args.X, args.Y);
			
			myTimeScaleScalingInitialBarWidth = timeScale.AverageBarWidth;
		}
		public override void OnDrag( TimeScale timeScale, MouseEventArgs args )
		{
			if( myIsTimeScaleScalingInProgress )
			{
				RescaleTo(timeScale, args, myCurrentOperationInitialPoint.X, myTimeScaleScalingInitialBarWidth);
			}
		}
		public override void OnDragEnd( TimeScale timeScale, MouseEventArgs args )
		{
			if( myIsTimeScaleScalingInProgress )
			{
				RescaleTo(timeScale, args, myCurrentOperationInitialPoint.X, myTimeScaleScalingInitialBarWidth);
				
				myIsTimeScaleScalingInProgress = false;
				// The new width is already applied by the drag, so the undo action records the old
				// and new widths only when they differ.
				if( myTimeScaleScalingInitialBarWidth != timeScale.AverageBarWidth )
				{
					UndoBuffer.Get.Execute(new ChangeAverageBarWidth(timeScale, myTimeScaleScalingInitialBarWidth, timeScale.AverageBarWidth));
				}
			}
		}
		public override void OnDragInterrupted( TimeScale timeScale, EventArgs args )
		{
			if( myIsTimeScaleScalingInProgress )
			{
				myIsTimeScaleScalingInProgress = false;
				// Restores the width directly, without an undo entry.
				timeScale.AverageBarWidth = myTimeScaleScalingInitialBarWidth;
			}
		}
		/// <summary>
		/// Anchors scaling at the right edge: the new bar width is the initial width times the
		/// ratio of the pointer's current to initial distance from the last pixel column. Example:
		/// client width 200 with start X 149 gives a distance of 50, current X 174 gives 25, so an
		/// initial width of 8 becomes round(8 × 0.5) = 4.
		/// </summary>
		private static void RescaleTo( TimeScale timeScale, MouseEventArgs args, int initialX, int initialBarWidth )
		{
			Size clientSize = timeScale.Host.RenderingContext.GetClientSize(timeScale);

			int currentDistanceToEndOfTimeScale = ( clientSize.Width - 1 ) - args.X;

			int initialDistanceToEndOfTimeScale = ( clientSize.Width - 1 ) - initialX;
			// A drag started on or past the last column would divide by zero or a negative
			// distance, so nothing happens.
			if( initialDistanceToEndOfTimeScale < 1 ) return;

			int newBarWidth = (int)Math.Round(initialBarWidth * (currentDistanceToEndOfTimeScale/(double)initialDistanceToEndOfTimeScale));

			// Results below 1, including negatives from dragging past the right edge, keep the
			// previous width, but dependants are still updated.
			if( newBarWidth >= 1 ) 
			{
				timeScale.AverageBarWidth = newBarWidth;
			}

			timeScale.UpdateWithDependants();
		}

		#region Keys
		/// <summary>
		/// Accepts Right and Left alone plus four exact key-and-modifier combinations; the first
		/// two tests use a non-short-circuit OR, which gives the same result here.
		/// </summary>
		public override bool IsTimeScaleInputKey ( TimeScale ts, Keys k)
		{
			return
			   ( k == Keys.Right | k == Keys.Left
			|| k == ( Keys.LButton| Keys.MButton| Keys.Space| Keys.Control )
			|| k == ( Keys.LButton| Keys.RButton| Keys.MButton| Keys.Space| Keys.Control )
			|| k == ( Keys.LButton| Keys.MButton| Keys.Space| Keys.Shift )
			|| k == ( Keys.LButton| Keys.RButton| Keys.MButton| Keys.Space| Keys.Shift )
			)
			;
		}
		public override void OnKeyDown ( TimeScale timeScale, KeyEventArgs key)
		{
			// A stretched scale with content swallows its own input keys without handling them or
			// passing them to the base class.
			if( IsTimeScaleStretchedAndWithSomethingActuallyStretchableInIt( timeScale ) && IsTimeScaleInputKey( timeScale, key.KeyCode ) ) 
			{
				return;
			}
			
			// Captured before the reference time changes so the undo action gets both the old and
			// the new position.
			TimeScalePosition oldPosition = new TimeScalePosition( timeScale );
			if( key.KeyCode == Keys.Right && !key.Control )
			{
				// Starts from the timeline time at or just before the reference time, then steps
				// forward one bar, or ten with Shift.
				TimeIterator iterator = timeScale.GetTimeline().GetSmallerOrEqualTimeIterator( timeScale.ReferenceTime );
				if( key.Shift )
				{
					for( int i = 0; i < 10; i++ )
						iterator.Increment();
				}
				else
				{
					iterator.Increment();
				}

				timeScale.ReferenceTime = iterator.Time;
				UndoBuffer.Get.Execute( new ChangeReferenceTimeAction( timeScale, oldPosition, new TimeScalePosition( timeScale ) ) );
				timeScale.UpdateWithDependants();
				key.Handled = true;
			}
			else if( key.KeyCode == Keys.Left && !key.Control )
			{
				// Same as the Right branch but steps backwards.
				TimeIterator iterator = timeScale.GetTimeline().GetSmallerOrEqualTimeIterator( timeScale.ReferenceTime );
				if( key.Shift )
				{
					for( int i = 0; i < 10; i++ )
						iterator.Decrement();
				}
				else
				{
					iterator.Decrement();
				}

				timeScale.ReferenceTime = iterator.Time;
				UndoBuffer.Get.Execute( new ChangeReferenceTimeAction( timeScale, oldPosition, new TimeScalePosition( timeScale ) ) );
				timeScale.UpdateWithDependants();
				key.Handled = true;
			}
			else if( key.KeyCode == Keys.Right && key.Control )
			{
				// Ctrl+Right narrows bars down to a minimum width of 1; at 1 the key is still
				// marked handled.
				if( timeScale.AverageBarWidth > 1 )
				{
					UndoBuffer.Get.Execute( new ChangeAverageBarWidth( timeScale, timeScale.AverageBarWidth, timeScale.AverageBarWidth - 1 ) );
					timeScale.UpdateWithDependants();
				}
				key.Handled = true;
			}
			else if( key.KeyCode == Keys.Left && key.Control )
			{
				// Ctrl+Left widens bars with no upper limit applied here.
				UndoBuffer.Get.Execute( new ChangeAverageBarWidth( timeScale, timeScale.AverageBarWidth, timeScale.AverageBarWidth + 1 ) );
				timeScale.UpdateWithDependants();
				key.Handled = true;
			}
			// Only keys not handled above reach the base class.
			if( !key.Handled ) base.OnKeyDown( timeScale, key );
		}
		#endregion

		#region Chars
		public override bool IsTimeScaleInputChar( TimeScale timeScale, char c )
		{
			// Character 27 is the only character claimed; the key-press handlers use it to jump to
			// the last time or to restore autoscale.
			return c == 27;
		}
		private void GoToLastTime(TimeScale timeScale)
		{
			// The undo action itself moves the scale, and it is skipped when the scale is already
			// on the last bar.
			if( !timeScale.IsPositionedOnLastBar() )
				UndoBuffer.Get.Execute( new ChangeReferenceTimeAction( timeScale, new TimeScalePosition( timeScale ), TimeScalePosition.LastTime ) );
		}
		public override void OnKeyPress( TimeScale timeScale, KeyPressEventArgs k )
		{
			if( k.KeyChar == 27 )
			{
				GoToLastTime( timeScale );
				k.Handled = true;
			}
			else base.OnKeyPress( timeScale, k );
		}
		#endregion
		#endregion

		#region ValueScaleScaling
		#region ValueScale
		private bool myIsValueScaleScalingInProgress = false;
		private DoubleRange myValueScaleInitialRange;
		private bool myValueScaleWasAutoscale;

		public override void OnMouseEnter( ValueScale valueScale, EventArgs args )
		{
			valueScale.Cursor = Cursors.NoMoveVert;
		}
		public override ECanDrag CanDrag( ValueScale valueScale, MouseEventArgs args )
		{
			if( args.Button == System.Windows.Forms.MouseButtons.Left ) return ECanDrag.Internal;
			else return ECanDrag.No;
		}
		public override void OnDragStart( ValueScale valueScale, MouseEventArgs args )
		{
			myIsValueScaleScalingInProgress = true;
			myCurrentOperationInitialPoint = new Point(args.X, args.Y);
			
			// Uses the range actually displayed, so a drag starting from autoscale has concrete
			// bounds to scale.
			myValueScaleInitialRange = GetCurrentDisplayedRange(valueScale);
			myValueScaleWasAutoscale  = valueScale.Autoscale;
		}
		public override void OnDrag( ValueScale valueScale, MouseEventArgs args )
		{
			if( myIsValueScaleScalingInProgress )
			{
				RescaleTo(valueScale, args);
			}
		}
		public override void OnDragEnd( ValueScale valueScale, MouseEventArgs args )
		{
			if( myIsValueScaleScalingInProgress )
			{
				// An undo entry is added only if the pointer moved vertically and the scale is not
				// in autoscale.
				if( args.Y != myCurrentOperationInitialPoint.Y && !valueScale.Autoscale )
				{
					RescaleTo(valueScale, args);
					UndoBuffer.Get.Execute(new ChangeValueScaleScaling(valueScale,
					    myValueScaleWasAutoscale, myValueScaleInitialRange, valueScale.IsLocked, valueScale.IsLogarithmic,
					    valueScale.Autoscale, GetCurrentDisplayedRange(valueScale), valueScale.IsLocked, valueScale.IsLogarithmic
					));
				}
				
				myIsValueScaleScalingInProgress = false;
			}
		}
		public override void OnDragInterrupted( ValueScale valueScale, EventArgs args )
		{
			if( myIsValueScaleScalingInProgress )
			{
				myIsValueScaleScalingInProgress = false;
				
				// Restores whichever mode was active at drag start: autoscale, or the recorded
				// range.
				if( myValueScaleWasAutoscale )
				{
					valueScale.SetAutoscale();
				}
				else 
				{
					valueScale.SetRange( myValueScaleInitialRange.From, myValueScaleInitialRange.To );
				}
			}
		}
		/// <summary>
		/// Zooms around the centre of the initial range with factor 1 + 2·|dy|/height. Dragging
		/// down divides the half-width by the factor, and dragging up multiplies it. Example:
		/// height 200 and dy = 50 give factor 1.5, so the range 0..100 becomes about 16.7..83.3
		/// when dragging down or −25..125 when dragging up.
		/// </summary>
		private void RescaleTo( ValueScale valueScale, MouseEventArgs args )
		{
			int clientSizeHeight = valueScale.Host.RenderingContext.GetClientSize(valueScale).Height;
			
			int dy = args.Y - myCurrentOperationInitialPoint.Y;

			
			double center = (myValueScaleInitialRange.From + myValueScaleInitialRange.To) / 2;
			double radius = (myValueScaleInitialRange.To - myValueScaleInitialRange.From) / 2;

			double factor = 1 + 2.0 * Math.Abs(dy)/clientSizeHeight;
			if( dy > 0 )
			{
				valueScale.SetRange(center - radius/factor, center + radius/factor);
			}
			else
			{
				valueScale.SetRange(center - radius*factor, center + radius*factor);
			}
			valueScale.UpdateWithDependants();
		}

		public override bool IsValueScaleInputChar( ValueScale vs, char c )
		{
			return c == 27;
		}
		/// <summary>
		/// Errors from enabling autoscale are shown in a dialog owned by the host control instead
		/// of propagating.
		/// </summary>
		public override void OnDoubleClick( ValueScale valueScale, MouseEventArgs args )
		{
			try
			{
				TurnOnAutoscale( valueScale );
				myIsValueScaleScalingInProgress = false;
			}
			catch( Exception ex )
			{
				using( ExceptionDialog dlg = new ExceptionDialog( (Control)valueScale.Host, ex ) )
				{
					dlg.ShowDialog( (Control)valueScale.Host );
				}
			}
		}
		public override void OnDoubleClick( TimeScale timeScale, MouseEventArgs args )
		{
			GoToLastTime( timeScale );
		}
		/// <summary>
		/// The new state is autoscale on, an empty range and unlocked, with the logarithmic setting
		/// kept.
		/// </summary>
		private void TurnOnAutoscale( ValueScale valueScale )
		{
			if( !valueScale.Autoscale )
			{
				UndoBuffer.Get.Execute( new ChangeValueScaleScaling( valueScale,
				    false, GetCurrentDisplayedRange( valueScale ), valueScale.IsLocked, valueScale.IsLogarithmic,
				    true, new DoubleRange(), false, valueScale.IsLogarithmic
				    ) );
			}
		}
		public override void OnKeyPress( ValueScale valueScale, KeyPressEventArgs k )
		{
			if( k.KeyChar == 27 )
			{
				TurnOnAutoscale( valueScale );
				k.Handled = true;
			}
			else base.OnKeyPress( valueScale, k );
		}

		private DoubleRange GetCurrentDisplayedRange( ValueScale valueScale )
		{
			// The graphics object exists only to build the rendering context, which supplies the
			// displayed minimum and maximum, and is disposed afterwards.
			using( Graphics graphics = valueScale.Host.CreateGraphics() )
			{
				ValueScaleRenderingContext context = valueScale.GetValueScaleRenderingContext( graphics, valueScale.Host.RenderingContext );
	
				return new DoubleRange( context.MinValue, context.MaxValue );
			}
		}

		/// <summary>
		/// Shifts both bounds by factor percent of the range's length and turns autoscale off in
		/// the new state. Example: the range 0..200 with factor 10 becomes 20..220.
		/// </summary>
		private void Move( ValueScale valueScale, int factor )
		{
			DoubleRange range = GetCurrentDisplayedRange( valueScale ), originalRange = range;
			double length = range.To - range.From;
			double delta = length*factor/100;
			range.To += delta;
			range.From += delta;
			
			UndoBuffer.Get.Execute( 
			    new ChangeValueScaleScaling( valueScale,
				    valueScale.Autoscale, originalRange, valueScale.IsLocked, valueScale.IsLogarithmic,
				    false, range, valueScale.IsLocked, valueScale.IsLogarithmic ) 
				);
            valueScale.UpdateWithDependants();
		}
		/// <summary>
		/// Multiplies the half-width around the centre, so a factor above 1 widens the range.
		/// Example: the range 0..100 with factor 1.1 becomes −5..105.
		/// </summary>
		private void Scale( ValueScale valueScale, double factor )
		{
			DoubleRange range = GetCurrentDisplayedRange( valueScale ), originalRange = range;
			double radius = (range.To - range.From)/2;
			double center = (range.To + range.From)/2;
			range.To   = center + radius*factor;
			range.From = center - radius*factor;
			UndoBuffer.Get.Execute( 
			    new ChangeValueScaleScaling( valueScale,
				    valueScale.Autoscale, originalRange, valueScale.IsLocked, valueScale.IsLogarithmic,
				    false, range, valueScale.IsLocked, valueScale.IsLogarithmic ) 
				);
			valueScale.UpdateWithDependants();
		}

        /// <summary>
        /// Accepts Up and Down plus four exact key-and-modifier combinations.
        /// </summary>
        public override bool IsValueScaleInputKey ( ValueScale vs, Keys k)
		{
			return ( k == Keys.Up | k == Keys.Down )
			||     k == ( Keys.RButton| Keys.MButton| Keys.Space| Keys.Shift )
			||     k == ( Keys.Back| Keys.Space| Keys.Shift )
			||     k == ( Keys.RButton| Keys.MButton| Keys.Space| Keys.Control )
			||     k == ( Keys.Back| Keys.Space| Keys.Control )
			;
		}
		public override void OnKeyDown ( ValueScale valueScale, KeyEventArgs key)
		{
			if( key.KeyCode == Keys.Up || key.KeyCode == Keys.Down )
			{
				// Down shifts the range by +1 % and Up by −1 %, with Shift giving ten times as
				// much; with Ctrl, Up widens the range by 10 % and Down narrows it by 10 %.
				if( !key.Control ) Move( valueScale, (key.KeyCode == Keys.Down ? 1 : -1)*(key.Shift ? 10 : 1) );
				else               Scale( valueScale, key.KeyCode == Keys.Up ? 1.1 : 0.9 );
			}		
			// The base handler runs for every key, including those already handled above.
			base.OnKeyDown( valueScale, key );
		}
		#endregion
		#endregion
		#endregion

		#region LayerGroup
		public override bool IsLayerInputKey ( LayerGroup layerGroup, Keys k)
		{
			// Tab and the one listed combination are always accepted; any other key is accepted
			// only if the time scale or the top layer's value scale accepts it.
			switch( k )
			{
				case Keys.Tab:
				case Keys.LButton | Keys.Back | Keys.Shift:
				break;
				default:
				if( !IsTimeScaleInputKey(layerGroup.TimeScale, k) && !IsValueScaleInputKey(layerGroup.TopLayer.ValueScale, k) ) return false;
				break;
			}
			return true;
		}

		public override ECanDrag CanDrag(LayerGroup layerGroup, System.Windows.Forms.MouseEventArgs args)
		{
			// Layer groups allow an internal drag only with the left button.
			if( args.Button == System.Windows.Forms.MouseButtons.Left ) return ECanDrag.Internal;
			else return ECanDrag.No;
		}
		#endregion

		#region Properties
		public bool IsTimeScalingInProgress
		{
			get
			{
				return myIsTimeScaleScalingInProgress;
			}
		}
		public bool IsValueScaleScalingInProgress
		{
			get
			{
				return myIsValueScaleScalingInProgress;
			}
		}
		protected ChartContext Context
		{
			get
			{
				return myContext;
			}
		}
		#endregion
		
		#region Data
		/// <summary>
		/// Set once by the constructor and used by selection to reach the layer groups.
		/// </summary>
		private ChartContext myContext;
		#endregion
	}
}
