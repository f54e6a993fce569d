/*
 * Exception that carries the path of the file involved, together with its message and inner
 * exception.
 */
using System;

namespace AudioNote.IO
{
    class AudioFileException : Exception
    {
        public string FilePath { get; private set; }

        public AudioFileException(string message, string filePath, Exception innerException)
            : base(message, innerException)
        {
            this.FilePath = filePath;
        }
    }
}
