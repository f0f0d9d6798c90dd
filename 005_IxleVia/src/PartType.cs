/*
 * Sorts model parts into categories in three ways: exact name match against enum member names, a
 * profile string prefix, or, for plates, the tilt of their local axes. The tests build on each
 * other. COLUMNTYPE and BEAMPLTYPE both rely on PLATECOLUMN, and BEAMTYPE adds the joist and
 * plate-beam tests to the name "BEAM".
 */
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace IxleVia
{
  public class PartType
  {
    #region Part Type Enums

    /// <summary>
    /// The member names are the strings compared, so renaming a member changes which parts match.
    /// </summary>
    public enum BeamProfileString
    {
      W,
      M,
      S,
      MC,
      C,
      HSS
    }
    public enum BraceTypeString
    {
      VBRACE,
      BRACE,
      V_BRACE,
      VERT_BRACE,
      VERTICAL_BRACE,
      HBRACE,
      H_BRACE,
      HORIZ_BRACE,
      HORIZONTAL_BRACE
    }
    public enum ChannelProfileString
    {
      MC,
      C
    }
    public enum ColumnProfileString
    {
      W,
      M,
      S,
      MC,
      C,
      HSS,
      WT,
      P
    }
    public enum ColumnTypeString
    {
      COLUMN,
      POST,
      HANGER,
      STUB_COLUMN,
      VERT,
      STUB
    }
    public enum EmbedTypeString
    {
      Embed,
      EMBED,
      EMBED_PL
    }
    public enum JoistTypeString
    {
      JOIST,
      TOP_CHORD,
      TRUSS_CHORD,
      BOTTOM_CHORD,
      BTM_CHORD,
      CHORD,
      TRUSSCHORD
    }
    public enum OtherTypeString
    {
      WALL,
      STUD,
      NUT,
      PL_WASHER,
      BASE_PL,
      ANCHOR_BOLT,
      SHIM_PL,
      VOID
    }
    public enum PlateGirderTypeString
    {
      Plate_Girder,
      PLATE_GIRDER,
      PG,
      PLG,
      PL_Girder,
      PL_GIRDER,
      PlateGirder
    }
    #endregion




    #region Part Type Bools
    public static bool COLUMNTYPE(Part obj)
    {
      // Enum.GetValues with ToString yields member names, compared with ==, so case matters, as
      // with "Embed" and "EMBED" in EmbedTypeString.
      foreach (var partEnum in System.Enum.GetValues(typeof(ColumnTypeString)))
      {
        if (obj.Name == partEnum.ToString())
          return true;
      }
      return EMBEDTYPE(obj) || PLATECOLUMN(obj);
    }

    public static bool BEAMTYPE(Part obj)
    {
      return obj.Name == "BEAM" || JOISTTYPE(obj) || BEAMPLTYPE(obj); // Includes beam + joists + beam PL
    }

    public static bool BEAMPLTYPE(Part obj)
    {
      // A plate that passes PLATECOLUMN is left out here even though PLATEGIRDERTYPE returns true
      // for it. It counts as a column through COLUMNTYPE instead.
      return (PLATETYPE(obj) || PLATEGIRDERTYPE(obj)) && !PLATECOLUMN(obj);
    }

    public static bool BRACETYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(BraceTypeString)))
      {
        if (obj.Name == partEnum.ToString())
          return true;
      }
      return false;
    }

    public static bool PLATETYPE(Part obj)
    {
      return (obj.Name == "PL" || obj.Name == "PLATE" || obj.Profile.ProfileString.StartsWith("PL"));
    }

    public static bool COLPROFTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(ColumnProfileString)))
      {
        // Prefixes overlap: "W" also matches a "WT" profile and "M" an "MC" one; either way the
        // result is just true.
        if (obj.Profile.ProfileString.StartsWith(partEnum.ToString()))
          return true;
      }
      return false;
    }

    public static bool BEAMPROFTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(BeamProfileString)))
      {
        if (obj.Profile.ProfileString.StartsWith(partEnum.ToString()))
          return true;
      }
      return false;
    }

    public static bool CHANNELPROFTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(ChannelProfileString)))
      {
        if (obj.Profile.ProfileString.StartsWith(partEnum.ToString()))
          return true;
      }
      return false;
    }

    public static bool JOISTTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(JoistTypeString)))
      {
        if (obj.Name == partEnum.ToString())
          return true;
      }
      return false;
    }

    public static bool CONTOURPLTYPE(Part obj)
    {
      return (obj is ContourPlate);
    }

    public static bool EMBEDTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(EmbedTypeString)))
      {
        if (obj.Name == partEnum.ToString())
          return true;
      }
      return false;
    }

    public static bool OTHERTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(OtherTypeString)))
      {
        if (obj.Name == partEnum.ToString())
          return true;
      }
      // Any profile starting with "L" also counts, whatever the name.
      return obj.Profile.ProfileString.StartsWith("L");
    }

    public static bool SHORTBEAM(Part obj, double minL)
    {
      // The test is strict, so a part exactly minL long is not short.
      return PartProfileParam.PartLength(obj) < minL;
    }

    public static bool PLATEGIRDERTYPE(Part obj)
    {
      foreach (var partEnum in System.Enum.GetValues(typeof(PlateGirderTypeString)))
      {
        if (obj.Name == partEnum.ToString())
          return true;
      }
      // Names starting with "PG" match too, and plates passing PLATECOLUMN are included last.
      if (obj.Name.StartsWith("PG"))
        return true;
      return PLATECOLUMN(obj);
    }

    /// <summary>
    /// vert holds when the largest Z component of the two local axes exceeds the largest X or Y
    /// component of either axis. Example: AxisX (0,0,1) and AxisY (1,0,0) give AX 1, AY 0 and AZ 1,
    /// so vert is false because the test is strict. Only parts passing PLATETYPE can return true.
    /// </summary>
    public static bool PLATECOLUMN(Part obj)
    {
      CoordinateSystem coordpart = obj.GetCoordinateSystem();
      double AX = System.Math.Max(System.Math.Abs(coordpart.AxisY.Z), System.Math.Abs(coordpart.AxisX.Z));
      double AY = System.Math.Max(System.Math.Abs(coordpart.AxisX.X), System.Math.Abs(coordpart.AxisX.Y));
      double AZ = System.Math.Max(System.Math.Abs(coordpart.AxisY.X), System.Math.Abs(coordpart.AxisY.Y));
      bool vert = AX > System.Math.Max(AY, AZ);
      return PLATETYPE(obj) & vert;
    }
    #endregion
  }
}
