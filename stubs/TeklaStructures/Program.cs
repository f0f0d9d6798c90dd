// Stand-in for the Tekla Structures host program (TeklaStructures.exe): "TeklaStructures.exe <modelFolder>" opens
// the model folder (TEKLA_MODEL_PATH for itself and the programs it starts), starts the programs Tekla starts with
// a model (app setting Startup: WelviRix) as its child processes, each in its own folder, and runs until a line
// "exit" comes on its input or it is killed.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Tekla.Structures.Model;

namespace TeklaStructures
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: TeklaStructures.exe <modelFolder>");
                return 1;
            }
            var folder = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("TEKLA_MODEL_PATH", folder);
            if (!new Model().GetConnectionStatus())
                return 1;
            Console.WriteLine("Model open: " + folder);

            foreach (var program in (ConfigurationManager.AppSettings["Startup"] ?? "").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, program));
                var started = Process.Start(new ProcessStartInfo(path) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(path) });
                Console.WriteLine("Started {0}: pid {1}", path, started.Id);
            }

            string line;
            while ((line = Console.ReadLine()) != null)
                if (line.Trim() == "exit")
                    return 0;
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
