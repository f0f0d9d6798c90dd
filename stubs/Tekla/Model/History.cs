// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.History): the model's modification stamps,
// read from history.ini in the model folder (LocalStamp=n, ServerStamp=m lines; 0 when absent).
using System;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Tekla.Structures.Model.History
{
    public class ModificationStamp
    {
        public ModificationStamp(int localStamp, int serverStamp)
        {
            LocalStamp = localStamp;
            ServerStamp = serverStamp;
        }

        public int LocalStamp { get; set; }

        public int ServerStamp { get; set; }
    }

    public static class ModelHistory
    {
        public static ModificationStamp GetCurrentModificationStamp()
        {
            var file = ModelStore.Connected ? Path.Combine(ModelStore.ModelPath, "history.ini") : null;
            var lines = file != null && File.Exists(file) ? File.ReadAllLines(file) : new string[0];
            int Read(string name) => lines.Select(l => l.Split('=')).Where(kv => kv.Length == 2 && kv[0].Trim() == name)
                .Select(kv => int.Parse(kv[1].Trim(), CultureInfo.InvariantCulture)).FirstOrDefault();
            return new ModificationStamp(Read("LocalStamp"), Read("ServerStamp"));
        }
    }
}
