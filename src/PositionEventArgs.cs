/*
 * Event data that carries one double, set when built and returned unchanged by GetProgressValue.
 */
using System;

internal sealed class PositionEventArgs : EventArgs
{
    private double doubleValue;

    internal PositionEventArgs(double value)
    {
        doubleValue = value;
    }

    internal double GetProgressValue()
    {
        return doubleValue;
    }
}
