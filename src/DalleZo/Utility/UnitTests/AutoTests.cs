/*
 * Finds methods marked UnitTest in the local assemblies and records each as a declaring type and
 * method name through the reflection cache. GetMethods turns the cached entries back into
 * MethodInfo objects.
 */
using System;
using System.Collections;
using System.Reflection;

using DalleZo.Utility.ReflectionCache;

namespace DalleZo.Utility.UnitTests
{
	[AttributeUsage(AttributeTargets.Method)]
	public class UnitTestAttribute : Attribute
	{
		public UnitTestAttribute()
		{
		}
	}

	public class UnitTestRunner
	{
		public static void RunUnitTests()
		{
		}
	}

	public class UnitTestsInfo : ReflectionCache.IReflectionCacheUser
	{
		public readonly static UnitTestsInfo Instance = new UnitTestsInfo();

		// IReflectionCacheUser

		public string RCClassName
		{
			get { return "UnitTests"; }
		}

		/// <summary>
		/// Makes two scans per module. The first covers the module's global methods, and the second
		/// covers the static methods of every type, so instance methods marked UnitTest are not
		/// collected. Any reflection failure, such as a type that cannot load, is rethrown with the
		/// assembly's name attached.
		/// </summary>
		public RCItemInfo[] RCEnumerate()
		{
			ArrayList arrList = new ArrayList();

			Assembly[] assemblyArr = ReflectionCache.ReflectionCache.Instance.GetLocalAssemblies();
			foreach (Assembly assembly in assemblyArr)
			{
				try
				{
					Module[] modules = assembly.GetModules();

					foreach (Module module in modules)
					{
						MethodInfo[] methodInfoArr = module.GetMethods();
						foreach (MethodInfo methodInfo in methodInfoArr)
						{
							object[] attrArr = methodInfo.GetCustomAttributes(typeof(UnitTestAttribute), true);
							if (attrArr.Length > 0)
							{
								RCMemberInfo rci = new RCMemberInfo(methodInfo.DeclaringType, methodInfo.Name);
								arrList.Add(rci);
							}
						}

						Type [] types = module.GetTypes();
						foreach (Type type in types)
						{
							MethodInfo[] mii = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
							foreach (MethodInfo methodInfo in mii)
							{
								object[] attrArr = methodInfo.GetCustomAttributes(typeof(UnitTestAttribute), true);
								if (attrArr.Length > 0)
								{
									RCMemberInfo rci = new RCMemberInfo(methodInfo.DeclaringType, methodInfo.Name);
									arrList.Add(rci);
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Error processing " + assembly.GetName(), ex);
				}
			}

			RCItemInfo [] rcia = (RCItemInfo[]) arrList.ToArray(typeof(RCItemInfo));
			return rcia;
		}

		/// <summary>
		/// Assumes every cached item is an RCMemberInfo, as RCEnumerate produces. Only static
		/// methods are looked up, and an overloaded name makes GetMethod throw
		/// AmbiguousMatchException.
		/// </summary>
		public MethodInfo[] GetMethods()
		{
			RCItemInfo [] rcia = ReflectionCache.ReflectionCache.Instance.GetRCItems(this);

			MethodInfo [] mia = new MethodInfo[rcia.Length];

			for (int i = 0; i < rcia.Length; i++)
			{
				RCMemberInfo rci = rcia[i] as RCMemberInfo;
				MethodInfo mi = rci.CreateType().GetMethod(rci.MemberName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
				mia[i] = mi;
			}

			return mia;
		}
	}
}
