/*
 * Copies an inventory's platform adjustments into local Adjustment records and keeps them ordered
 * by Time, so ATPManager can walk them by index as a timeline and stop at the first one past the
 * lead-time horizon.
 */
using PT.Scheduler;
using System.Collections.Generic;
using System.Linq;

namespace TorviMex.TorviMex.NoAnchorDrift;

internal class AdjustmentList
{
    private List<Adjustment> m_adjustments;

    public AdjustmentList(ReadOnlyAdjutmentArray a_originalList)
    {
        m_adjustments = new List<Adjustment>();
        for (int i = 0; i < a_originalList.Count; i++)
        {
            PT.Scheduler.Adjustment adjustment = a_originalList[i];
            BaseId reasonId;
            if (adjustment.Reason != null)
            {
                reasonId = adjustment.Reason.Id;
            }
            else
            {
                reasonId = BaseId.NULL_ID;
            }
            m_adjustments.Add(new Adjustment(adjustment.AdjDate, adjustment.ChangeQty, reasonId));
        }
        Sort();
    }

    public Adjustment this[int a_index]
    {
        get
        {
            return m_adjustments[a_index];
        }
    }

    public void Add(Adjustment a_adjustment)
    {
        m_adjustments.Add(a_adjustment);
        // Every Add re-sorts the whole list; OrderBy is stable, so adjustments with equal times
        // keep their insertion order.
        Sort();
    }

    public int Count => m_adjustments.Count;

    private void Sort()
    {
        m_adjustments = m_adjustments.OrderBy(o => o.Time).ToList();
    }
}
