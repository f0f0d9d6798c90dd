using System;
using System.Web.Script.Serialization;
using Velnoto;
using Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;

namespace IxleVia {
    public static class GeometryHelpers {
        public const double Epsilon = 1e-6;
        public static bool IsPerpendicular(Vector a, Vector b) => Math.Abs(a.Dot(b)) < Epsilon;
        public static bool IsParallel(Vector a, Vector b) => Math.Abs(a.GetAngleBetween(b)) < 0.0001;
    }
}
