/*
 * Command-state change codes: CSC_UPDATECOMMANDS sets all low 32 bits, while each navigation code
 * is a single bit.
 */
using System.Windows.Forms;
using DalleZo.Utility;

namespace DalleZo.Avalanche.RssReader
{
	public enum CommandStateChangeConstants : ulong
	{
		CSC_UPDATECOMMANDS = 0xFFFFFFFF,
		CSC_NAVIGATEFORWARD = 0x00000001,
		CSC_NAVIGATEBACK = 0x00000002
	}


}
