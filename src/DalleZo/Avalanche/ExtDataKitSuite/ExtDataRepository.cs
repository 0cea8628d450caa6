namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public delegate void ExtDataSymbolRepositoryEvent(ExtDataSymbolRepository source);
    public delegate void ExtDataSymbolRepositoryEvent2(ExtDataSymbolRepository source, string symbol);

    /// <summary>
    /// Values are fixed explicitly. default(ExternalDataConflictSolution) is Cancel, because Cancel
    /// is 0.
    /// </summary>
    public enum ExternalDataConflictSolution
    {
        Cancel = 0,
        Default = 1,
        AddRenamed = 2,
        Overwrite = 3,
        Discard = 4,
        // The names the import dialog (DataExport) uses for the same answers.
        Skip = Discard,
        Rename = AddRenamed
    }
}
