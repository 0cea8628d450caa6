namespace DalleZo.Avalanche
{
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Xml.Serialization;

	/// <summary> Profile handling classes </summary>
	///
	public class KeyboardProfile
	{
		[XmlAttribute("Name")]
		public string Name
		{
			get
			{
				return myProfileName;
			}
			set
			{
				myProfileName = value;
			}
		}

		[XmlAttribute("Description")]
		public string Description
		{
			get
			{
				return myProfileDescription;
			}
			set
			{
				myProfileDescription = value;
			}
		}

		[XmlArray("SubProfiles")]
		public Profile[] Profiles
		{
			get
			{
				return myProfiles;
			}
			set
			{
				myProfiles = value;
			}
		}

		public void AssignProfiles(Profile[] prf)
		{
			myProfiles = prf;
		}

		[XmlIgnore]
		public static KeyboardProfile Instance
		{
			get 
			{
				// Created lazily, so an empty profile appears if none was loaded or assigned
				// first.
				if (ourProfile==null)
				{
					ourProfile=new KeyboardProfile();
				}
				return ourProfile;
			}
			set 
			{
				ourProfile=value;
			}
		}

		[XmlIgnore]
		public bool IsChanged
		{
			get
			{
				return myIsChanged;
			}
			set
			{
				myIsChanged=value;
			}
		}

		string myProfileName;
		string myProfileDescription;
		public KeyboardProfile() {}
		Profile[] myProfiles;
		static KeyboardProfile ourProfile;
		bool myIsChanged;
	}

	[XmlRoot("Profile")]
	public class Profile
	{
		public Profile() {;}
		public Profile(string profName)
		{
			myProfileName=profName;
		}

		[XmlAttribute("Name")]
		public string ProfileName
		{
			get
			{
				return myProfileName;
			}
			set
			{
				myProfileName=value;
			}
		}

		[XmlArray(ElementName="KeyActions",IsNullable=true)]
		public KeyboardMapper.KeyboardActionRecord[] KeyboardActions
		{
			get 
			{
				return myKeyboardActions;
			}
			set
			{
				myKeyboardActions=value;
			}
		}

		public void AssignActions(KeyboardMapper.KeyboardActionRecord[] krecs)
		{
			myKeyboardActions=krecs;
		}

		string   myProfileName;
		KeyboardMapper.KeyboardActionRecord[] myKeyboardActions;
	}




	public class KeyboardSettingsHandler :
		DalleZo.Utility.ReflectionCache.IReflectionCacheUser
	{
		//
		// This is our managing object.
		//
		public static KeyboardSettingsHandler Instance=new KeyboardSettingsHandler();

		public DalleZo.Utility.ReflectionCache.RCItemInfo[] RCEnumerate()
		{
			ArrayList retList=new ArrayList();

			FieldInfo[] mFI=FindStaticNamedField("ourKeyBindingList",
				typeof(KeyboardMapper.KeyboardActionRecord[]));
			foreach (FieldInfo m in mFI)
			{
				// A type counts as a screen context only if it declares both a static
				// ourKeyBindingList array and a static string ourContextName; either one alone is
				// ignored.
				FieldInfo mFI2=m.DeclaringType.GetField("ourContextName",
						BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);
				if (mFI2!=null &&
					mFI2.IsStatic &&
					mFI2.MemberType==MemberTypes.Field &&
					mFI2.FieldType==typeof(string))
				{
					retList.Add(new DalleZo.Utility.ReflectionCache.RCItemInfo(mFI2.DeclaringType));
				}

			}
			// One entry per declaring type, in the order fields were found across the local
			// assemblies.
			return((DalleZo.Utility.ReflectionCache.RCItemInfo[])retList.ToArray(
				typeof(DalleZo.Utility.ReflectionCache.RCItemInfo)));

		}


		public string RCClassName
		{
			get
			{
				// This key identifies the cache owner and may differ from the class name.
				return "KeyboardMappingHandler";
			}
		}

		/// <summary>
		/// This is the array of names for the saved profiles.
		/// </summary>
		public string[] KeyProfilesNames
		{
			get 
			{
				return myKeyProfilesNames;
			}
			set
			{
				myKeyProfilesNames=value;
			}
		}
		/// <summary>
		/// This is the array of file paths for the saved profiles.
		/// </summary>
		public System.IO.FileInfo[] KeyProfiles
		{
			get 
			{
				return myKeyProfiles;
			}
			set 
			{
				myKeyProfiles=value;
			}
		}

		/// <summary>
		/// This is the array of actual loaded profiles. If you want to get the data for profiles, get this
		/// array. This is the cache.
		/// </summary>
		public KeyboardProfile[] SavedProfiles
		{
			get
			{
				return myRealProfiles;
			}
			set
			{
				myRealProfiles=value;
			}
		}
		/// <summary>
		/// This is the name of the currently active profile.
		/// </summary>
		public string ActiveKeyProfile
		{
			get 
			{
				return myActiveKeyboardProfile;
			}
			set
			{
				myActiveKeyboardProfile=value;
			}
		}
		/// <summary>
		/// The file extension to use when saving all keyboard profiles
		/// </summary>
		public static string ProfileExtension
		{
			get
			{
				return "kst";
			}
		}

		public static string KeyFactoryDefaultProfile
		{
			get
			{
				// The file name of the factory default profile, which is "default.kst".
				return "default."+ProfileExtension;
			}
		}

		public static string KeyProfileDefaultStorage
		{
			get
			{
				return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)+@"\DalleZo Workstation Data\Keyboard profiles\";
			}
		}
		/// <summary>
		/// Called to initialize the keyboard profile array and load available profiles (if any)
		/// </summary>
		/// <param name="dataPathFolder"></param>
		public void InitKeyProfiles(string dataPathFolder)
		{
			System.IO.DirectoryInfo kprDir=new System.IO.DirectoryInfo(dataPathFolder);

			//
			// See if we have those profiles files on the disk to load from
			//
			if (kprDir.Exists)
			{
				myKeyProfiles=kprDir.GetFiles("*."+ProfileExtension);
				if (myKeyProfiles!=null && myKeyProfiles.Length>0)
				{
					//
					// Load the files into profile array
					//
					int i=0;
					
					myRealProfiles=new KeyboardProfile[myKeyProfiles.Length];
					myKeyProfilesNames=new string[myKeyProfiles.Length];
					
					foreach (System.IO.FileInfo finfo in myKeyProfiles)
					{
						// A file that fails to load leaves a null entry here, so SavedProfiles and
						// KeyProfilesNames stay the same length and share one index.
						myRealProfiles[i]=LoadProfile(finfo.FullName);
						myKeyProfilesNames[i]=finfo.Name;
						i++;
					}
				}
				else
				{
					InitDefaultProfile();
				}
			}
			else
			{
				InitDefaultProfile();
			}

		}

		public void RefreshKeyProfiles(string dataPathFolder)
		{
			System.IO.DirectoryInfo kprDir=new System.IO.DirectoryInfo(dataPathFolder);

			//
			// See if we have those profiles files on the disk to load from
			//
			if (kprDir.Exists)
			{
				myKeyProfiles=kprDir.GetFiles("*."+ProfileExtension);
				// If the folder is empty or missing, the old lists are left as they were rather
				// than cleared.
				if (myKeyProfiles!=null && myKeyProfiles.Length>0)
				{
					//
					// Load the files into profile array
					//
					int i=0;
					
					// Only the names are rebuilt. SavedProfiles keeps the objects from the last
					// InitKeyProfiles, and its indexes may no longer match these names.
					myKeyProfilesNames=new string[myKeyProfiles.Length];
					
					foreach (System.IO.FileInfo finfo in myKeyProfiles)
					{
						myKeyProfilesNames[i]=finfo.Name;
						i++;
					}
				}
			}
		}
		public void RefreshKeyProfiles()
		{
			RefreshKeyProfiles(KeyProfileDefaultStorage);
		}
		public void InitKeyProfiles()
		{
			InitKeyProfiles(KeyProfileDefaultStorage);
		}

		public void SaveKeyProfile(string profile)
		{
			//
			// Get the data from cache and save it
			//
			ArrayList allprfs=new ArrayList();
			foreach (Type tp in GetCachedTypes())
			{
				FieldInfo fp=tp.GetField("ourContextName",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);
				FieldInfo fkey=tp.GetField("ourKeyBindingList",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);

				// The binding arrays are stored by reference, so the profile shares the live
				// arrays until it is serialized.
				Profile prf=new Profile(fp.GetValue(null).ToString());
				prf.KeyboardActions=fkey.GetValue(null) as KeyboardMapper.KeyboardActionRecord[];
				
				allprfs.Add(prf);
			}
			KeyboardProfile.Instance.Profiles=((Profile[])allprfs.ToArray(typeof(Profile)));
			// A name is set only when none exists, so saving an instance that has a name keeps it.
			if (KeyboardProfile.Instance.Name==null)
			{
				KeyboardProfile.Instance.Name="Default";
			}
			SaveKeyProfileData(KeyboardProfile.Instance,profile);
		}

		public void SaveKeyProfileData(KeyboardProfile profile, string where)
		{
			System.IO.FileStream fs=null;
			System.Xml.Serialization.XmlSerializer ser=null;
			System.Xml.XmlTextWriter xtw=null;

			System.IO.FileInfo kf=new System.IO.FileInfo(where);
			// The parent folder is created on first save, so a profile can be written before the
			// per-user folder exists.
			if ((!kf.Exists) && (!kf.Directory.Exists))
			{
				kf.Directory.Create();
			}
			try
			{
				// FileMode.Create truncates an existing file before serializing. A failure partway
				// leaves a partial file, and the error is passed on to the caller.
				fs=new System.IO.FileStream(where,System.IO.FileMode.Create);
				ser=new XmlSerializer(typeof(KeyboardProfile));
				xtw=new System.Xml.XmlTextWriter(fs,System.Text.Encoding.UTF8);
				xtw.Formatting=System.Xml.Formatting.Indented;
				xtw.WriteStartDocument(true);
				ser.Serialize(xtw,profile);
				xtw.WriteEndDocument();

			}
			catch
			{
				throw;
			}
			finally
			{
				// Closing the writer also closes the underlying stream. If the writer was never
				// created, the stream is not closed here.
				if (xtw!=null)
				{
					xtw.Flush();
					xtw.Close();
				}
			}
		}

		private KeyboardProfile LoadProfile(string profile)
		{
			System.IO.FileStream fs=null;
			System.Xml.Serialization.XmlSerializer ser=null;
			System.Xml.XmlReader xtr=null;
			KeyboardProfile retVal=new KeyboardProfile();
		
			try 
			{
				fs=new System.IO.FileStream(profile,System.IO.FileMode.Open);
				ser=new XmlSerializer(typeof(KeyboardProfile));
				System.Xml.XmlTextReader textReader=new System.Xml.XmlTextReader(fs);
				// A null resolver stops the reader from fetching external entities or DTDs named
				// in the profile file.
				textReader.XmlResolver=null;
				xtr=textReader;

				retVal=(KeyboardProfile) ser.Deserialize(xtr);
			}
			catch
			{
				// Any read or parse failure gives null instead of throwing.
				return null;
			}
			finally
			{
				if (xtr!=null)
				{
					xtr.Close();
				}
			}
			return retVal;
		}

		private void SaveDataToProfile()
		{
			//
			// Get the data from cache and save it
			//
			ArrayList allprfs=new ArrayList();
			foreach (Type tp in GetCachedTypes())
			{
				FieldInfo fp=tp.GetField("ourContextName",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);
				FieldInfo fkey=tp.GetField("ourKeyBindingList",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);

				Profile prf=new Profile(fp.GetValue(null).ToString());
				prf.KeyboardActions=fkey.GetValue(null) as KeyboardMapper.KeyboardActionRecord[];
				
				allprfs.Add(prf);
			}
			KeyboardProfile.Instance.Profiles=((Profile[])allprfs.ToArray(typeof(Profile)));
		}
		public void InitDefaultProfile()
		{
			//
			// Schedule the unsaved default profile
			//
			SaveDataToProfile();
			KeyboardProfile.Instance.Name="Default profile";
			KeyboardProfile.Instance.Description="Factory default keyboard settings";
		}
		public void ApplyProfile(KeyboardProfile kpf)
		{
			foreach (Type tp in GetCachedTypes())
			{
				FieldInfo fp=tp.GetField("ourContextName",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);
				FieldInfo fkey=tp.GetField("ourKeyBindingList",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);

				// Find the subprofile...
				foreach (Profile prf in kpf.Profiles)
				{
					if (prf.ProfileName==fp.GetValue(null).ToString())
					{
						fkey.SetValue(null,prf.KeyboardActions);
						break;
					}
				}
			}
			KeyboardProfile.Instance=kpf;
		}

		public void LoadKeyProfile(string profile)
		{
			System.IO.FileStream fs=null;
			System.Xml.Serialization.XmlSerializer ser=null;
			System.Xml.XmlReader xtr=null;
		
			try 
			{
				fs=new System.IO.FileStream(profile,System.IO.FileMode.Open);
				ser=new XmlSerializer(typeof(KeyboardProfile));
				// A null resolver stops the reader from fetching external entities or DTDs named
				// in the profile file.
				System.Xml.XmlTextReader textReader=new System.Xml.XmlTextReader(fs);
				textReader.XmlResolver=null;
				xtr=textReader;

				// The instance is replaced only when deserialization succeeds. On failure the live
				// bindings are snapshotted as a new default instead, and no file is written over.
				KeyboardProfile.Instance=(KeyboardProfile) ser.Deserialize(xtr);
			}
			catch
			{
				//
				// If there are errors, revert to the default profile. Note, that the default profile shall not be
				// overwritten in such case.
				//
				InitDefaultProfile();
				return;
			}
			finally
			{
				if (xtr!=null)
				{
					xtr.Close();
				}
			}
			// Each context takes the first subprofile whose name equals its ourContextName. A
			// context with no match keeps its current bindings, so a profile that lacks a context
			// leaves that context unchanged rather than cleared.
			foreach (Type tp in GetCachedTypes()) 
			{
				FieldInfo fp=tp.GetField("ourContextName",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);
				FieldInfo fkey=tp.GetField("ourKeyBindingList",BindingFlags.NonPublic|BindingFlags.Public|BindingFlags.Static);

				// Find the subprofile...
				foreach (Profile prf in KeyboardProfile.Instance.Profiles)
				{
					if (prf.ProfileName==fp.GetValue(null).ToString())
					{
						fkey.SetValue(null,prf.KeyboardActions);
						break;
					}
				}
			}
		}
		private Type[] GetCachedTypes()
		{
			ArrayList retList=new ArrayList();
			DalleZo.Utility.ReflectionCache.RCItemInfo[] RCItems=
				DalleZo.Utility.ReflectionCache.ReflectionCache.Instance.GetRCItems(this);
			foreach (DalleZo.Utility.ReflectionCache.RCItemInfo rci in RCItems)
			{
				retList.Add(rci.CreateType());
			}
			return((Type[])retList.ToArray(typeof(Type)));
		}

		// 
		// This magic function returns all instances of exactly named fields
		//
		private static FieldInfo[] FindStaticNamedField(string fieldName,Type inType)
		{
			ArrayList retValue=new ArrayList();
			foreach (Assembly assm in 
				DalleZo.Utility.ReflectionCache.ReflectionCache.Instance.GetLocalAssemblies())
			{
				try
				{
					Type[] incl_types=assm.GetTypes();
					foreach (Type t in incl_types)
					{
						// Only static fields are searched, so a public instance field with this
						// name is ignored.
						FieldInfo fp=t.GetField(fieldName,BindingFlags.NonPublic|BindingFlags.Static);
						if (fp!=null &&
							fp.IsStatic &&
							fp.MemberType==MemberTypes.Field &&
							fp.FieldType==inType)
						{
							retValue.Add(fp);
						}
					}
				}
				catch (ReflectionTypeLoadException) 
				{}
			}
			return((FieldInfo[])retValue.ToArray(typeof(FieldInfo)));
		}
		//
		// These are lists of available profiles from the defatult location.
		//
		private string[] myKeyProfilesNames;
		private System.IO.FileInfo[] myKeyProfiles;
		KeyboardProfile[] myRealProfiles;

		//
		// This is the name of the profile currently in use.
		//
		private string myActiveKeyboardProfile;
	}

}
