using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Velnoto.json;

namespace Velnoto
{
    // One item of a gusset plate's weld group (004 groups the component's "WeldGroups" by group_id and puts the
    // weld object in "weld_id"). It welds the gusset's contour edges that lie on the face of the main member;
    // sign (-1 when the brace leaves the main member towards -X) mirrors the side the weld is shown on.
    public class WeldGroup
    {
        public int iId;
        public QWeld cWeld;
        private readonly int iSign;

        public WeldGroup(JsonNamedValue jWeldGroupObj, int sign)
        {
            iId = jWeldGroupObj.GetInt("id", 0, Prec.INVARIANT);
            JsonNamedValue jWeld = jWeldGroupObj.GetNamedValue("weld_id", Prec.INVARIANT);
            if (jWeld != null && jWeld.Type == JValueType.jobject)
            {
                cWeld = new QWeld(jWeld);
            }
            iSign = sign;
        }

        public void WeldBeam(ContourPlate plate, Connection conn, Point refPoint, double plateThickness)
        {
            // Nothing is welded without both a weld object and a plate.
            if (cWeld == null || plate == null)
            {
                return;
            }
            GeometricPlane face = conn.GetIntersectionPlane(conn.mainBeam, conn.fillerBeam.OutVector, conn.gussetPlate.connType);
            // The origin moves to refPoint, so only edges lying on the face at that point are
            // welded.
            face.Origin = refPoint;
            List<Point> points = new List<Point>();
            foreach (ContourPoint point in plate.Contour.ContourPoints)
            {
                points.Add(new Point(point.X, point.Y, point.Z));
            }
            // QWeld takes the edge on the plate's face, with the normal pointing through the plate (as ShearPlate gives it)
            Vector normal = iSign * conn.RightOnMain;
            // Each edge is shifted half the thickness against the normal, onto the face the normal
            // enters through.
            Point toFace = new Point(-0.5 * plateThickness * normal);
            for (int i = 0; i < points.Count; i++)
            {
                Point a = points[i];
                Point b = points[(i + 1) % points.Count];
                // Both ends of an edge must lie on the face. The last point joins back to the
                // first.
                if (Distance.PointToPlane(a, face) <= Constants.PLATE_OFFSET_TOLERANCE && Distance.PointToPlane(b, face) <= Constants.PLATE_OFFSET_TOLERANCE)
                {
                    cWeld.WeldPlate(conn.mainBeam.Part, plate, new LineSegment(a + toFace, b + toFace), face, normal, plateThickness, 0.0, 0.0, null);
                }
            }
        }
    }
}
