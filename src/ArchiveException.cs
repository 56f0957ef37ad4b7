/*
 * Serializable ServiceException subtype that wraps a caught exception, reusing its message, or
 * carries only a message.
 */
using System;
using System.Runtime.Serialization;

[Serializable()]
internal sealed class ArchiveException : ServiceException
{
  internal ArchiveException(Exception e) : base(e.Message,e) {}
  internal ArchiveException(string e) : base(e) {}
  protected ArchiveException(SerializationInfo e, StreamingContext s) : base(e, s) {}
}
