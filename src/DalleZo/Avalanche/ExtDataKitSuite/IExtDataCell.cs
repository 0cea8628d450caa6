namespace DalleZo.Avalanche.ExtDataKitSuite
{
    /// <summary>
    /// A cell's row and column are each limited to 0..65535.
    /// </summary>
    public interface IExtDataCell
    {
        ushort RowIndex { get; }
        ushort ColIndex { get; }

        object ObjValue { get; }
    }
}
