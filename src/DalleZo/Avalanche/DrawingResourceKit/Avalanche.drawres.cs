/*
 * Declares horizontal and vertical alignment enums and a border kit contract for drawing, cloning,
 * saving and mapping between inner and outer rectangles.
 */
using System;
using System.Drawing;
using DalleZo.Avalanche.GDI;
using DalleZo.Avalanche.KitSupport;
using DalleZo.Avalanche.TimeSeriesSuite;
using DalleZo.Serialization.CleanXml;
using DalleZo.Utility;
using System.Xml.Serialization;
using DalleZo.Avalanche.UniversalGDI;
using UniGraphics=DalleZo.Avalanche.UniversalGDI.UniGraphics;

namespace DalleZo.Avalanche.DrawingResourceKit
{
  /// <summary>
  /// Aliases share values, so Middle and Centre both equal Center, and hDefault equals NotSet.
  /// </summary>
  public enum EHorAlign { NotSet, Left, Right, Center, Justify, EHALeft = Left, Middle = Center, Stretch = Justify, Centre = Center, hDefault = NotSet }
  public enum EVerAlign { NotSet, Bottom, Middle, Top, Center = Middle }

  public interface IBorderKit : IDisposable, ILoadSave
  {
    IBorderKit Clone();
    void Draw(UniGraphics g, Rectangle drawRect);
    Rectangle GetInnerRect(Rectangle outerRect);
    Rectangle GetOuterRect(Rectangle innerRect);
  }
}
