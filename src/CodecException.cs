/*
 * Exception that carries only the message passed to its constructor.
 */
using System;

internal sealed class CodecException : Exception {
	internal CodecException(String p_sErrorMessage) : base(p_sErrorMessage) {
	}
}
