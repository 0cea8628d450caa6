/*
 * Defines helper enums for a compound file structure: a two-value colour stored as a byte, and
 * uint markers for special allocation table entries.
 */
namespace DalleZo.Avalanche.ExtDataKitSuite
{
  #region helper enums, structs etc

  #region cfb helper structure

  enum DECOLOR : byte
  {
    DE_RED   = 0,
    DE_BLACK = 1
  }

  enum FATMARKERS : uint
  {
    FAT_EndOfChain = 0xFFFFFFFE,
    FAT_FreeSpace =  0xFFFFFFFF,
    FAT_FatSector = 0xFFFFFFFD,
    FAT_DifSector = 0xFFFFFFFC
  }

  #endregion cfb helper structure

  #endregion helper enums, structs etc
}
