/// <summary>
/// A running checksum over bytes.
/// </summary>
internal interface Checksum
{
    long Value { get; }

    void Reset();

    void Update(int bval);
}
