using System;

/// <summary>
/// Represents event data that contains a text value.
/// </summary>
internal sealed class FileEntry: EventArgs {
    /// <summary>
    /// Assigned only in the constructor, so the text never changes afterwards.
    /// </summary>
    private string messageValue;

    /// <summary>
    /// Initialize a new instance of the FileEntry class
    /// </summary>
    /// <param name="Message">A text value</param>
    internal FileEntry(string Message) {
        // Stored without a null check, so GetText returns null if null was passed.
        this.messageValue = Message;
    }

    /// <summary>
    /// Gets the text for this event.
    /// </summary>
    /// <returns>The text</returns>
    internal string GetText() {
        return messageValue;
    }
}
