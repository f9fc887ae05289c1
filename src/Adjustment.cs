using System;
using PT.Scheduler;

namespace TorviMex.TorviMex.NoAnchorDrift;

internal class Adjustment
{
    public DateTime Time;
    public decimal ChangeQty;
    public BaseId ReasonId;
    #if DEBUG
    private string ReasonDesc;
    #endif

    public Adjustment(DateTime a_adjustmentTime, decimal a_adjustmentQty, BaseId a_reasonId)
    {
        Time = a_adjustmentTime;
        ChangeQty = a_adjustmentQty;
        ReasonId = a_reasonId;
    }

    public Adjustment(DateTime a_adjustmentTime, decimal a_adjustmentQty, BaseIdObject a_reason)
    {
        Time = a_adjustmentTime;
        ChangeQty = a_adjustmentQty;
        ReasonId = a_reason.Id;
        #if DEBUG
        ReasonDesc = a_reason.ToString();
        #endif
    }
}
