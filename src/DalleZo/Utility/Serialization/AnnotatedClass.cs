namespace DalleZo.Utility.Serialization
{
	using System.Runtime.Serialization;

	/// <summary>
	/// This is the delegate through which objects can read their additional serialized data. Objects
	/// do this automatically when deserialization is in the progress, since it is opaque for classes
	/// that support annotation.
	/// </summary>
	public delegate void AnnotationDataReader(object obj, SerializationInfo info, 
		StreamingContext context);
	
	/// <summary>
	/// Writing counterpart of AnnotationDataReader. Whatever it adds to info is what the reader
	/// later gets back, so entry names and types must match between the two.
	/// </summary>
	public delegate void AnnotationDataAdder(object obj, SerializationInfo info, StreamingContext context);
}
