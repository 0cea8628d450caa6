/*
 * Callback type that takes no arguments and returns nothing.
 */
using System.Windows.Forms;

namespace DalleZo.Avalanche.ExtDataKitSuite
{
 public delegate void VoidFunction();	
}
