/*
 * Reads one contour point from JSON, with its id, group, local x/y/z and an optional clipping that
 * becomes a Tekla Chamfer. It then places the point in model space from a reference point and
 * three axis vectors.
 */
using Velnoto.json;
using Tekla.Structures.Geometry3d;

namespace Velnoto
{
  /// <summary>
  /// Defines a point of a contour object
  /// </summary>
  public class JsonContourPoint
  {
    public int iId;
    public int iGroupId;
    public double dX;
    public double dY;
    public double dZ;
    public Tekla.Structures.Model.Chamfer oChamfer;
    public double dwidth;
    public double dheight;

    public JsonContourPoint(JsonNamedValue jCPoint)
    {
      iId = jCPoint.GetInt("id", 0);
      iGroupId = jCPoint.GetInt("group_id", 0);
      dX = jCPoint.GetDouble("x", 0);
      dY = jCPoint.GetDouble("y", 0);
      dZ = jCPoint.GetDouble("z", 0);

      // Clipping is optional; without it oChamfer stays null and both sizes stay 0.
      JsonNamedValue jClip = jCPoint.GetNamedValue("clipping_id");
      if (jClip != null)
      {
        if (jClip.GetString("clipping") == "Round")
        {
          double radius = jClip.GetDouble("chamfer_radius");
          // A chamfer is built only for a positive radius, or below for positive width and height,
          // but dwidth and dheight keep the values read either way.
          if (radius > 0)
          {
            oChamfer = new Tekla.Structures.Model.Chamfer(radius, radius, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_ARC);
          }
          dwidth = radius;
          dheight = radius;
        }
        else
        {
          double height = jClip.GetDouble("clipping_height");
          double width = jClip.GetDouble("clipping_width");
          if (height > 0 && width > 0)
          {
            oChamfer = new Tekla.Structures.Model.Chamfer(width, height, Tekla.Structures.Model.Chamfer.ChamferTypeEnum.CHAMFER_LINE);
          }
          dwidth = width;
          dheight = height;
        }
      }
    }

    /// <summary>
    /// The result carries the chamfer argument, not oChamfer. Each local coordinate scales its axis
    /// vector, e.g. refPoint (100,0,0), xVec (1,0,0), yVec (0,1,0), dX 50, dY 20, dZ 0 give
    /// (150,20,0).
    /// </summary>
    public Tekla.Structures.Model.ContourPoint GetTeklaContourPoint(Point refPoint, Vector xVec, Vector yVec, Vector zVec, Tekla.Structures.Model.Chamfer chamfer = null)
    {
      return new Tekla.Structures.Model.ContourPoint(refPoint + dX * xVec + dY * yVec + dZ * zVec, chamfer);
    }

    public Point GetTeklaPoint(Point refPoint, Vector xVec, Vector yVec, Vector zVec)
    {
      return new Point(refPoint + dX * xVec + dY * yVec + dZ * zVec);
    }

    /// <summary>
    /// Returns the raw local coordinates with no placement applied.
    /// </summary>
    public Point GetTSGPoint()
    {
      return new Point(dX, dY, dZ);
    }
  }
}
