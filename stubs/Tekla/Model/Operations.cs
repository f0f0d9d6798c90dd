// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.Operations): moving model objects, running macros.
using System;
using System.IO;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model.Operations
{
    public static class Operation
    {
        /// <summary>Moves the object (and the cuts of a part) by the vector, given in the current work plane.</summary>
        public static bool MoveObject(ModelObject modelObject, Vector translation)
        {
            var r = modelObject?.Stored;
            if (r == null || translation == null) return false;
            var delta = ModelStore.Plane.DirToGlobal(V3.Of(translation));
            foreach (var id in new[] { r.Id }.Concat(ModelStore.All.Where(o => o.Refs("@Father").Contains(r.Id)).Select(o => o.Id)))
                Move(ModelStore.Get(id).Bag, delta);
            ModelStore.Touch();
            modelObject.Select();
            return true;
        }

        /// <summary>Shifts every stored point of an object (and of a cut's operative part); directions stay.</summary>
        private static void Move(Bag b, V3 delta)
        {
            foreach (var key in b.Keys("").Where(k => !k.StartsWith("Attribute.")))
            {
                var name = key.Substring(key.LastIndexOf('.') + 1);
                if (name == "Start" || name == "End" || name == "First" || name == "Second" || name == "Origin" || char.IsDigit(name[0]) && key.Contains("Contour."))
                    b.Set(key, b.Vec(key) + delta);
                else if (name == "Polygon")
                    b.Set(key, string.Join(";", b.Get(key).Split(';').Where(p => p.Length > 0).Select(p => (V3.Parse(p) + delta).ToString())));
            }
        }

        /// <summary>
        /// Runs a macro: the file, relative to the "modeling" folder of the first XS_MACRO_DIRECTORY entry, must be
        /// there. The stand-in cannot run Tekla's Akit scripts; it records the run in macros.log of the model folder.
        /// </summary>
        public static bool RunMacro(string fileName)
        {
            string dirs = null;
            if (!ModelStore.Connected || !TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref dirs)) return false;
            var folder = dirs.Split(';')[0] + "modeling\\";
            var file = new[] { Path.Combine(folder, fileName), Path.Combine(folder.Replace('\\', '/'), fileName.Replace('\\', '/')) }.FirstOrDefault(File.Exists);
            if (file == null) return false;
            File.AppendAllText(Path.Combine(ModelStore.ModelPath, "macros.log"), DateTime.Now.ToString("s") + "\t" + Path.GetFullPath(file) + "\n");
            return true;
        }

        public static bool IsMacroRunning() => false;
    }
}
