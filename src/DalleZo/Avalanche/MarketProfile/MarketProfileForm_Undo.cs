/*
 * Undoable actions that change the window's symbol, aggregation or both, each holding the form by
 * reference only when serialized. Every redo calls SetDataSource with the form's current
 * AdditionalSettings and then selects all text in the symbol box; every undo calls the
 * two-argument overload, which leaves the control's settings string as it is. Set actions are used
 * when no symbol exists yet, so their undo clears the symbol, while change actions restore the
 * previous symbol string.
 */
using System;
using System.Windows.Forms;

using LorleZo;

using DalleZo.Avalanche.ExpressionFunctions;
using DalleZo.Avalanche.PlugIn;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Avalanche.Expressions;
using DalleZo.Utility.Undo;

namespace DalleZo.Avalanche.MarketProfile
{
    public partial class MarketProfileForm
    {
        #region Undo and Dom History Classes
			#region SetSymbolAction
            /// <summary>
            /// Undo clears the symbol but keeps whatever aggregation is current at undo time.
            /// </summary>
            [Serializable]
            private class SetSymbolAction : UserAction, UndoAction
            {
                [SerializeReferenceOnlyAttribute]
                private MarketProfileForm myMPForm;
                private string mySymbol;

                public SetSymbolAction(MarketProfileForm mpForm, string symbol)
                {
                    myMPForm = mpForm;
                    mySymbol = symbol;
                }

                public string GetActionName()
                {
                    return "Set Symbol";
                }

                public UndoAction PerformUserAction()
                {
                    myMPForm.SetDataSource(mySymbol, myMPForm.Aggregation, myMPForm.AdditionalSettings);
					myMPForm.mySymbolEntryTextBox.SelectAll();
                    return this;
                }

                public UserAction PerformUndoAction()
                {
                    myMPForm.SetDataSource(null, myMPForm.Aggregation);
					myMPForm.mySymbolEntryTextBox.SelectAll();
                    return this;
                }
            }
			#endregion

            #region ChangeSymbolAction
            /// <summary>
            /// Old and new symbols are stored as text; the aggregation is read from the form at
            /// each call, so undo does not restore it.
            /// </summary>
            [Serializable]
            private class ChangeSymbolAction : UserAction, UndoAction
            {
                [SerializeReferenceOnlyAttribute]
                private MarketProfileForm myMPForm;
                private string myNewSymbol;
                private string myOldSymbol;

                public ChangeSymbolAction(MarketProfileForm mpForm, string oldsymbol, string newsymbol)
                {
                    myMPForm = mpForm;
                    myNewSymbol = newsymbol;
                    myOldSymbol = oldsymbol;
                }

                public string GetActionName()
                {
                    return "Change Symbol";
                }

                public UndoAction PerformUserAction()
                {
                    myMPForm.SetDataSource(myNewSymbol, myMPForm.Aggregation, myMPForm.AdditionalSettings);
					myMPForm.mySymbolEntryTextBox.SelectAll();
                    return this;
                }

                public UserAction PerformUndoAction()
                {
                    myMPForm.SetDataSource(myOldSymbol, myMPForm.Aggregation);
                    myMPForm.mySymbolEntryTextBox.SelectAll();
					return this;
                }
            }
            #endregion

			#region SetSymbolAndAggregationAction
            /// <summary>
            /// Undo clears the symbol and resets the aggregation to Intraday30min, the form's
            /// starting value, whatever it was before.
            /// </summary>
            [Serializable]
            private class SetSymbolAndAggregationAction : UserAction, UndoAction
            {
                [SerializeReferenceOnlyAttribute]
                private MarketProfileForm myMPForm;
                private string mySymbol;
                private Aggregation myNewAg;

                public SetSymbolAndAggregationAction(
                    MarketProfileForm mpForm,
                    string symbol,
                    Aggregation newAg)
                {
                    myMPForm = mpForm;
                    mySymbol = symbol;
                    myNewAg = newAg;
                }

                public string GetActionName()
                {
                    return "Set Symbol And Aggregation";
                }

                public UndoAction PerformUserAction()
                {
                    myMPForm.SetDataSource(mySymbol, myNewAg, myMPForm.AdditionalSettings);
					myMPForm.mySymbolEntryTextBox.SelectAll();
                    return this;
                }

                public UserAction PerformUndoAction()
				{
					myMPForm.SetDataSource(null, Aggregation.Intraday30min);
                    myMPForm.mySymbolEntryTextBox.SelectAll();
					return this;
				}
            }
			#endregion

			#region ChangeSymbolAndAggregationAction
            /// <summary>
            /// The old aggregation is read from the form in the constructor, so the action is built
            /// before the change is applied; undo restores both old values.
            /// </summary>
            [Serializable]
            private class ChangeSymbolAndAggregationAction : UserAction, UndoAction
            {
                [SerializeReferenceOnlyAttribute]
                private MarketProfileForm myMPForm;
                private string myOldSymbol;
                private Aggregation myOldAg;
                private string myNewSymbol;
                private Aggregation myNewAg;

                public ChangeSymbolAndAggregationAction(
                    MarketProfileForm mpForm,
                    string oldSymbol,
                    string newSymbol,
                    Aggregation newAg)
                {
                    myMPForm = mpForm;
                    myOldSymbol = oldSymbol;
                    myNewSymbol = newSymbol;
                    myOldAg = mpForm.Aggregation;
                    myNewAg = newAg;
                }

                public string GetActionName()
                {
					return "Change Symbol And Aggregation";
                }

                public UndoAction PerformUserAction()
                {
                    myMPForm.SetDataSource(myNewSymbol, myNewAg, myMPForm.AdditionalSettings);
					myMPForm.mySymbolEntryTextBox.SelectAll();
                    return this;
                }

                public UserAction PerformUndoAction()
				{
					myMPForm.SetDataSource(myOldSymbol, myOldAg);
                    myMPForm.mySymbolEntryTextBox.SelectAll();
                    return this;
				}
            }
			#endregion

			#region ChangeAggregationAction
			/// <summary>
			/// Also captures the old aggregation when built. The symbol is read from Symbol at each
			/// call, which is an empty string when none is set, so SetDataSource then keeps the
			/// window without a symbol.
			/// </summary>
			[Serializable]
			private class ChangeAggregationAction : UserAction, UndoAction
			{
				[SerializeReferenceOnlyAttribute]
				private MarketProfileForm myMPForm;
				private Aggregation myNewAg;
				private Aggregation myOldAg;

				public ChangeAggregationAction(
					MarketProfileForm mpForm,
					Aggregation newAg)
				{
					myMPForm = mpForm;
					myOldAg = mpForm.Aggregation;
					myNewAg = newAg;
				}

				public string GetActionName()
				{
					return "Change Aggregation";
				}

				public UndoAction PerformUserAction()
				{
                    myMPForm.SetDataSource(myMPForm.Symbol, myNewAg, myMPForm.AdditionalSettings);
					return this;
				}

				public UserAction PerformUndoAction()
				{
                    myMPForm.SetDataSource(myMPForm.Symbol, myOldAg);
					return this;
				}
			}
			#endregion
        #endregion
    }
}
