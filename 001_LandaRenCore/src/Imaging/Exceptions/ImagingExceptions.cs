/*
 * Defines exceptions raised for bad paths, missing or clashing files, bad rotations and
 * out-of-range pages. Each carries only a fixed message, except the working-path one, which also
 * keeps the path.
 */
using System;

namespace LandaRen.Core.Imaging.Exceptions
{
    /// <summary>
    /// A working, source or target path that fails the path checks (IsValidWorkingFilePath).
    /// </summary>
    public class InvalidWorkingFilePathException : Exception
    {
        public InvalidWorkingFilePathException(string path)
            : base("Invalid working file path: " + path)
        {
            // Kept apart from the message so a handler can read the failing path without parsing
            // text; a null path leaves nothing after the colon in the message.
            Path = path;
        }

        public string Path { get; }
    }

    public class InvalidTargetFilePathException : Exception
    {
        public InvalidTargetFilePathException() : base("Invalid target file path.") { }
    }

    public class SourceFileNotFoundException : Exception
    {
        public SourceFileNotFoundException() : base("The source file was not found.") { }
    }

    public class SourceTargetPathConflictException : Exception
    {
        public SourceTargetPathConflictException() : base("The source and target paths are the same.") { }
    }

    public class TargetFileAccessDeniedException : Exception
    {
        public TargetFileAccessDeniedException() : base("The target file cannot be written.") { }
    }

    public class TargetFileExistsException : Exception
    {
        public TargetFileExistsException() : base("The target file already exists.") { }
    }

    /// <summary>
    /// Carries no rotation value of its own; only the message states the allowed range.
    /// </summary>
    public class InvalidRotationException : Exception
    {
        public InvalidRotationException() : base("The rotation must be from 1 to 360 degrees.") { }
    }

    public class InvalidPageRangeException : Exception
    {
        public InvalidPageRangeException() : base("A page is outside the document.") { }
    }
}
