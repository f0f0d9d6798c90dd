// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.UI): the model views, kept in views.xml of the
// model folder (<Views><View Name="..."/></Views>; Modify writes a view's placement and camera back).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model.UI
{
    public static class ViewHandler
    {
        /// <summary>The views of the model (views.xml of the model folder).</summary>
        public static ModelViewEnumerator GetAllViews() =>
            new ModelViewEnumerator(ViewFile.Load().Root.Elements("View").Select(e => View.From(e)).ToList());
    }

    public class ModelViewEnumerator
    {
        private readonly List<View> views;
        private int index = -1;

        internal ModelViewEnumerator(List<View> views) { this.views = views; }

        public View Current => index >= 0 && index < views.Count ? views[index] : null;

        public bool MoveNext() => ++index < views.Count;
    }

    /// <summary>A model view: its coordinate system, depth and work area, found by its name.</summary>
    public class View
    {
        public string Name { get; set; } = string.Empty;

        public CoordinateSystem ViewCoordinateSystem { get; set; } = new CoordinateSystem();

        public double ViewDepthUp { get; set; }

        public double ViewDepthDown { get; set; }

        public AABB WorkArea { get; set; } = new AABB(new Point(), new Point());

        internal static View From(XElement e) => new View
        {
            Name = (string)e.Attribute("Name") ?? string.Empty,
            ViewCoordinateSystem = new CoordinateSystem(ViewFile.Point(e, "Origin", new Point()), new Vector(ViewFile.Point(e, "AxisX", new Point(1, 0, 0))), new Vector(ViewFile.Point(e, "AxisY", new Point(0, 1, 0)))),
            ViewDepthUp = ViewFile.Number(e, "DepthUp"),
            ViewDepthDown = ViewFile.Number(e, "DepthDown"),
            WorkArea = new AABB(ViewFile.Point(e, "WorkAreaMin", new Point()), ViewFile.Point(e, "WorkAreaMax", new Point())),
        };

        public bool Select()
        {
            var e = ViewFile.Find(ViewFile.Load(), Name);
            if (e == null) return false;
            var v = From(e);
            ViewCoordinateSystem = v.ViewCoordinateSystem;
            ViewDepthUp = v.ViewDepthUp;
            ViewDepthDown = v.ViewDepthDown;
            WorkArea = v.WorkArea;
            return true;
        }

        public bool Modify()
        {
            var doc = ViewFile.Load();
            var e = ViewFile.Find(doc, Name);
            if (e == null) return false;
            ViewFile.Set(e, "Origin", ViewCoordinateSystem.Origin);
            ViewFile.Set(e, "AxisX", ViewCoordinateSystem.AxisX);
            ViewFile.Set(e, "AxisY", ViewCoordinateSystem.AxisY);
            e.SetAttributeValue("DepthUp", ViewDepthUp.ToString("R", CultureInfo.InvariantCulture));
            e.SetAttributeValue("DepthDown", ViewDepthDown.ToString("R", CultureInfo.InvariantCulture));
            ViewFile.Set(e, "WorkAreaMin", WorkArea.MinPoint);
            ViewFile.Set(e, "WorkAreaMax", WorkArea.MaxPoint);
            ViewFile.Save(doc);
            return true;
        }
    }

    /// <summary>The camera of a view: where it looks from, its direction, up vector and zoom.</summary>
    public class ViewCamera
    {
        public View View { get; set; }

        public Point Location { get; set; } = new Point();

        public Vector DirectionVector { get; set; } = new Vector(0, 0, -1);

        public Vector UpVector { get; set; } = new Vector(0, 1, 0);

        public double ZoomFactor { get; set; } = 1;

        public bool Select()
        {
            var e = View == null ? null : ViewFile.Find(ViewFile.Load(), View.Name);
            if (e == null) return false;
            Location = ViewFile.Point(e, "CameraLocation", Location);
            DirectionVector = new Vector(ViewFile.Point(e, "CameraDirection", DirectionVector));
            UpVector = new Vector(ViewFile.Point(e, "CameraUp", UpVector));
            ZoomFactor = e.Attribute("Zoom") == null ? ZoomFactor : ViewFile.Number(e, "Zoom");
            return true;
        }

        public bool Modify()
        {
            var doc = ViewFile.Load();
            var e = View == null ? null : ViewFile.Find(doc, View.Name);
            if (e == null) return false;
            ViewFile.Set(e, "CameraLocation", Location);
            ViewFile.Set(e, "CameraDirection", DirectionVector);
            ViewFile.Set(e, "CameraUp", UpVector);
            e.SetAttributeValue("Zoom", ZoomFactor.ToString("R", CultureInfo.InvariantCulture));
            ViewFile.Save(doc);
            return true;
        }
    }

    internal static class ViewFile
    {
        private static string Path => ModelStore.Connected ? System.IO.Path.Combine(ModelStore.ModelPath, "views.xml") : null;

        /// <summary>
        /// With no connected model or no views.xml file, this returns an empty Views root, so
        /// GetAllViews yields no view and Select and Modify of both View and ViewCamera return
        /// false. The real API answers these calls from the running Tekla Structures session
        /// instead.
        /// </summary>
        public static XDocument Load() => Path != null && File.Exists(Path) ? XDocument.Load(Path) : new XDocument(new XElement("Views"));

        public static void Save(XDocument doc)
        {
            if (Path != null) doc.Save(Path);
        }

        public static XElement Find(XDocument doc, string name) => doc.Root.Elements("View").FirstOrDefault(e => (string)e.Attribute("Name") == name);

        public static double Number(XElement e, string name) =>
            double.TryParse((string)e.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? d : 0;

        public static Point Point(XElement e, string name, Point fallback)
        {
            var v = ((string)e.Attribute(name) ?? "").Split(' ');
            return v.Length == 3 ? new Point(double.Parse(v[0], CultureInfo.InvariantCulture), double.Parse(v[1], CultureInfo.InvariantCulture), double.Parse(v[2], CultureInfo.InvariantCulture)) : fallback;
        }

        public static void Set(XElement e, string name, Point p) =>
            e.SetAttributeValue(name, string.Join(" ", new[] { p.X, p.Y, p.Z }.Select(d => d.ToString("R", CultureInfo.InvariantCulture))));
    }
}
