/*
 * Routes saving, loading and resetting of workspace settings to the workspace macros held by
 * MacroManager.Instance. It also derives the main, backup and temporary paths of the expression
 * shortcuts file.
 */
using System.Runtime.Serialization;
using System.IO;
using DalleZo.Avalanche.Expressions;
using System;

namespace DalleZo.Avalanche.Charts.Expressions
{
public class ExpressionMacros : SettingsHandler
{
	private static void SaveSettings(IFormatter formatter, Stream stream)
	{ MacroManager.Instance.SaveWorkspaceMacros(formatter, stream); }

	private static void LoadSettings(IFormatter formatter, Stream stream)
	{ 
		// Any exception raised while loading the workspace macros is caught and discarded, so it
		// never reaches the caller.
		try
		{ MacroManager.Instance.LoadWorkspaceMacros(formatter, stream); }
		catch
		{ }
	}

	private static void ResetSettings()
	{ MacroManager.Instance.ClearWorkspaceMacros(); }

	public static void LoadMacros()
	{
	}

	public static void SaveMacros()
	{
	}

	private static string MainFilePath
	{
		get
		{
			string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			string xstsDir = Path.Combine(appDataDir, "DalleZo Workstation Data");
			// Resolves to a file named ExpShortcuts.xml in a "DalleZo Workstation Data" folder
			// under the user's roaming application data.
			return Path.Combine(xstsDir, "ExpShortcuts.xml");
		}
	}

	private static string BakFilePath
	{
		// Appends to the full main path, giving ExpShortcuts.xml.bak in the same folder.
		get { return MainFilePath + ".bak"; }
	}

	private static string TmpFilePath
	{
		get { return MainFilePath + ".tmp"; }
	}
}
}
