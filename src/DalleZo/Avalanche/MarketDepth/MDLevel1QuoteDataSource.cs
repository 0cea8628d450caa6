/*
 * Level-1 quote source that adds no data of its own: it re-raises the base SymbolDataSource's
 * change notifications as FieldsChanged and SymbolNameChanged events of level-1 delegate types,
 * passing itself as the source.
 */
using System;

using DalleZo.Utility;
using DalleZo.Avalanche;
using DalleZo.Avalanche.Header;
using DalleZo.Avalanche.RecordSuite;
using DalleZo.Avalanche.KitSupport;

namespace DalleZo.Avalanche.MarketDepth {

public class MDLevel1QuoteDataSource : SymbolDataSource, IDisposable {

    public event Level1QuoteNameChangedType SymbolNameChanged;
    public event Level1QuoteFieldsChangedType FieldsChanged;

    public MDLevel1QuoteDataSource(
        MDDataSource parent,
        string symbol)
        : base(parent, symbol) {
        // Subscribing in the constructor gives the base a listener from the start, so the high,
        // low and flash tracking in its OnFieldsChanged always runs.
        this.FieldsChangedEvent +=
            new SymbolFieldsChangedType(OnSymbolFieldsChanged);
    }

    public override void Dispose() {
        this.FieldsChangedEvent -=
            new SymbolFieldsChangedType(OnSymbolFieldsChanged);
        base.Dispose();
    }

    public static EHorAlign GetFieldAlignment(DisplayField field) {
        if (field.Name == "Symbol") {
            return EHorAlign.LEFT;
        } else {
            return EHorAlign.RIGHT;
        }
    }

    /// <summary>
    /// Overrides without calling the base, so on this class the base SymbolNameChangedEvent is
    /// never raised and only SymbolNameChanged fires.
    /// </summary>
    protected override void OnNameChanged(ErgonomicName ename) {
        if (SymbolNameChanged != null) {
            SymbolNameChanged(this);
        }
    }

    private void OnSymbolFieldsChanged(SymbolDataSource dataSource) {
        if (FieldsChanged != null) {
            FieldsChanged(this);
        }
    }
}
}
