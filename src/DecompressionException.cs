/*
 * Defines a sealed error type under DecoderException for decompression failures; its four
 * constructors only forward a message, an inner exception or serialized state to the base.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
internal sealed class DecompressionException : DecoderException
{
	protected DecompressionException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}

	internal DecompressionException()
	{
	}

	internal DecompressionException(string message) : base(message)
	{
	}

	internal DecompressionException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
