using System;
using System.IO;
using System.Reflection;
using AvalancheUI;
using DalleZo.Utility.ReflectionCache;
using Xunit;

namespace Avalanche.Tests
{
	public class ReflectionCacheTests
	{
		private class User : IReflectionCacheUser
		{
			public int Enumerations;

			public string RCClassName
			{
				get { return "TestUser"; }
			}

			public RCItemInfo[] RCEnumerate()
			{
				++Enumerations;
				return new RCItemInfo[] { new RCItemInfo(typeof(ReflectionCacheTests)), new RCMemberInfo(typeof(string), "Length") };
			}
		}

		[Fact]
		public void ManifestIsWrittenAndReadBackWithoutEnumeratingAgain()
		{
			string manifest = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ReflectionManifest.xml");
			string saved = File.Exists(manifest) ? File.ReadAllText(manifest) : null;
			try
			{
				User writingUser = new User();
				ReflectionCache writing = new ReflectionCache();
				writing.Register(writingUser);
				writing.Recreate();
				Assert.Equal(1, writingUser.Enumerations);
				Assert.Contains("TestUser", File.ReadAllText(manifest));

				// A fresh cache finds the user's items in the manifest, with the same files beside
				// the executable, so the user isn't asked again.
				User readingUser = new User();
				ReflectionCache reading = new ReflectionCache();
				reading.Register(readingUser);
				reading.Init();
				RCItemInfo[] items = reading.GetRCItems(readingUser);
				Assert.Equal(0, readingUser.Enumerations);
				Assert.Equal(2, items.Length);
				Assert.Equal(typeof(ReflectionCacheTests), items[0].CreateType());
				Assert.Equal("Length", ((RCMemberInfo)items[1]).MemberName);
				Assert.Equal(typeof(string), items[1].CreateType());
			}
			finally
			{
				if (saved != null)
					File.WriteAllText(manifest, saved);
				else
					File.Delete(manifest);
			}
		}

		/// <summary>
		/// The program's entry point with /RMGEN, in an application domain of its own, so that the
		/// program's singletons are made there; a message box it shows is closed.
		/// </summary>
		public class Rmgen : MarshalByRefObject
		{
			public int Run()
			{
				// The scan of the assemblies beside the executable (the test host) is given the
				// program's assembly.
				typeof(ReflectionCache).GetField("myLocalAssemblies", BindingFlags.NonPublic | BindingFlags.Instance)
					.SetValue(ReflectionCache.Instance, new[] { typeof(AvalancheApp).Assembly });
				int result = 1;
				Dialogs.Answering(() => result = AvalancheApp.Main(new[] { "/RMGEN" }), dialog => dialog.Close());
				return result;
			}
		}

		[Fact]
		public void RmgenWritesTheManifestOfTheProgramWithoutItsPortInTheRegistry()
		{
			string manifest = Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "ReflectionManifest.xml");
			string saved = File.Exists(manifest) ? File.ReadAllText(manifest) : null;
			try
			{
				File.Delete(manifest);
				AppDomain domain = AppDomain.CreateDomain("rmgen", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
				try
				{
					Assert.Equal(0, ((Rmgen)domain.CreateInstanceAndUnwrap(typeof(Rmgen).Assembly.FullName, typeof(Rmgen).FullName)).Run());
					// The start-up mutex is let go, so that a later start gets it at once.
					bool free = false;
					System.Threading.Thread later = new System.Threading.Thread(() =>
					{
						using (System.Threading.Mutex mutex = new System.Threading.Mutex(false, "10C1139E-F80E-48d6-A7CD-CA1E39251874"))
						{
							free = mutex.WaitOne(0);
							if (free)
								mutex.ReleaseMutex();
						}
					});
					later.Start();
					later.Join();
					Assert.True(free, "the start-up mutex is still held after /RMGEN");
				}
				finally
				{
					AppDomain.Unload(domain);
				}
				Assert.Contains("CreateKit_Quantum", File.ReadAllText(manifest));
			}
			finally
			{
				if (saved != null)
					File.WriteAllText(manifest, saved);
				else
					File.Delete(manifest);
			}
		}
	}
}
