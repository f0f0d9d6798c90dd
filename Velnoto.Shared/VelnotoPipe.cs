using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace Velnoto
{
    // The named pipe "VelnotoPipe_<Name>" on which Velnoto Connect hands a component its JSON: the server waits
    // for the plug-in in the background, so that the component's Insert that follows is not blocked.
    public class VelnotoPipe
    {
        private readonly NamedPipeServerStream server;
        private readonly byte[] data;

        public VelnotoPipe(string name, string data)
        {
            this.data = Encoding.UTF8.GetBytes(data);
            server = new NamedPipeServerStream(name, PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        public void WaitForConnection()
        {
            server.BeginWaitForConnection(Connected, null);
        }

        private void Connected(IAsyncResult result)
        {
            try
            {
                server.EndWaitForConnection(result);
                server.Write(data, 0, data.Length);
                server.Flush();
            }
            catch (IOException) { }
            finally
            {
                server.Dispose();
            }
        }

        // The plug-in's side: the JSON served on the pipe, or null when nobody serves it.
        public static string Read(string name, int timeout = 2000)
        {
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", name, PipeDirection.In))
            {
                try
                {
                    client.Connect(timeout);
                }
                catch (TimeoutException)
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(client, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
