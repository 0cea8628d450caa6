/*
 * Wires each method marked with ListensTo to an event on an object held in a field or property of
 * the given instance, or removes that wiring. Bind and Unbind differ only in the step they pass to
 * Process, which does all the reflection. Process builds one delegate per attribute, with the
 * instance as its target. Several attributes on one method give several subscriptions.
 */
using System;
using System.Reflection;

namespace DalleZo.Utility
{
	/// <summary>
	/// The attribute may be repeated on one method. MemberName names a field or property of the
	/// declaring type, and EventName names a public event on the runtime type of that member's
	/// value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	[Serializable]
	public class ListensToAttribute : Attribute
	{
		public readonly string MemberName;
		public readonly string EventName;

		public ListensToAttribute(string memberName, string eventName)
		{
			Param.NotNull(memberName, eventName);

			MemberName = memberName;
			EventName = eventName;
		}
	}

	public class EventBinder
	{
		public static void Bind(object obj, Type t)
		{
			Param.NotNull(obj, t);

			Process(obj, t, new ProcessEvent(AddEventHandler));
		}

		public static void Unbind(object obj, Type t)
		{
			Param.NotNull(obj, t);

			Process(obj, t, new ProcessEvent(RemoveEventHandler));
		}

		private delegate void ProcessEvent(EventInfo eventInfo, object source, Delegate dlgt);

		/// <summary>
		/// The instance must be assignable to t. Only methods declared on t itself are scanned, so
		/// methods inherited from a base type are not wired unless that base type is passed in a
		/// separate call.
		/// </summary>
		private static void Process(object obj, Type t, ProcessEvent pe)
		{
			Param.Check(t.IsAssignableFrom(obj.GetType()));

			MethodInfo [] methodInfoArr = t.GetMethods(
					BindingFlags.DeclaredOnly |
					BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			foreach (MethodInfo mii in methodInfoArr)
			{
				object[] attrArr = mii.GetCustomAttributes(typeof(ListensToAttribute), false);
				foreach (ListensToAttribute attr in attrArr)
				{
					object source = null;

					// A field takes precedence over a property with the same name.
					FieldInfo fi = t.GetField(attr.MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
					if (fi == null)
					{
						PropertyInfo pi = t.GetProperty(attr.MemberName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
						source = pi.GetValue(obj, null);
					}
					else
					{
						source = fi.GetValue(obj);
					}

					// A member that is still null when this runs is skipped without notice, so its
					// events stay unwired.
					if (source != null)
					{
						EventInfo ei = source.GetType().GetEvent(attr.EventName, BindingFlags.Instance | BindingFlags.Public);
						Param.NotNull(ei);

						Type handlerType = ei.EventHandlerType;
						// The delegate is built through its (object, IntPtr) constructor from the
						// method's function pointer, with the instance as its target.
						ConstructorInfo ci = handlerType.GetConstructor(new Type [] {typeof(object), typeof(IntPtr) });
						Delegate dlgt = (Delegate) ci.Invoke(new object [] {obj, mii.MethodHandle.GetFunctionPointer()});

						pe(ei, source, dlgt);
					}
				}
			}
		}

		private static void AddEventHandler(EventInfo eventInfo, object source, Delegate dlgt)
		{
			eventInfo.AddEventHandler(source, dlgt);
		}

		private static void RemoveEventHandler(EventInfo eventInfo, object source, Delegate dlgt)
		{
			eventInfo.RemoveEventHandler(source, dlgt);
		}
	}
}
