using System;

/// <summary>
/// Exception thrown by AudioTextMacrov2.0
/// </summary>
internal sealed class PackageFormatException : Exception
{
    /// <summary>
    /// Exception that may be thrown whilst using AudioTextMacrov2.0
    /// </summary>
    internal PackageFormatException(string reason) : base(reason)
    {
    }
}
