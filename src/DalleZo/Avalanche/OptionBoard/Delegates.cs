/*
 * Declares two void callback signatures of identical shape, each taking one OBUnderlyerDataSource.
 */
namespace DalleZo.Avalanche.OptionBoard
{
    public delegate void UnderlyerNameChangedType(OBUnderlyerDataSource dataSource);
    public delegate void UnderlyerFieldsChangedType(OBUnderlyerDataSource dataSource);
    
}
