using DalleZo.Utility;

namespace DalleZo.Avalanche
{
	/// <summary>
	/// The names of a symbol as shown to the user: a short one for headers and lists and a long
	/// descriptive one. The names may arrive later from the data feed, hence the status and the
	/// change event.
	/// </summary>
	public interface ErgonomicName : StatusSource, RefCounted
	{
		string ShortName { get; }

		string LongName { get; }

		/// <summary>
		/// True when the names are a single capture and not kept up to date.
		/// </summary>
		bool IsSnapshot { get; set; }

		/// <summary>
		/// Asks a live source to fetch its names again.
		/// </summary>
		void Refresh();

		event ErgonomicNameChanged ErgonomicNameChanged;
	}
}
