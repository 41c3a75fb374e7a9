using System;
using System.IO;

namespace MHAutoPatchNet.Services;

// Thrown when a cloned game file is held open by another program.
public sealed class CloneFileLockedException(string file, Exception inner)
    : IOException($"{file}: {inner.Message}", inner)
{
    /// <summary>
    /// The file as passed in, kept apart from the combined Message text.
    /// </summary>
    public string File { get; } = file;
}
