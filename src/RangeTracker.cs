/*
 * Tracks a span as a start index and a count, and the count doubles as state. A positive count is
 * a matched span of that length, -1 (after Clear) is no match, and -2 (initial or after Reset) is
 * an open partial match.
 */
using System.Net.Sockets;

internal sealed class RangeTracker
{
	private int start=-1;
	private int count=-2;

	internal RangeTracker()
	{
		Reset();
	}
	internal int GetStart()
	{
		return start;
	}
	internal int GetEnd()
	{
		// The end is inclusive: start 4 with count 3 gives 6.
		return start+count-1;
	}
		
	internal int GetSign()
	{
		int sign;
		if (count>0)
		{
			sign=count;
		}
		else if (count==0)
		{
			sign=1;
		}
		else
		{
			sign=0;
		}
		return sign;
	}

	internal RangeKind GetKind()
	{
		// -1: no match at all
		//  1: match ok
		// -2: partly option match already
		RangeKind sign;
		if (count>0)
		{
			sign=RangeKind.Matched;
		}
		else
		{
			int num=count;
			if (num==-1)
			{
				sign=RangeKind.NoMatch;
			}
			else
			{
				sign=RangeKind.PartialMatch;
			}
		}
		return sign;
	}

	protected void Reset()
	{
		start=-1;
		count=-2;
	}
	
	internal void SetRange(int ind, int num)
	{
		start=ind;
		count=num;
	}

	internal void Clear()
	{
		start=-1;
		count=-1;
	}

	internal bool Validate(int st, int op, int dist)
	{
		// return true;  keep match
		// return false; end match
		if (count>0)
		{
			if (dist<count || start<st || GetEnd()>op)
			{
				Reset();
			}
		}
		// Returns false only for the -2 state, whether it was untouched or just reset above.
		return !(count==-2);
	}
}
