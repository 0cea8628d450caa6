using System;
using DalleZo.Utility.Serialization;

namespace AvalancheUI
{
	/// <summary>
	/// A window on the clipboard: its package and the moniker of the template that makes its
	/// form, so a paste can be refused when that template is absent or a singleton is open.
	/// </summary>
	[Serializable]
	public class SerializedWindowData
	{
		public PackagedObjects Data;
		public string TemplateMoniker;
	}
}
