using System;

/// <summary>
/// A result notification that carries a flag.
/// </summary>	
sealed internal class FlaggedException : ResultEventArgs {
    // Private Members
    /// <summary>
    /// True if this exception can be recovered from.
    /// </summary>
    private bool flagged;

    //----------------------------------------------------------
    /// <summary>
    /// Constructs the notification based on a message.
    /// </summary>
    /// <param name="message">The error message.</param>
    /// <param name="recoverable">True if the error can be recovered from.</param>
    internal FlaggedException(String message, bool recoverable)
        : base(message) {
        // The flag is fixed at construction; there is no setter.
        flagged = recoverable;
    }

    //----------------------------------------------------------
    /// <summary>
    /// True if this exception can be recovered from.
    /// </summary>
    internal bool IsFlagged() {
        return flagged;
    }
}
