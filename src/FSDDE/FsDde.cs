// Application Host for the Avalanche Software Package
// This process starts the Avalanche UI in "/DDE" mode.
namespace FSDDE
{
	using System;
	using System.IO;
	
	public class FsDde  
	{
		[STAThreadAttribute]
		static void Main()
		{		
			// Resolve the location of the AvalancheUI executable next to this assembly
			String path			= typeof(FsDde).Assembly.Location;
			String uiLibrary	= Path.Combine(Path.GetDirectoryName(path), "AvalancheUI.exe");
			String[] args		= { "/DDE" };
			AppDomain.CurrentDomain.ExecuteAssembly(uiLibrary, null, args);
		}		
	}

}
