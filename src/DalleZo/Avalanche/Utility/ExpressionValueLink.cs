using System;
using DalleZo.Utility;
using DalleZo.Avalanche;

namespace DalleZo.Avalanche.Utility {
	/// <summary>
	/// Represents an avalanche expression (its result) as a valuelink
	/// </summary>
	public class ExpressionValueLink : ValueLinkBase {
		/// <summary>
		/// Expression evaluator
		/// </summary>
		protected ValueLinkExpressionEvaluator myEvaluator=new ValueLinkExpressionEvaluator("LAST");

		/// <summary>
		/// Creates a new ExpressionValueLink instance
		/// </summary>
		/// <param name="creationString"></param>
		/// <param name="expression"></param>
		public ExpressionValueLink(string creationString, string expression) : base(creationString) {
			// The expression is set before subscribing, so changes caused by setting it are not
			// forwarded from here.
			myEvaluator.Expression=expression;
			myEvaluator.StatusChangedEvent+=new StatusChanged(OnStatusChanged);
			myEvaluator.ContentChangedEvent+=new EventHandler(OnContentChanged);
			}

		/// <summary>
		/// Called to terminate the work with this collector
		/// </summary>
		public override void Dispose() {
			// Handlers are removed before disposal; myEvaluator is then null, so Value and the
			// status members must not be read after Dispose.
			myEvaluator.StatusChangedEvent-=new StatusChanged(OnStatusChanged);
			myEvaluator.ContentChangedEvent-=new EventHandler(OnContentChanged);
			myEvaluator.Dispose();
			myEvaluator=null;
			}

		/// <summary>
		/// Value link implementation
		/// </summary>
		public override object Value { get { return myEvaluator.Value; } }

		#region StatusSource

		/// <summary>
		/// StatusSource impementation
		/// </summary>
		/// <param name="source"></param>
		void OnStatusChanged(StatusSource source) {
			// Forwards the evaluator's status change through the base class, which raises it with
			// this link as the source.
			OnStatusChanged();
			}

		/// <summary>
		/// StatusSource implementation
		/// </summary>
		public override StatusCode StatusCode { get { return myEvaluator.StatusCode; } }

		/// <summary>
		/// StatusSource implementation
		/// </summary>
		public override StatusDescription StatusDescription { get { return myEvaluator.StatusDescription; } }

		#endregion
		#region event handlers

		/// <summary>
		/// derived classes OnValueChanged() - differs with WPF
		/// </summary>
		/// <param name="source"></param>
		/// <param name="e"></param>
		protected virtual void OnContentChanged(object source, EventArgs e) {
			// Evaluator content changes are reported as value changes of this link.
			OnValueChanged();
			}
		#endregion
		}
	}
