/*
 * Defines a sealed DecoderException subtype for an invalid mode; it adds no fields, so each
 * constructor just passes a message, an inner exception or serialized state to the base.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security.Permissions;

[Serializable]
internal sealed class InvalidModeException : DecoderException
{
	protected InvalidModeException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}

	internal InvalidModeException()
	{
	}

	internal InvalidModeException(string message) : base(message)
	{
	}

	internal InvalidModeException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
