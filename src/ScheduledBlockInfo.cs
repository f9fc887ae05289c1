/*
 * Extends BlockInfo with the activity's scheduled start and end, read once at construction, so
 * later rescheduling does not change them.
 */
using PT.Scheduler;
using System;

namespace TorviMex.TorviMex.NoAnchorDrift;

internal class ScheduledBlockInfo : BlockInfo
{
    public DateTime StartTime;
    public DateTime EndTime;

    public ScheduledBlockInfo(BaseId a_resourceId, InternalActivity a_act) : base (a_resourceId, a_act)
    {
        StartTime = a_act.ScheduledStartDate;
        EndTime = a_act.ScheduledEndDate;
    }
}
