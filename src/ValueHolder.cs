/// <summary>
/// 保存兩個整數值與一個峰值
/// </summary>
sealed class ValueHolder
{
	private int primaryValue;
	private int secondaryValue;
	/// <summary>
	/// Starts at negative infinity, below every finite float, until SetPeakValue or SetAll changes
	/// it.
	/// </summary>
	private float peakValue;

	internal ValueHolder()
	{
		primaryValue = 0;
		secondaryValue = 0;
		peakValue = float.NegativeInfinity;
	}

	internal int GetSecondaryValue()
	{
		return secondaryValue;
	}

	internal void SetSecondaryValue( int value )
	{
		secondaryValue = value;
	}

	internal int GetPrimaryValue()
	{
		return primaryValue;
	}

	internal void SetPrimaryValue( int value )
	{
		primaryValue = value;
	}

	internal float GetPeakValue()
	{
		return peakValue;
	}

	internal void SetPeakValue( float value )
	{
		peakValue = value;
	}

	/// <summary>
	/// Replaces all three values in one call.
	/// </summary>
	internal void SetAll( int primary, int secondary, float peak )
	{
		primaryValue = primary;
		secondaryValue = secondary;
		peakValue = peak;
	}
}
