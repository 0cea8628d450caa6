/*
 * Two abstract bases for hosted chart components. The first exposes a change event, raised
 * whenever focus is gained or lost, so listeners can re-read NeedsFocusRectangle and
 * NeedsSelectionRectangle. The second holds a ChartColors object and stays subscribed to its
 * Changed event, so color changes trigger Invalidate. That subscription moves with each new
 * ChartColors assignment and is dropped on dispose.
 */
using System;
using System.Drawing;

using DalleZo.Windows.Forms.Utility;
using DalleZo.Utility;
using DalleZo.Utility.Undo;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche.Charts
{
	/// <summary>
	/// Summary description for FousableAndSelectableHostedComponent.
	/// </summary>
	public abstract class FousableAndSelectableHostedComponent:HostedComponent, FocusableAndSelectable
	{
        //
        //	Constructor(s)
        //
		public FousableAndSelectableHostedComponent(ComponentHost host): base(host)
		{	}

        //
        // FocusSelectableProperty	Events
        //
        FocusableAndSelectableChanged dg=null;
        [NonSerializedEvent]
        public event FocusableAndSelectableChanged FocusableAndSelectableChanged 
        {
            add
            {
                // Lock-free add: combine onto the delegate just read, then publish with
                // CompareExchange only if dg still holds that value; if another thread changed it
                // first, CompareExchange returns the newer list and the loop retries from it.
                FocusableAndSelectableChanged current = dg;
                FocusableAndSelectableChanged previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<FocusableAndSelectableChanged>(ref dg, (FocusableAndSelectableChanged)System.Delegate.Combine(previous, value), previous);
                } while (current != previous);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove; removing a handler that is not in
                // the list yields the same list, so with no concurrent change the loop ends after
                // one pass.
                FocusableAndSelectableChanged current = dg;
                FocusableAndSelectableChanged previous;
                do
                {
                    previous = current;
                    current = System.Threading.Interlocked.CompareExchange<FocusableAndSelectableChanged>(ref dg, (FocusableAndSelectableChanged)System.Delegate.Remove(previous, value), previous);
                } while (current != previous);
            }
        }
        public void FireFocusableAndSelectableChanged() 
        {
            if(dg!=null)
                dg(this);
        }
		//
		//	Override(s)
		//
		public virtual bool NeedsSelectionRectangle
		{
			get
			{
				// Default is no selection rectangle; subclasses override to request one.
				return false;
			}
		}

		public virtual bool NeedsFocusRectangle
		{
			get
			{
				// Tracks focus directly, which is why focus changes raise
				// FocusableAndSelectableChanged.
				return Focused;
			}
		}

		public override void OnGotFocus(System.EventArgs e) 
        {
            base.OnGotFocus (e);
            // Lets listeners re-query NeedsFocusRectangle after the focus change.
            FireFocusableAndSelectableChanged();
        }
        public override void OnLostFocus(EventArgs e) 
        {
            base.OnLostFocus (e);
            FireFocusableAndSelectableChanged();
        }
	}
	
	/// <summary>
	/// Summary description for ChartingComponent.
	/// </summary>
	public abstract class ChartingComponent : FousableAndSelectableHostedComponent, DomObject
	{
        //
        //	Constructor(s)
        //
        protected ChartingComponent(ComponentHost host, ChartColors chartColors) : base(host)
        {
            myChartColors = chartColors;
            // Any later ChartColors change repaints this component through OnChartColorsChanged.
            myChartColors.Changed += OnChartColorsChanged;
        }
        protected virtual void OnChartColorsChanged()
        { Invalidate(); }

        //
        //	Property	Method(s)
        //	
        public Font Font 
        { 
            get
            { 
                // With no colors assigned, falls back to the shared menu font.
                return myChartColors!=null?myChartColors.Font: MenuFont.Instance;
            }
        }

        //
        //	Data	Member(s)
        //
		private ChartColors				myChartColors;

        //
		//	Property	Method(s)
		//
		public ChartColors ChartColors
		{
			get
			{
                return myChartColors;
			}
			set
			{
                // Detach from the old colors first, so its later changes no longer invalidate this
                // component.
                if(null!=myChartColors)
                    myChartColors.Changed-=this.OnChartColorsChanged;
                myChartColors=value;
                if(null!=myChartColors)
                    myChartColors.Changed+=this.OnChartColorsChanged;
			}
		}

        //
        //	Override(s)
        //

        public override void OnDisposed() 
        {
            base.OnDisposed ();

            // Drop the subscription so the colors object stops calling into a disposed component.
            if(null!=myChartColors)
                myChartColors.Changed-=this.OnChartColorsChanged;
        }
    }
}
