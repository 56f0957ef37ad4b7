/*
 * A sealed leaf under StorageException, so a handler catching StorageException or DecoderException
 * also catches it; its constructors add nothing beyond the base.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
internal sealed class QuotaException : StorageException
{
	protected QuotaException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}

	internal QuotaException()
	{
	}

	internal QuotaException(string message) : base(message)
	{
	}

	internal QuotaException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
