/*
 * Status values pairing a StatusCode with a text description, compared by value through IsEqual
 * rather than by reference.
 */
namespace DalleZo.Avalanche.WeatherMapSuite
{
	internal class WMStatusDescription : StatusDescription
	{
		private string myText;

		public WMStatusDescription(string text)
		{
			myText = text;
		}

		public override string ToString()
		{
			return myText;
		}

		/// <summary>
		/// Text comparison uses string equality, which is ordinal and case-sensitive.
		/// </summary>
		public bool IsEqual(WMStatusDescription other)
		{
			return myText == other.myText;
		}
	}

	internal class WmStatus
	{
		public readonly StatusCode StatusCode;
		public readonly WMStatusDescription StatusDescription;

		public WmStatus(StatusCode statusCode, string statusText)
		{
			this.StatusCode = statusCode;
			this.StatusDescription = new WMStatusDescription(statusText);
		}

		public bool IsEqual(WmStatus other)
		{
			return (this.StatusCode == other.StatusCode) && this.StatusDescription.IsEqual(other.StatusDescription);
		}

		/// <summary>
		/// Shared instances with default texts; CreateOk, CreateError and CreateDownloading with
		/// null text give statuses IsEqual to these, with texts Ok, Error and Downloading.
		/// </summary>
		public static readonly WmStatus Ok = CreateOk(null);
		public static readonly WmStatus Error = CreateError(null);
		public static readonly WmStatus Downloading = CreateDownloading(null);

		public static WmStatus CreateOk(string text)
		{
			return new WmStatus(StatusCode.Ok, (text == null) ? "Ok" : text);
		}

		public static WmStatus CreateError(string text)
		{
			return new WmStatus(StatusCode.Error, (text == null) ? "Error" : text);;
		}

		public static WmStatus CreateDownloading(string text)
		{
			return new WmStatus(StatusCode.Downloading, (text == null) ? "Downloading" : text);;
		}

		/// <summary>
		/// Joins the code's text and the description with a colon, so a status made by
		/// CreateError("Timeout") ends in ":Timeout".
		/// </summary>
		public override string ToString()
		{
			return StatusCode.ToString() + ":" + StatusDescription.ToString();
		}
	};
}
