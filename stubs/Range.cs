// A stand-in for the host scheduler's API (PT.Common.Range): counts how many ranges overlap.
using System.Collections.Generic;
using System.Numerics;

namespace PT.Common.Range;

/// <summary>
/// Ranges are taken as [start, end): ranges that only touch do not overlap.
/// </summary>
public class RangeValidator<T> where T : INumber<T>
{
    // Each range adds one at its start and takes one away at its end.
    private readonly SortedDictionary<T, int> m_changes = new SortedDictionary<T, int>();

    public void Add(T a_start, T a_end)
    {
        if (a_start < a_end)
        {
            m_changes[a_start] = m_changes.GetValueOrDefault(a_start) + 1;
            m_changes[a_end] = m_changes.GetValueOrDefault(a_end) - 1;
        }
    }

    /// <summary>
    /// Returns the greatest number of ranges that overlap at one instant (0 with none added), and sets
    /// the arguments to that number and to the end of the first span where that many overlap.
    /// </summary>
    public int FindIntersection(ref T r_highestOverlaps, ref T r_end)
    {
        int current = 0;
        int highest = 0;
        bool inHighestSpan = false;
        foreach (KeyValuePair<T, int> change in m_changes)
        {
            current += change.Value;
            if (current > highest)
            {
                highest = current;
                inHighestSpan = true;
            }
            else if (inHighestSpan && current < highest)
            {
                r_end = change.Key;
                inHighestSpan = false;
            }
        }
        r_highestOverlaps = T.CreateChecked(highest);
        return highest;
    }
}
