// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.Operations): moving model objects.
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

        /// <summary>
        /// Runs a macro file found in a folder of XS_MACRO_DIRECTORY (or its modeling subfolder): the run is recorded in
        /// macros.log in the model folder, and the Akit callbacks the file calls are done (acmdExplodeSelectedSubassembly:
        /// the selected sub-assemblies are exploded into their parents).
        /// </summary>
        public static bool RunMacro(string fileName)
        {
            string dirs = null;
            if (!TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref dirs)) return false;
            var file = dirs.Split(';').Where(d => d.Length > 0)
                .SelectMany(d => new[] { d + fileName, System.IO.Path.Combine(d, fileName), System.IO.Path.Combine(d, "modeling", fileName), d + "modeling\\" + fileName, System.IO.Path.Combine(d + "modeling\\", fileName) })
                .FirstOrDefault(System.IO.File.Exists);
            if (file == null) return false;
            System.IO.File.AppendAllText(System.IO.Path.Combine(ModelStore.ModelPath, "macros.log"), fileName + System.Environment.NewLine);
            if (System.IO.File.ReadAllText(file).Contains("\"acmdExplodeSelectedSubassembly\""))
                foreach (var id in UI.ModelObjectSelector.Selected)
                    (ModelStore.Instantiate(id) as Assembly)?.Explode();
            return true;
        }

        /// <summary>Macros run to the end inside RunMacro.</summary>
        public static bool IsMacroRunning() => false;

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
    }
}
