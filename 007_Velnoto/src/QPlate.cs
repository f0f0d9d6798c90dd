using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;

namespace Velnoto
{
    // A plate a connection is made to (a gusset plate), in the current work plane. The plate may be null,
    // when it is not made yet; then the members stay null.
    public class QPlate
    {
        public Point CenterPoint;
        public Vector RightVector;
        public double Thickness;

        public QPlate(Model model, ContourPlate plate)
        {
            if (plate != null)
            {
                // Plate geometry is read through QBeam: its start point, right vector and web
                // thickness become this plate's center point, right vector and thickness.
                QBeam beam = new QBeam(model, plate);
                CenterPoint = beam.StartPoint;
                RightVector = beam.RightVector;
                Thickness = beam.WebThickness;
            }
        }
    }
}
