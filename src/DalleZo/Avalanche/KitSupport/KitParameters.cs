using System;

namespace DalleZo.Avalanche.KitSupport
{
	/// <summary>
	/// The settings a kit connects with (credentials, servers). A kit hands out a copy through
	/// KitParametersFacet.KitParameters and takes a changed copy back; Clone makes the copy that
	/// can restore the old settings.
	/// </summary>
	public interface KitParameters : ICloneable
	{
	}
}
