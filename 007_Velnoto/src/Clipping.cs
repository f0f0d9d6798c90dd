/*
 * Turns a JSON clipping description into a clip type and three sizes, then turns them into a Tekla
 * Chamfer for a part corner. The constructor fills the fields, and GetChamfer and
 * GetTeklaChamferEnum only read them, so one Clip can serve any number of corners.
 */
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
  /// <summary>
  /// Defines which clipping to apply to profiles or plates
  /// </summary>
  public class Clip
  {
    /// <summary>
    /// Clipping type
    /// </summary>
    public ClipType eType;

    /// <summary>
    /// Clipping height
    /// </summary>
    public double dHeight;

    /// <summary>
    /// Clipping width
    /// </summary>
    public double dWidth;

    /// <summary>
    /// Clipping radius
    /// </summary>
    public double dRadius;

    /// <summary>
    /// Ctor to assign json based clipping object
    /// </summary>
    /// <param name="jClipObj">Json clipping object</param>
    public Clip(JsonNamedValue jClipObj)
    {
      // Only the four exact, case-sensitive names below set eType; any other text or a missing key
      // leaves the field at the enum's default value.
      string sClip = jClipObj.GetString("clipping", string.Empty, 1);
      if (sClip == "Square")
      {
        eType = ClipType.Square;
      }
      else if (sClip == "Angled")
      {
        eType = ClipType.Angled;
      }
      else if (sClip == "Arc")
      {
        eType = ClipType.Arc;
      }
      else if (sClip == "Round")
      {
        eType = ClipType.Round;
      }

      dWidth = jClipObj.GetDouble("clipping_height", 0);
      dHeight = jClipObj.GetDouble("clipping_width", 0);
      dRadius = jClipObj.GetDouble("chamfer_radius", 0);
    }

    /// <summary>
    /// Returns null when there is no clipping, so callers must check the result before using it.
    /// </summary>
    public Chamfer GetChamfer(bool widthfirst)
    {
      if (eType == ClipType.None)
      {
        return null;
      }

      // A round clip uses the radius for both chamfer dimensions and ignores width and height.
      if (eType == ClipType.Round)
      {
        return new Chamfer(dRadius, dRadius, GetTeklaChamferEnum());
      }

      // widthfirst picks which size comes first, e.g. dWidth 20 and dHeight 10 give (20, 10) when
      // true and (10, 20) when false.
      if (widthfirst)
      {
        return new Chamfer(dWidth, dHeight, GetTeklaChamferEnum());
      }
      else
      {
        return new Chamfer(dHeight, dWidth, GetTeklaChamferEnum());
      }
    }

    public Chamfer.ChamferTypeEnum GetTeklaChamferEnum()
    {
      switch (eType)
      {
        case ClipType.None: return Chamfer.ChamferTypeEnum.CHAMFER_NONE;
        case ClipType.Angled: return Chamfer.ChamferTypeEnum.CHAMFER_LINE;
        case ClipType.Square: return Chamfer.ChamferTypeEnum.CHAMFER_SQUARE;
        case ClipType.Arc: return Chamfer.ChamferTypeEnum.CHAMFER_ARC;
        case ClipType.Round: return Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING;
        default: return Chamfer.ChamferTypeEnum.CHAMFER_NONE;
      }
    }
  }
}
