using System;

namespace DalleZo.FixedPages
{
	/// <summary>
	/// A live value shown on a fixed page: the link it follows (a value link string such as
	/// "fld:SYMBOL.Last") and its current text. Setting the text tells the page to show it.
	/// </summary>
	public abstract class FpValueLinkBase : IDisposable
	{
		/// <summary>
		/// Alignment of a value inside its fixed width.
		/// </summary>
		public enum EHorAlign
		{
			Left,
			Right,
			Mid
		}

		public delegate void ValueChangedHandler(FpValueLinkBase source);

		private readonly string myId;
		private readonly string myLinkString;
		private string myValue = "";
		private bool myIsDisposed;

		public event ValueChangedHandler ValueChanged;

		protected FpValueLinkBase(string id, string linkString)
		{
			myId = id;
			myLinkString = linkString;
		}

		/// <summary>
		/// The id of the page element that shows the value.
		/// </summary>
		public string Id
		{
			get { return myId; }
		}

		public string LinkString
		{
			get { return myLinkString; }
		}

		public string Value
		{
			get { return myValue; }
			protected set
			{
				string newValue = value ?? "";
				if (newValue == myValue)
					return;
				myValue = newValue;
				if (ValueChanged != null)
					ValueChanged(this);
			}
		}

		public void Dispose()
		{
			if (myIsDisposed)
				return;
			myIsDisposed = true;
			OnDisposing();
		}

		/// <summary>
		/// Releases what the link holds; runs once.
		/// </summary>
		protected virtual void OnDisposing()
		{
		}
	}
}
