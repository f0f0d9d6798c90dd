// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model.Events): model events a program registers for.
// TeklaStructuresExit is raised when the model folder (TEKLA_MODEL_PATH) goes away while the program waits.
using System;
using System.IO;
using System.Threading;

namespace Tekla.Structures.Model
{
    public class Events
    {
        public delegate void TeklaStructuresExitDelegate();

        public event TeklaStructuresExitDelegate TeklaStructuresExit;

        private Timer watch;

        public void Register()
        {
            var folder = ModelStore.ModelPath;
            watch = new Timer(_ =>
            {
                // Never raised here without a model path, unlike Tekla on exit.
                if (folder != null && !Directory.Exists(folder))
                {
                    UnRegister();
                    TeklaStructuresExit?.Invoke();
                }
            }, null, 1000, 1000);
        }

        public void UnRegister()
        {
            watch?.Dispose();
            watch = null;
        }
    }
}
