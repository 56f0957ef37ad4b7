/// <summary>
/// Holds a fixed start offset and length together with the OptionsQuestion they belong to, set once
/// in the constructor and read only through three getters.
/// </summary>
internal sealed class RangeEntry
{
	readonly int _startingPoint;
	readonly int _length;
	readonly OptionsQuestion _searchParameters;

	internal RangeEntry(OptionsQuestion searchParameters, int rangeStart, int length)
	{
		this._startingPoint = rangeStart;
		this._length = length;
		this._searchParameters = searchParameters;
	}

	internal int GetStart()
	{
		return this._startingPoint;
	}
	internal int GetLength()
	{
		return this._length;
	}
	internal OptionsQuestion GetSource()
	{
		return this._searchParameters;
	}
}
