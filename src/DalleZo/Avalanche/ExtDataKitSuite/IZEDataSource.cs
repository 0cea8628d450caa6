/*
 * Read-only contract giving a data source's ID, name and value.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
    public interface IZEDataSource
    {
         int ID { get; }
         string Name { get; }
         string Value { get; }
    }
  
}
