/// <summary>
/// One tagged field of a zip entry's extra data.
/// </summary>
internal interface ExtraField
{
    short ID { get; }

    void Import(byte[] buffer, int index, int count);

    byte[] Export();
}

/// <summary>
/// An extra field of a tag the program has no class for: its bytes as they are.
/// </summary>
internal sealed class GenericExtraField : ExtraField
{
    private readonly short id;
    private byte[] data = new byte[0];

    internal GenericExtraField(short id)
    {
        this.id = id;
    }

    public short ID
    {
        get { return id; }
    }

    public void Import(byte[] buffer, int index, int count)
    {
        data = new byte[count];
        System.Array.Copy(buffer, index, data, 0, count);
    }

    public byte[] Export()
    {
        return data;
    }
}
