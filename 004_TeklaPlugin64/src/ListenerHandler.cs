using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Velnoto
{
    // Client of the Velnoto Desktop Listener (TorroVel) on the pipe "TorroVel": the import pauses it so that it
    // ignores the import's own changes, then hands it the components made and lets it watch again.
    // One text line per message, each answered by one line.
    public class ListenerHandler
    {
        private readonly ILogger logger;
        private readonly NamedPipeClientStream pipe;
        private readonly StreamReader reader;
        private readonly StreamWriter writer;

        // Throws when no listener answers within a second.
        public ListenerHandler(ILogger logger)
        {
            this.logger = logger;
            pipe = new NamedPipeClientStream(".", "TorroVel", PipeDirection.InOut);
            pipe.Connect(1000);
            reader = new StreamReader(pipe, new UTF8Encoding(false));
            // No byte order mark and "\n" line ends, so each message reaches the listener as one
            // plain line. AutoFlush sends it before the blocking read of the answer.
            writer = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        private string Send(string message)
        {
            logger.Log("ListenerHandler: " + message);
            writer.WriteLine(message);
            // Waits for the listener's line. The answer is null when the pipe closes first.
            string answer = reader.ReadLine();
            logger.Log("ListenerHandler: answer " + answer);
            return answer;
        }

        public bool PauseListener(int serverStamp, int localStamp, int n)
        {
            // Only an exact "OK" counts as paused; any other answer, null included, gives false.
            return Send(string.Format(CultureInfo.InvariantCulture, "PAUSE {0} {1} {2}", serverStamp, localStamp, n)) == "OK";
        }

        public void ContinueListener(SortedSet<string> componentGuids, int modNum)
        {
            try
            {
                // The GUIDs are joined with ";", so two components give "CONTINUE 10 A;B". An
                // empty set leaves a trailing space after the number.
                Send(string.Format(CultureInfo.InvariantCulture, "CONTINUE {0} {1}", modNum, string.Join(";", componentGuids)));
            }
            finally
            {
                // The pipe is closed even when the send fails, so one instance serves one pause
                // and one continue.
                pipe.Dispose();
            }
        }
    }
}
