namespace Velnoto
{
    // Trace sink handed to Velnoto Connect by the program that runs it (IxleVia's and InspectVelnoto's TraceLog).
    public interface ILogger
    {
        void Log(string message);
    }
}
