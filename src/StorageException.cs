/*
 * Left unsealed so QuotaException can derive from it, which makes it a single catch point for
 * storage errors beneath DecoderException.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
internal class StorageException : DecoderException
{
	protected StorageException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}

	internal StorageException()
	{
	}

	internal StorageException(string message) : base(message)
	{
	}

	internal StorageException(string message, Exception innerException) : base(message, innerException)
	{
	}
}
