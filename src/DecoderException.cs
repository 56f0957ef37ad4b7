/*
 * Defines exception types. DecoderException derives from ApplicationException and has
 * CorruptDataException as a sealed subtype. ServiceException derives directly from Exception, so a
 * handler catching DecoderException does not catch it.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
internal class DecoderException : ApplicationException
{
  internal DecoderException(string message, Exception inner) 
      : base(message, inner) {}

  internal DecoderException() {}

  internal DecoderException(string message) : base(message) {}
  /// <summary>
  /// Protected so that only derived types and binary deserialization can rebuild the exception from
  /// stored SerializationInfo.
  /// </summary>
  protected DecoderException(SerializationInfo info, StreamingContext context) : base(info, context){}
}

/// <summary>
/// A catch of DecoderException also receives this type.
/// </summary>
[Serializable]
internal sealed class CorruptDataException : DecoderException
{
  internal CorruptDataException() {}

  internal CorruptDataException(string message) : base(message) {}

  internal CorruptDataException(string message, Exception inner) : base(message, inner) {}

  protected CorruptDataException(SerializationInfo info, StreamingContext context) : base(info, context) {}
}



/// <summary>
/// Stands outside the DecoderException hierarchy.
/// </summary>
[Serializable]
internal class ServiceException : Exception {

  internal ServiceException(string message, Exception inner) : base(message, inner) {}

internal ServiceException(string message) : base(message) {}
  protected ServiceException(SerializationInfo info, StreamingContext context) : base(info, context){}
}
