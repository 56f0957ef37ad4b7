using System;
using System.Windows.Forms;

/// <summary>
/// The kinds of clip name FormatDetector tells apart.
/// </summary>
internal enum ClipType
{
    Unknown,
    Numbered,
    Prefixed
}

/// <summary>
/// A notification with a message (FlaggedException adds a flag).
/// </summary>
internal class ResultEventArgs : EventArgs
{
    private readonly string message;

    internal ResultEventArgs(string message)
    {
        this.message = message;
    }

    internal string GetMessage()
    {
        return message;
    }
}

/// <summary>
/// The form DialogRunner shows while its callback runs.
/// </summary>
internal sealed class WaitDialog : Form
{
    internal WaitDialog()
    {
        Text = "Please wait";
        ClientSize = new System.Drawing.Size(240, 60);
        StartPosition = FormStartPosition.CenterScreen;
        ControlBox = false;
    }
}

/// <summary>
/// The mode of a row of the annotation editor (EditableListView).
/// </summary>
internal sealed class ModeSelector : ComboBox
{
    internal const string FirstMode = "Random";
    internal const string SecondMode = "Sequential";

    internal ModeSelector()
    {
        DropDownStyle = ComboBoxStyle.DropDownList;
        Items.Add(FirstMode);
        Items.Add(SecondMode);
    }
}

// The types of the fields of two fragments (MediaSession.cs, ServiceOptions.cs) whose members
// nothing uses: their plainest declarations.
internal sealed class Profile
{
}

internal sealed class KeyProvider
{
}

internal delegate void ProgressHandler2(object sender, ProgressEventArgs e);

internal class EntryBase
{
}

internal sealed class EntryFactory : EntryBase
{
}

internal enum BufferMode
{
    Full
}

internal sealed class LoadStrategy
{
}

internal sealed class StoreOptions
{
}

internal sealed class EvictionPolicyType
{
}

internal sealed class ExpiryPolicyType
{
}

internal sealed class SizeLimitSettings
{
}

internal sealed class ClockSource
{
}
