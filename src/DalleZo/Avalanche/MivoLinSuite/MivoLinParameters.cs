/*
 * Defines a parameter type that passes a username and password straight to SimpleKitParameters and
 * adds nothing else.
 */
using DalleZo.Avalanche.KitSupport;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace DalleZo.Avalanche.MivoLinSuite
{
  public class MivoLinParameters : SimpleKitParameters
  {
    public MivoLinParameters(string username, string password) : base(username, password)
    {
    }
  }

}
