namespace DalleZo.Utility
{
    /// <summary>
    /// LMTCheckerEventHandler
    /// </summary>
    public delegate void LMTCheckerEventHandler(LastModifiedTimeChecker source);
}
