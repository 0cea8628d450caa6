namespace DalleZo.Avalanche.Header
{
	public class HeaderControl : System.Windows.Forms.Control
	{
	}
}
