using System.IO;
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
	}
}
