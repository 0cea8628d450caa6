namespace DalleZo.MultiKitHandlers {
	using Avalanche;
	using Avalanche.Utility;

	// We can't call this StatusSource, otherwise it'll conflict with the other StatusSource class, which is different.
	[System.Serializable]
	public abstract class DisposableStatusSource : SimpleStatusSource, System.IDisposable {
		/// <summary>
		/// Each derived component supplies its own cleanup.
		/// </summary>
		public abstract void Dispose();

		/// <summary>
		/// Without an explicit status, a component starts as Ok with an "OK" description.
		/// </summary>
		protected DisposableStatusSource() : base(StatusCode.Ok, new SimpleStatusDescription("OK")) {
		}

		protected DisposableStatusSource(StatusCode status, StatusDescription statusDescription) : base(status, statusDescription) {
		}
	}
}
