namespace DalleZo.Utility
{
#region Imports


#endregion

/// <summary>
/// InitializeAssembly - not really assembly - just a modules that has to be loaded
/// before everything else - to initialize kit proxies and extensions.
/// </summary>
public class InitializeAssembly
{
	/// <summary>
	/// Registers the serialization proxies once, before any type that depends on them is serialized
	/// or deserialized.
	/// </summary>
	static InitializeAssembly ()
	{
		DalleZo.Avalanche.SerializableKitLiveFormatDefProxy.Init ();
		DalleZo.Avalanche.SerializableErgonomicNameProxy.Init ();
		DalleZo.Avalanche.SerializableTimeZoneOffsetProxy.Init ();
		DalleZo.Avalanche.RecordSuite.SerializableKitRecordProxy.Init ();
		DalleZo.Avalanche.TimeSeriesSuite.SerializableKitTimeSeriesProxy.Init ();
	}
}

}
