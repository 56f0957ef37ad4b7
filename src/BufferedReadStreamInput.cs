using System.IO;

internal partial class BufferedReadStream
{
    /// <summary>
    /// Hands the inflater the buffered input not read yet, refilling the buffer from the base
    /// stream when none is left.
    /// </summary>
    protected void FillBuffer()
    {
        if (Buffer.GetAvailable() <= 0)
        {
            Buffer.Fill();
            if (Buffer.GetAvailable() <= 0)
                throw new EndOfStreamException("Unexpected end of the compressed data");
        }
        Buffer.SetInflaterInput(ReadState);
    }
}
