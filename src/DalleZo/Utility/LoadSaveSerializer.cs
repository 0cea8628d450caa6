#region using directives

using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Collections.Generic;
using System.Collections;

using DalleZo.Utility;
using DalleZo.Utility.Serialization;

#endregion

namespace DalleZo.Utility
{
	/// <summary>
	/// Provides helper class for serializing several relative non serializable objects over same stream.
	/// Most probably relationships can not be saved correctly by this way 
	/// if calling assemblies different from saving and loading objects.
	/// </summary>
	public class LoadSaveSerializer : IDisposable
	{
		//*********************************************************************
		/// <summary>
		/// Creates serializer working with given formatter over given stream
		/// </summary>
		//*********************************************************************
		public LoadSaveSerializer(IFormatter formatter, Stream stream)
		{
			myFormatter		= formatter;
			myStream		= stream;
		}
		
		//*********************************************************************
		/// <summary>
		/// Releases references to formatter and stream
		/// </summary>
		//*********************************************************************
		public void Dispose()
		{
			myFormatter		= null;
			myStream		= null;
		}

		//*********************************************************************
		/// <summary>
		/// Saves one object
		/// </summary>
		//*********************************************************************
		public void Save(ILoadSave obj)
		{
			// The full type name is written ahead of the object's own data. Load reads it back
			// first to decide which type to construct.
			string objType = obj.GetType().FullName;
			myFormatter.Serialize(myStream, objType);
			obj.Save(myFormatter, myStream);
		}
		
		//*********************************************************************
		/// <summary>
		/// Loads one object
		/// </summary>
		//*********************************************************************
		public ILoadSave Load()
		{
			// GetCallingAssembly is taken here so that the caller's assembly can resolve type
			// names that Type.GetType alone cannot find.
			setCallingAssembly(Assembly.GetCallingAssembly());
			string	typeStr = (string)myFormatter.Deserialize(myStream);
			Type  objType = Type.GetType(typeStr);
			if (objType == null && ourSavedCallingAssembly != null)
				objType = ourSavedCallingAssembly.GetType(typeStr);
            
			// The saved type must have a public parameterless constructor. The instance then fills
			// itself from the stream.
			ConstructorInfo ci  = objType.GetConstructor(Type.EmptyTypes);
			object			obj = ci.Invoke(null);
			ILoadSave		loadSaveObj = (ILoadSave)obj;
			loadSaveObj.Load(myFormatter, myStream);
			return loadSaveObj;
		}

		//*********************************************************************
		/// <summary>
		/// Saves one object via given formatter to given stream
		/// </summary>
		//*********************************************************************
		public static void Save(IFormatter formatter, Stream stream, ILoadSave lsObj)
		{
			LoadSaveSerializer lsSer = new LoadSaveSerializer(formatter, stream);
			lsSer.Save(lsObj);
		}

		//*********************************************************************
		/// <summary>
		/// Loads one object via given formatter from given stream
		/// </summary>
		//*********************************************************************
		public static ILoadSave Load(IFormatter formatter, Stream stream)
		{
			setCallingAssembly(Assembly.GetCallingAssembly());
			LoadSaveSerializer lsSer= new LoadSaveSerializer(formatter, stream);
			return lsSer.Load();
		}
		
		//*********************************************************************
		/// <summary>
		/// Saves one object via given formatter to given file name.
		/// </summary>
		//*********************************************************************
		public static bool SaveToFile(IFormatter formatter, string fileName, ILoadSave lsObj)
		{
            bool result = false;
            try
            {
                // FileMode.Create overwrites an existing file.
                using (Stream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    // The XML formatter needs BeginWrite and EndWrite around the save so that its
                    // document is opened and completed in the file.
                    if(formatter is HierarchicalXmlFormatter)
                    {
                        HierarchicalXmlFormatter xmlWriter = formatter as HierarchicalXmlFormatter;
                        xmlWriter.BeginWrite(fileStream);
                        Save(formatter, fileStream, lsObj);
                        xmlWriter.EndWrite();
                        fileStream.Close();
                        result = true;
                    }
                    else
                    {
                        Save(formatter, fileStream, lsObj);
                        fileStream.Close();
                        result = true;
                    }
                }
            }
            catch {}
            return result;
        }
        
        //*********************************************************************
		/// <summary>
		/// Loads one object given formatter from given file name.
		/// </summary>
		//*********************************************************************
		public static ILoadSave LoadFromFile(IFormatter formatter, string fileName)
		{
			// The assembly is recorded here, before nested calls run from inside this assembly, so
			// the caller's assembly stays the one used to resolve types.
			setCallingAssembly(Assembly.GetCallingAssembly());
            ILoadSave result = null;
            try
            {
                using (Stream fileStream = new FileStream(fileName, FileMode.Open))
                {
                    if (formatter is HierarchicalXmlFormatter)
                    {
                        HierarchicalXmlFormatter xmlWriter = formatter as HierarchicalXmlFormatter;
                        xmlWriter.BeginRead(fileStream);
                        result = Load(formatter, fileStream);
                        xmlWriter.EndRead();
                        fileStream.Close();
                    }
                    else
                    {
                        result = Load(formatter, fileStream);
                        fileStream.Close();
                    }
                }
            }
            catch { }
            return result;
		}

