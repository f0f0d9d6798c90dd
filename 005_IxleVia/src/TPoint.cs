using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Tekla.Structures.Geometry3d;

namespace IxleVia {
    public class TPoint {
        public double X = 0, Y = 0, Z = 0;
        public TPoint() {
            X = 0;
            Y = 0;
            Z = 0;
        }

        public TPoint(Point pnt) {
            X = pnt.X;
            Y = pnt.Y;
            Z = pnt.Z;
        }

        public TPoint(double x, double y, double z) {
            X = x;
            Y = y;
            Z = z;
        }

        public void Set(Point pnt) {
            X = pnt.X;
            Y = pnt.Y;
            Z = pnt.Z;
        }

        public static TPoint operator +(TPoint b, TPoint c) {
            TPoint a = new TPoint();
            a.X = b.X + c.X;
            a.Y = b.Y + c.Y;
            a.Z = b.Z + c.Z;
            return a;
        }

        public void WriteJson(JsonFile file, string name = "") {
            file.StartObject(name);
            file.WriteValue("X", X);
            file.WriteValue("Y", Y);
            file.WriteValue("Z", Z);
            file.EndObject();
        }

        public static List<TPoint> ParseVelnotoPositions(string velnotoPositions) {
            List<TPoint> points = new List<TPoint>();
            if (string.IsNullOrWhiteSpace(velnotoPositions))
                return points;

            var matches = Regex.Matches(velnotoPositions, @"\(([^\)]*)\)");
            foreach (Match m in matches) {
                var parts = m.Groups[1].Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length >= 3) {
                    if (double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double x) &&
                        double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double y) &&
                        double.TryParse(parts[2].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double z)) {
                        points.Add(new TPoint(x, y, z));
                    }
                }
            }
            return points;
        }
    }
}
