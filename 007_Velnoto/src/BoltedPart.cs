using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using static Tekla.Structures.Model.BoltGroup;

namespace Velnoto
{
  /// <summary>
  /// Specifies a part to bolt
  /// </summary>
  public class BoltedPart
  {
    /// <summary>
    /// Tekla structures hole type
    /// </summary>
    public HoleType eHoleType;

    /// <summary>
    /// Tekla structures hole type enum
    /// </summary>
    public BoltHoleTypeEnum eTHoleType;

    /// <summary>
    /// Tekla structures part type
    /// </summary>
    public Log.PartType ePartType = Log.PartType.Unknown;

    /// <summary>
    /// Hole tolerance
    /// </summary>
    public double dHoleTolerance;

    /// <summary>
    /// Width of a slot hole
    /// </summary>
    public double dHoleWidth;

    /// <summary>
    /// Length of a slot hole
    /// </summary>
    public double dHoleLength;

    /// <summary>
    /// Is slot hole with columns
    /// </summary>
    public bool bSlotWithColumns;

    /// <summary>
    /// Tekla structures part object
    /// </summary>
    public Part cPart;

    /// <summary>
    /// Thickness of the part with a bolted hole
    /// </summary>
    public double dPartThickness;

    /// <summary>
    /// Center point of the bolted hole
    /// </summary>
    public Point cCenterPoint;

    /// <summary>
    /// Is first part or not
    /// </summary>
    public bool bHole1;

    /// <summary>
    /// Use min value for hole size in part
    /// </summary>
    public bool bUseMinSize;

    /// <summary>
    /// Index in hole list
    /// </summary>
    public int iHole;

    /// <summary>
    /// Index of the bolt position set, -1 is not set
    /// </summary>
    public int iBoltPos = -1;

    /// <summary>
    /// Is given part the main part or not
    /// </summary>
    public bool bMainPart;

    /// <summary>
    /// Specifies if the Velnoto profile middle axis is parallel to the part height axis
    /// </summary>
    public bool isParallelToHeight;

    /// <summary>
    /// Empty ctor
    /// </summary>
    public BoltedPart()
    {
    }

    /// <summary>
    /// Copy ctor
    /// </summary>
    /// <param name="bp">BoltPart to be copied</param>
    public BoltedPart(BoltedPart bp)
    {
      // Every field is assigned one by one, so a field added to the class must also be added here
      // or copies get its default.
      eHoleType = bp.eHoleType;
      eTHoleType = bp.eTHoleType;
      ePartType = bp.ePartType;
      dHoleTolerance = bp.dHoleTolerance;
      dHoleWidth = bp.dHoleWidth;
      dHoleLength = bp.dHoleLength;
      bSlotWithColumns = bp.bSlotWithColumns;
      cPart = bp.cPart;
      dPartThickness = bp.dPartThickness;
      cCenterPoint = bp.cCenterPoint;
      bHole1 = bp.bHole1;
      bUseMinSize = bp.bUseMinSize;
      iHole = bp.iHole;
      iBoltPos = bp.iBoltPos;
      bMainPart = bp.bMainPart;
      isParallelToHeight = bp.isParallelToHeight;
    }

    /// <summary>
    /// Checks if a given part is in the given BoltedParts list
    /// </summary>
    /// <param name="partsList">Parts list with bolt definitions</param>
    /// <param name="part">Part to test</param>
    /// <returns>true if the given part is already in the given list</returns>
    public static bool ContainsPart(ref System.Collections.Generic.List<BoltedPart> partsList, Part part)
    {
      // Matching uses Part.Equals on each entry, so every entry needs cPart set. An empty list
      // gives false.
      foreach (BoltedPart bp in partsList)
      {
        if (bp.cPart.Equals(part))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Check if the given bolt part has compatible holes with this
    /// </summary>
    /// <param name="other">BoltPart to test with</param>
    /// <returns>True if holes are compatible:<br/>
    /// True if both have min size enabled or if one is using min size<br/>
    /// True if both holes are equal : Type, width, length, col, tol</returns>
    public bool EqualHoles(BoltedPart other)
    {
      // The min-size checks come before the exact comparison. A min-size hole matches any other
      // min-size hole, or a round hole (STD, OVS or UNKNOWN) with zero tolerance. Example: min
      // size against STD with tolerance 0 is true, but against OVS with tolerance 2 it falls
      // through to the exact check.
      if (bUseMinSize && other.bUseMinSize)
      {
        return true;
      }

      if (bUseMinSize && other.RoundHoles() && other.dHoleTolerance == 0)
      {
        return true;
      }

      if (other.bUseMinSize && RoundHoles() && dHoleTolerance == 0)
      {
        return true;
      }

      // These are exact double comparisons, so values computed by arithmetic rather than copied
      // may differ in the last bits and fail.
      return eHoleType == other.eHoleType
          && dHoleWidth == other.dHoleWidth
          && dHoleLength == other.dHoleLength
          && bSlotWithColumns == other.bSlotWithColumns
          && dHoleTolerance == other.dHoleTolerance;
    }

    /// <summary>
    /// Checks if current hole type is STD (round), OVS or unknown
    /// </summary>
    public bool RoundHoles()
    {
      // UNKNOWN counts as round here, so it also satisfies the min-size rule in EqualHoles.
      return eHoleType == HoleType.STD || eHoleType == HoleType.OVS || eHoleType == HoleType.UNKNOWN;
    }

    /// <summary>
    /// Compare size values (Width &amp; Length) of the slots, ignoring any information about how it's rotated / placed
    /// </summary>
    /// <param name="other">Other slot</param>
    /// <returns>True, if size values are equal</returns>
    public bool SameSlots(BoltedPart other)
    {
      // When the column flags differ, width and length are compared crosswise: 22 x 30 with
      // columns equals 30 x 22 without.
      if (bSlotWithColumns == other.bSlotWithColumns)
      {
        return dHoleWidth == other.dHoleWidth && dHoleLength == other.dHoleLength;
      }
      else
      {
        return dHoleWidth == other.dHoleLength && dHoleLength == other.dHoleWidth;
      }
    }
  }
}
