using System;

/// <summary>
/// Speaktext error arguments.
/// </summary>
sealed internal class ErrorEventArgs : EventArgs {
    // Private Members
    /// <summary>
    /// The handled utterance.
    /// </summary>
    private String message;
    /// <summary>
    /// The exception to accompany the event.
    /// </summary>
    private Exception exception;
    /// <summary>
    /// True if you want other handlers to be called.
    /// </summary>
    private bool recoverable;

    /// <summary>
    /// Constructor.
    /// </summary>
    internal ErrorEventArgs(String utterance, Exception exception) {
        message = utterance;
        this.exception = exception;
        // Every event starts recoverable; only SetRecoverable changes this. The message and the
        // exception are stored as given, including null.
        recoverable = true;
    }

    /// <summary>
    /// Access the utterance.
    /// </summary>
    internal String GetMessage() {
        return message;
    }

    /// <summary>
    /// Access the exception.
    /// </summary>
    internal Exception GetException() {
        return exception;
    }

    /// <summary>
    /// If you wan other handlers to continue being called
    /// set this to true.
    /// </summary>
    internal bool IsRecoverable() {
        return recoverable;
    }

    /// <summary>
    /// True to have other handlers called.
    /// </summary>
    internal void SetRecoverable(bool value) {
        recoverable = value;
    }
}
