/*
 * Lightweight change notification: a LazyChange holds parameterless handlers and calls them on
 * Fire, and a LazyProperty pairs such a trigger with a resolver that produces a value on demand.
 * SimpleLazyObserver subscribes its OnLazyChange to each trigger and removes those subscriptions
 * in dispose. The resolving subclass gathers triggers from LazyProperty arrays, and the multiplex
 * observer forwards each change to a sink. LazyChangeTest wires four properties from two bags into
 * a counting observer.
 */
using System;

namespace DalleZo.Utility
{
	public class LazyChange
	{
		private LazyChangeEvent oc;
		
		public event LazyChangeEvent Event
		{
			// Adds without a lock: the combined delegate is stored only if oc still holds the
			// value it was built from, and otherwise the loop retries with the newer value. Remove
			// works the same way.
			add
			{
				LazyChangeEvent oldDelegate, thisDelegate, newDelegate;

				do
				{
					oldDelegate = oc;
					thisDelegate = (LazyChangeEvent) Delegate.Combine(oldDelegate, value);
					newDelegate = System.Threading.Interlocked.CompareExchange(
						ref oc, thisDelegate, oldDelegate);
				} while (newDelegate != oldDelegate);
			}
			remove
			{
				LazyChangeEvent oldDelegate, thisDelegate, newDelegate;

				do
				{
					oldDelegate = oc;
					thisDelegate = (LazyChangeEvent) Delegate.Remove(oldDelegate, value);
					newDelegate = System.Threading.Interlocked.CompareExchange(
						ref oc, thisDelegate, oldDelegate);
				} while (newDelegate != oldDelegate);

			}
		}


		/// <summary>
		/// Handlers run synchronously on the calling thread, in the order they were added.
		/// </summary>
		public void Fire()
		{
			if (oc != null)
				oc();
		}
	}

	public class LazyProperty
	{
		public LazyChange Trigger;
		public LazyResolver Resolver;

		public LazyProperty(LazyChange trigger, LazyResolver resolver)
		{
			Trigger = trigger;
			Resolver = resolver;
		}


		/// <summary>
		/// The resolver is invoked with no arguments.
		/// </summary>
		public object Resolve()
		{
			return Resolver.DynamicInvoke(null);
		}
	}

	public abstract class SimpleLazyObserver
	{
		private LazyChange[] myTriggers;

		public SimpleLazyObserver()
		{
		}

		/// <summary>
		/// Each array entry gets its own subscription, so a trigger listed twice calls OnLazyChange
		/// twice for each Fire.
		/// </summary>
		protected void SetTriggers(LazyChange[] triggers)
		{
            Param.check(triggers != null);

			myTriggers = triggers;
			foreach(LazyChange lc in myTriggers)
				lc.Event += new LazyChangeEvent(this.OnLazyChange);
		}

		protected abstract void OnLazyChange();

		/// <summary>
		/// A new delegate for the same instance and method compares equal, so Remove takes out the
		/// handler added in SetTriggers. This must come after SetTriggers, since it walks
		/// myTriggers.
		/// </summary>
		protected void dispose()
		{
			foreach(LazyChange lc in myTriggers)
				lc.Event -= new LazyChangeEvent(this.OnLazyChange);

			myTriggers = null;
		}
	}

	abstract class SimpleLazyResolvingObserver : SimpleLazyObserver
	{
		/// <summary>
		/// Triggers keep the order of lazyProperties, and they are subscribed before any derived
		/// constructor body runs.
		/// </summary>
		public SimpleLazyResolvingObserver(LazyProperty [] lazyProperties)
		{
			Param.check(lazyProperties != null);

			// set up the triggers
			LazyChange [] triggers = new LazyChange[lazyProperties.Length];
			int i=0;
			foreach (LazyProperty lp in lazyProperties)
				triggers[i++] = lp.Trigger;
			SetTriggers(triggers);
		}
	}
	
	class LazyStringMultiplexObserver : SimpleLazyResolvingObserver, IDisposable
	{
		private LazyProperty[] myLazyProperties;
		private LazyChangeEvent mySink;

		public LazyStringMultiplexObserver(LazyProperty[] lazyProperties, LazyChangeEvent sink)
			: base(lazyProperties)
		{
			Param.check(lazyProperties != null);
			Param.check(sink != null);

			myLazyProperties = lazyProperties;
			mySink = sink;
		}

		public LazyProperty[] LazyProperties
		{
			get
			{
				return myLazyProperties;
			}
		}

		public void Dispose()
		{
			dispose();
			mySink=null;
		}

		/// <summary>
		/// Runs once per Fire of any trigger and calls the sink with no arguments.
		/// </summary>
		protected override void OnLazyChange()
		{
			mySink.DynamicInvoke(null);
		}
	}

	class LazyChangeTest
	{
		public LazyChangeTest()
		{}

		/// <summary>
		/// Each bag's Fire raises Foo and then Bar, so the observer's OnLazyChange runs four times
		/// and Counter ends at 4.
		/// </summary>
		static public void run()
		{
			SubjectBag1 bag1 = new SubjectBag1();
			SubjectBag2 bag2 = new SubjectBag2();

			LazyTestObserver o = new LazyTestObserver(
				new LazyProperty[] {
					new LazyProperty(bag1.FooChange, new LazyResolver(bag1.FooProperty)),
					new LazyProperty(bag2.FooChange, new LazyResolver(bag2.FooProperty)),
					new LazyProperty(bag1.BarChange, new LazyResolver(bag1.BarProperty)),
					new LazyProperty(bag2.BarChange, new LazyResolver(bag2.BarProperty)) } );

			bag1.Fire();
            bag2.Fire();
        }

		class SubjectBag1
		{
			public LazyChange FooChange = new LazyChange();
			public LazyChange BarChange = new LazyChange();

			public void Fire()
			{
				FooChange.Fire();
				BarChange.Fire();
			}

			public object FooProperty()
			{
				return "bag1.foo";
			}
			public object BarProperty()
			{
				return "bag1.bar";
			}
		}
		class SubjectBag2
		{
			public LazyChange FooChange = new LazyChange();
			public LazyChange BarChange = new LazyChange();

			public void Fire()
			{
				FooChange.Fire();
				BarChange.Fire();
			}

			public object FooProperty()
			{
				return "bag2.foo";
			}
			public object BarProperty()
			{
				return "bag2.bar";
			}
		}

		class LazyTestObserver : SimpleLazyResolvingObserver
		{
			int myCounter;
			LazyResolver [] myLazyResolvers;

			public LazyTestObserver(LazyProperty[] lazyProperties)
				: base(lazyProperties)
			{
				myLazyResolvers = new LazyResolver[lazyProperties.Length];
				int i=0;
				foreach(LazyProperty lp in lazyProperties)
					myLazyResolvers[i++] = lp.Resolver;
			}

			protected override void OnLazyChange()
			{
				++myCounter;
				foreach(LazyResolver r in myLazyResolvers)
				{
				}
			}

			public int Counter	{ get { return myCounter; } }


		}
	}

}
