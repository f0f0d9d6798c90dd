using System;

namespace Velnoto
{
    // Thrown after the error has been written to the Log: aborts the current component.
    public class VelnotoException : Exception
    {
        /// <summary>
        /// Without a message, Message is .NET's default text naming the exception type.
        /// </summary>
        public VelnotoException() { }

        public VelnotoException(string message) : base(message) { }
    }
}
