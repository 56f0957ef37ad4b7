/*
 * Serializable ServiceException subtype that wraps an inner exception or holds a message.
 */
using System;

[Serializable()]
internal sealed class WrappedFaultException : ServiceException
{
  /// <summary>
  /// Reuses the inner message as its own; a null e throws NullReferenceException here.
  /// </summary>
  internal WrappedFaultException(Exception e) : base(e.Message, e) {}
  internal WrappedFaultException(string e) : base(e) {}
  protected WrappedFaultException(System.Runtime.Serialization.SerializationInfo e, System.Runtime.Serialization.StreamingContext s) : base(e,s) {}
}
