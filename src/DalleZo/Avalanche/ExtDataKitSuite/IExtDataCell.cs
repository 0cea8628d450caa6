namespace DalleZo.Avalanche.ExtDataKitSuite
{
    /// <summary>
    /// A cell's column is limited to 0..65535; its row is not, as a text file may be longer.
    /// </summary>
    public interface IExtDataCell
    {
        int RowIndex { get; }
        ushort ColIndex { get; }

        object ObjValue { get; }
    }
}
