using System;

namespace TopUserExceptions
{
    /// <summary>
    /// Thrown when a capture, its parser or its filter can't be loaded.
    /// </summary>
    public class ParsingException : Exception
    {
        public ParsingException(string message)
            : base(message)
        {
        }
    }
}
