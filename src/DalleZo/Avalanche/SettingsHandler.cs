using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using DalleZo.Utility.ReflectionCache;
using DalleZo.Utility.Serialization;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// Workspace settings of parts that are not windows. Each subclass declares
	/// private static SaveSettings(IFormatter, Stream), LoadSettings(IFormatter, Stream) and
	/// ResetSettings(). Instance finds the subclasses through the reflection cache and keeps each
	/// one's settings in the workspace as a block of its own, under the subclass's full name, so a
	/// workspace can be read before its settings are applied and blocks of absent subclasses are
	/// written back unchanged.
	/// </summary>
	public class SettingsHandler : IReflectionCacheUser
	{
		#region MyHashtable
		/// <summary>
		/// Settings blocks read from a workspace, by subclass name.
		/// </summary>
		[Serializable]
		public class MyHashtable : Hashtable
		{
			public MyHashtable()
			{
			}

			protected MyHashtable(SerializationInfo info, StreamingContext context) : base(info, context)
			{
			}
		}
		#endregion // MyHashtable

		#region Fields
		public static readonly SettingsHandler Instance = new SettingsHandler();

		private const BindingFlags STATIC_MEMBERS = BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public;
		private Type[] myHandlerTypes = null;
		private MyHashtable myUnknownData = new MyHashtable();
		#endregion // Fields

		#region IReflectionCacheUser Members
		public string RCClassName
		{
			get { return "SettingsHandler"; }
		}

		public RCItemInfo[] RCEnumerate()
		{
			ArrayList result = new ArrayList();
			foreach (Assembly assembly in ReflectionCache.Instance.GetLocalAssemblies())
			{
				foreach (Type type in assembly.GetExportedTypes())
				{
					if (type.IsSubclassOf(typeof(SettingsHandler)))
					{
						result.Add(new RCItemInfo(type));
					}
				}
			}
			return (RCItemInfo[])result.ToArray(typeof(RCItemInfo));
		}
		#endregion // IReflectionCacheUser Members

		#region Settings
		/// <summary>
		/// Every subclass returns to its defaults and blocks kept for absent subclasses are dropped.
		/// </summary>
		public void ResetData()
		{
			myUnknownData.Clear();
			foreach (Type type in HandlerTypes)
			{
				Invoke(type, "ResetSettings", new object[0]);
			}
		}

		/// <summary>
		/// Gives each subclass its block; a subclass with no block keeps its current settings.
		/// </summary>
		public void SetData(MyHashtable data)
		{
			if (data == null)
				return;
			Hashtable unknown = (Hashtable)data.Clone();
			foreach (Type type in HandlerTypes)
			{
				HierarchicalXmlFormatter block = (HierarchicalXmlFormatter)data[type.FullName];
				if (block != null)
				{
					block.BeginRead();
					try
					{
						Invoke(type, "LoadSettings", new object[] { block, block.ReadStream });
					}
					finally
					{
						block.EndRead();
					}
					unknown.Remove(type.FullName);
				}
			}
			foreach (DictionaryEntry entry in unknown)
			{
				myUnknownData[entry.Key] = entry.Value;
			}
		}

		/// <summary>
		/// Writes the number of blocks, then per block the subclass name and its settings.
		/// </summary>
		public void SaveData(IFormatter formatter, Stream stream)
		{
			Type[] types = HandlerTypes;
			formatter.Serialize(stream, types.Length + myUnknownData.Count);
			foreach (Type type in types)
			{
				HierarchicalXmlFormatter block = new HierarchicalXmlFormatter();
				block.BeginWrite("Settings");
				Invoke(type, "SaveSettings", new object[] { block, block.WriteStream });
				block.EndWrite();
				formatter.Serialize(stream, type.FullName);
				formatter.Serialize(stream, block);
			}
			foreach (DictionaryEntry entry in myUnknownData)
			{
				formatter.Serialize(stream, entry.Key);
				formatter.Serialize(stream, entry.Value);
			}
		}

		/// <summary>
		/// Reads what SaveData wrote, without applying it.
		/// </summary>
		public static MyHashtable LoadData(IFormatter formatter, Stream stream)
		{
			MyHashtable result = new MyHashtable();
			int count = (int)formatter.Deserialize(stream);
			for (int i = 0; i < count; i++)
			{
				string name = (string)formatter.Deserialize(stream);
				result[name] = formatter.Deserialize(stream);
			}
			return result;
		}
		#endregion // Settings

		#region Private members
		private Type[] HandlerTypes
		{
			get
			{
				if (myHandlerTypes == null)
				{
					ArrayList types = new ArrayList();
					foreach (RCItemInfo item in ReflectionCache.Instance.GetRCItems(this))
					{
						Type type = item.CreateType();
						if (type != null)
							types.Add(type);
					}
					myHandlerTypes = (Type[])types.ToArray(typeof(Type));
				}
				return myHandlerTypes;
			}
		}

		/// <summary>
		/// A subclass that does not declare the method is skipped.
		/// </summary>
		private static void Invoke(Type type, string methodName, object[] args)
		{
			MethodInfo method = type.GetMethod(methodName, STATIC_MEMBERS | BindingFlags.DeclaredOnly);
			if (method != null)
			{
				try
				{
					method.Invoke(null, args);
				}
				catch (TargetInvocationException e)
				{
					throw e.InnerException;
				}
			}
		}
		#endregion // Private members
	}
}
