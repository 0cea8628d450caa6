using System.IO;
using System.Reflection;
using System;
using System.Collections.Generic;

/// <summary>
/// Handles resolving of the managed assemblies.
/// </summary>
internal static partial class AssemblyResolver
{
    #region Constructor

    /// <summary>
    /// Runs once, before the class is first used, so the resolve handler is hooked before any
    /// binding directory can be added.
    /// </summary>
    static AssemblyResolver()
    {
        m_bindingDirectories = new List<string>(2);
        // We need to handle assembly handling.
        AppDomain.CurrentDomain.AssemblyResolve +=
            new ResolveEventHandler(assemblyResolveEventHandler);
    }

    #endregion

    #region Public Methods

    public static void AddBindingDirectory(string directory)
    {
        // Nothing is filtered: duplicates and null are stored as given, in the order added.
        m_bindingDirectories.Add(directory);
    }

    public static string GetMainAssemblyDirectory()
    {
        string directory = Path.GetDirectoryName(Assembly.GetAssembly(typeof(AssemblyResolver)).Location);
        if (!Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        return directory;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Looks for the requested assembly's file in the binding directories, in the order they
    /// were added; returns null when none holds it.
    /// </summary>
    private static Assembly assemblyResolveEventHandler(object sender, ResolveEventArgs args)
    {
        string fileName = new AssemblyName(args.Name).Name + ".dll";
        foreach (string directory in m_bindingDirectories)
        {
            if (directory == null)
                continue;
            string path = Path.Combine(directory, fileName);
            if (File.Exists(path))
            {
                return Assembly.LoadFrom(path);
            }
        }
        return null;
    }

    #endregion

    #region Private Fields

    private static List<string> m_bindingDirectories;

    #endregion
}
