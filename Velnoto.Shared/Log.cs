using System;
using System.Globalization;
using System.IO;

namespace Velnoto
{
    // The error log of an import session: the plug-in and Velnoto Connect write one line per error to the file
    // named by the component's "error_log"; Velnoto Connect reads it back (ErrorTable) when the session ends.
    // Each line holds, tab-separated: error level, component id, connection id, main GUID, secondary GUID,
    // part type, part id, message.
    public class Log
    {
        public enum ErrLevel { Error, Warning }

        public enum PartType
        {
            Unknown, Session, Component, Connection, ShearPlate, BeamPrep, HSSBeamPrep, AngleBeamPrep, DirectWeld,
            Doubler, StiffenerGroup, Stiffener, SidePlateGroup, SidePlate, FillerPlate, EndPlate, KnifePlate, GussetPlate,
            AngleGroup, Angle, RightAngle, LeftAngle, RightBotAngle, LeftBotAngle, ClawAnglesGroup, PlateWasher,
            BoltArrangement, BoltArray
        }

        public static Log Instance { get; } = new Log();

        public int SessionId { get; set; }

        public string Filename { get; private set; }

        private StreamWriter writer;

        private Log() { }

        public void SetFilename(string filename)
        {
            Close();
            Filename = filename;
        }

        // Appends one error; false when there is no log file to write to.
        public bool WriteError(int compId, int connId, string mainGuid, string secGuid, PartType type, object id, string msg, ErrLevel level = ErrLevel.Error)
        {
            try
            {
                if (writer == null)
                {
                    if (string.IsNullOrEmpty(Filename))
                        return false;
                    writer = new StreamWriter(Filename, true) { AutoFlush = true };
                }
                writer.WriteLine(string.Join("\t", level, compId.ToString(CultureInfo.InvariantCulture), connId.ToString(CultureInfo.InvariantCulture),
                    mainGuid, secGuid, TypeString(type), Convert.ToString(id, CultureInfo.InvariantCulture), (msg ?? string.Empty).Replace('\t', ' ').Replace("\r", " ").Replace('\n', ' ')));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void Close()
        {
            writer?.Close();
            writer = null;
        }

        // The part type as the user reads it, e.g. "Shear Plate".
        public static string TypeString(PartType type)
        {
            string name = type.ToString();
            string text = string.Empty;
            for (int i = 0; i < name.Length; i++)
            {
                if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
                    text += " ";
                text += name[i];
            }
            return text;
        }
    }
}