		//*********************************************************************
		/// <summary>
		/// Saves one object via given formatter to given file name.
		/// </summary>
		//*********************************************************************
		public static bool SaveNamedToFile(IFormatter formatter, string dirName, string fileExt, INamedLoadSave nlsObj)
		{
			if(!Directory.Exists(dirName))
				Directory.CreateDirectory(dirName);
			// The name becomes the file name, so it should pass IsNameValid. For example, name
			// "Trend" with extension "sty" gives "Trend.sty" in dirName.
			string	fileName = Path.Combine(dirName, nlsObj.Name + "." + fileExt);
			return SaveToFile(formatter, fileName, nlsObj);
		}
		
		//*********************************************************************
		/// <summary>
		/// Loads one object given formatter from given file name.
		/// </summary>
		//*********************************************************************
		public static INamedLoadSave LoadNamedFromFile(IFormatter formatter, string fileName)
		{
			setCallingAssembly(Assembly.GetCallingAssembly());
			ILoadSave	lsObj = LoadFromFile(formatter, fileName);
			INamedLoadSave	nlsObj = lsObj as INamedLoadSave;
			if(nlsObj != null)
				nlsObj.Name = Path.GetFileNameWithoutExtension(fileName);
			return nlsObj;
		}
		
		//*********************************************************************
		/// <summary>
		/// Saves a collection of objects based on object name to given directory 
		/// using given formater and given extension according to object name.
		/// Returns the number of successfully saved files.
		/// </summary>
		//*********************************************************************
		public static int SaveNamedToDirectory(IFormatter formatter, string dirName, string fileExt, INamedLoadSave[] nlsObjs)
		{
			int numOfSaved = 0;
			// One failed file does not stop the rest. The return value counts only successful
			// saves.
			foreach(INamedLoadSave nlsObj in nlsObjs)
				if(SaveNamedToFile(formatter, dirName, fileExt, nlsObj))
					++numOfSaved;
			return numOfSaved;
		}

		//*********************************************************************
		/// <summary>
		/// Loads a collection of objects from given directory using given formater 
		/// and given extension.
		/// Returns the collection of successfully loaded objects.
		/// </summary>
		//*********************************************************************
		public static INamedLoadSave[] LoadNamedFromDirectory(IFormatter formatter, string dirName, string fileExt)
		{
			return LoadNamedFromDirectory(formatter, dirName, fileExt, Assembly.GetCallingAssembly());
		}
		
		//*********************************************************************
		/// <summary>
		/// Loads a collection of objects from given directory using given formater 
		/// and given extension.
		/// Returns the collection of successfully loaded objects.
		/// </summary>
		//*********************************************************************
		public static INamedLoadSave[] LoadNamedFromDirectory(IFormatter formatter, string dirName, string fileExt, Assembly callingAssembly)
		{
			setCallingAssembly(callingAssembly);
			ArrayList	retList = new ArrayList();
			// Only files matching the extension directly in dirName are read. Subfolders are not
			// searched.
			string[]	fileNames = Directory.GetFiles(dirName, "*." + fileExt);
			foreach(string fileName in fileNames)
			{
				INamedLoadSave	nlsObj = LoadNamedFromFile(formatter, fileName);
				// Files that fail to load, or that hold an object without a name, are skipped
				// without notice.
				if(nlsObj != null)
					retList.Add(nlsObj);
			}
			INamedLoadSave[]	retVal = new INamedLoadSave[retList.Count];
			retList.CopyTo(retVal, 0);
			return retVal;
		}
		
		//*********************************************************************
		/// <summary>
		///Checks validity of name for loading/saving
		/// </summary>
		//*********************************************************************
		public static bool IsNameValid(string name)
		{
			// Rejects null, empty, and names containing '*', '\' or '/', which would act as a
			// wildcard or a path separator in a file name.
			if(null == name || 0 == name.Length)
				return false;
			if(-1 != name.IndexOf("*"))
				return false;
			if(-1 != name.IndexOf(@"\"))
				return false;
			if(-1 != name.IndexOf("/"))
				return false;
			return true;
		}
		
		//*********************************************************************
		//*********************************************************************
		private static void setCallingAssembly(Assembly cur)
		{
			// Calls made from inside this assembly are ignored, so the last outside caller is
			// kept. The value is static and shared by all threads and instances.
			if(cur != Assembly.GetExecutingAssembly())
				ourSavedCallingAssembly = cur;
		}
		
		//---------------------------------------------------------------------
		//*********************************************************************
		// Data Members
		//*********************************************************************
		//---------------------------------------------------------------------
		//*********************************************************************
		// My Used
		//*********************************************************************
		private IFormatter	myFormatter;
		private Stream		myStream;
		//*********************************************************************
		// My Used Static
		//*********************************************************************
		private static Assembly ourSavedCallingAssembly;
	}
}
