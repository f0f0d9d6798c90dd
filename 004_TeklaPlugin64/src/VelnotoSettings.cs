/*
 * Holds shared static state and helpers for the partial Velnoto class: output and log file names,
 * unique error-log naming, setup and running of a Tekla macro that explodes the selected
 * subassembly, and progress posting. SetExplodeSubMacro must run before RunExplodeSubMacro,
 * because it sets explodeSubMacroPath, and RunExplodeSubMacro returns false while that path is
 * blank. The log name and folder are derived lazily, from Filename and the user's desktop, on
 * first read.
 */
namespace Velnoto {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using Tekla.Structures;
    using Tekla.Structures.Model;
    using Tekla.Structures.Model.Operations;

    public partial class Velnoto
    {
        public const double defaultMaxErr = 0.1;
        public static SortedSet<string> lComponentList;
        public static MemMappedFile memMappedFile;
        public static AssemblyLists aLists;
        public static TransformationPlane originalPlane;

        public static string Filename {
            get => _filename;
            set => _filename = value;
        }

        public static string LogFilename {
            get {
                // Derived once and cached: with Filename "model" this yields "model.log", and
                // later changes to Filename no longer affect it unless LogFilename is reset to
                // null or empty.
                if (string.IsNullOrEmpty(_logFilename))
                {
                    _logFilename = _filename + ".log";
                }
                return _logFilename;
            }
            set => _logFilename = value;
        }

        public static string LogFilepath {
            get {
                // Falls back to the current user's desktop folder on first read, then keeps that
                // value.
                if (string.IsNullOrEmpty(_logFilepath))
                {
                    _logFilepath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                }
                return _logFilepath;
            }
            set => _logFilepath = value;
        }

        private static string GetLogFileName(string sessionid)
        {
            // Produces "<LogFilepath><separator>error_<sessionid>.log"; if that exists it tries
            // "error_<sessionid>-1.log", then "-2", and so on, returning the first name not on
            // disk without creating it.
            string basePath = string.Format(CultureInfo.InvariantCulture, "{0}{1}error_{2}", Velnoto.LogFilepath, Path.DirectorySeparatorChar, sessionid);
            string fileName = basePath + ".log";
            int index = 1;
            while (File.Exists(fileName))
            {
                fileName = basePath + "-" + index.ToString(CultureInfo.InvariantCulture) + ".log";
                index++;
            }
            return fileName;
        }

        public static void SetExplodeSubMacro()
        {
            logger.Log("SetExplodeSubMacro: Trying to set Explode macro.");
            string macroDirectories = null;
            string macroFileName = "VelnotoExplodeSub.cs";
            try
            {
                // The option can list several directories separated by ';', and only the first is
                // used; a missing or empty option is treated as failure and lands in the catch
                // below.
                if (!TeklaStructuresSettings.GetAdvancedOption("XS_MACRO_DIRECTORY", ref macroDirectories) || string.IsNullOrEmpty(macroDirectories))
                {
                    logger.Log("SetExplodeSubMacro: Could not get the macro directory for TeklaStructures.");
                    throw new Exception("Could not get the macro directory for TeklaStructures.");
                }
                string firstDirectory = macroDirectories.Split(';')[0];
                string macroDirectory = Path.Combine(firstDirectory, "modeling\\");
                logger.Log(string.Format(CultureInfo.InvariantCulture, "SetExplodeSubMacro: macroDirectory: {0}", macroDirectory));
                if (!Directory.Exists(macroDirectory))
                {
                    logger.Log(string.Format(CultureInfo.InvariantCulture, "SetExplodeSubMacro: Creating macroDirectory: {0}", macroDirectory));
                    Directory.CreateDirectory(macroDirectory);
                }
                Velnoto.explodeSubMacroPath = Path.Combine(macroDirectory, macroFileName);
                logger.Log(string.Format(CultureInfo.InvariantCulture, "SetExplodeSubMacro: explodeSubMacroPath: {0}", Velnoto.explodeSubMacroPath));
                // An existing file is reused as is and never overwritten, so its content is not
                // checked against the script below.
                if (File.Exists(Velnoto.explodeSubMacroPath))
                {
                    logger.Log("SetExplodeSubMacro: Macro found.");
                }
                else
                {
                    // The generated script calls the explode-selected-subassembly command on the
                    // main frame, acting on whatever is currently selected in the model.
                    string macroSource = "namespace Tekla.Technology.Akit.UserScript\r\n{\r\n    public class Script\r\n    {\r\n        public static void Run(Tekla.Technology.Akit.IScript akit)\r\n        {\r\n            akit.Callback(\"acmdExplodeSelectedSubassembly\", \"\", \"main_frame\");\r\n        }\r\n    }\r\n}";
                    File.WriteAllText(Velnoto.explodeSubMacroPath, macroSource);
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and swallowed; clearing the path makes
                // RunExplodeSubMacro return false instead of running a missing macro.
                logger.Log(string.Format(CultureInfo.InvariantCulture, "SetExplodeSubMacro: Exception thrown: {0} Ignored.", ex.Message));
                Velnoto.explodeSubMacroPath = string.Empty;
            }
        }

        public static bool RunExplodeSubMacro()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Velnoto.explodeSubMacroPath))
                    return false;
                // The macro is started by file name only, relying on Tekla to find it in its macro
                // directories.
                Operation.RunMacro("VelnotoExplodeSub.cs");
                // Blocks the caller, polling every 50 ms until the macro finishes; any exception
                // from starting or polling makes the method return false.
                while (Operation.IsMacroRunning())
                    Thread.Sleep(50);
            }
            catch
            {
                return false;
            }
            return true;
        }

        private static void NotifyProgress(AsyncOperation async, int progressPercentage)
        {
            // A null operation means no progress is reported.
            if (async == null)
                return;
            ProgressChangedEventArgs e = new ProgressChangedEventArgs(progressPercentage, null);
            // Post raises OnConnectProgressChanged on the context captured by the AsyncOperation
            // rather than on the calling thread.
            async.Post(e1 => Velnoto.OnConnectProgressChanged((ProgressChangedEventArgs)e1), e);
        }

        public static bool AllowModified {
            get => _allowModified;
            set => _allowModified = value;
        }

        public static void Connect()
        {
            // Forwards null to the one-argument Connect overload.
            Velnoto.Connect(null);
        }
    }
}
