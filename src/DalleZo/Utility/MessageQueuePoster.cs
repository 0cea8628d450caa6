using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace DalleZo.Utility
{
	/// <summary>
	/// Runs delegates later on the thread that called Init (the UI thread), through its message
	/// queue. Worker threads hand their results to the UI this way.
	/// </summary>
	public class MessageQueuePoster
	{
		private static Control ourControl;
		private static Thread ourPostingThread;

		private MessageQueuePoster()
		{
		}

		/// <summary>
		/// Makes the calling thread, which runs the message loop, the posting thread.
		/// </summary>
		public static void Init()
		{
			Control control = new Control();
			control.CreateControl();
			// The handle must exist on this thread before other threads post.
			IntPtr handle = control.Handle;
			ourPostingThread = Thread.CurrentThread;
			ourControl = control;
		}

		/// <summary>
		/// True on the thread that posted delegates run on.
		/// </summary>
		public static bool IsPostingThread
		{
			get { return ourPostingThread == Thread.CurrentThread; }
		}

		/// <summary>
		/// The posting thread's invoker, for components that marshal their own calls.
		/// </summary>
		public static ISynchronizeInvoke SynchronizingObject
		{
			get
			{
				CheckInit();
				return ourControl;
			}
		}

		/// <summary>
		/// Queues the call of the delegate with the arguments on the posting thread and returns at
		/// once.
		/// </summary>
		public static void Post(Delegate method, params object[] args)
		{
			Param.NotNull(method);
			CheckInit();
			ourControl.BeginInvoke(method, args);
		}

		/// <summary>
		/// Queues the call so that it runs after the message being handled now.
		/// </summary>
		public static void CallAfterCurrentMessageIsProcessed(Delegate method, params object[] args)
		{
			Post(method, args);
		}

		private static void CheckInit()
		{
			if (ourControl == null)
				throw new InvalidOperationException("MessageQueuePoster.Init has not been called.");
		}
	}
}
