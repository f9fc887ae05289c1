/*
 * Identifies an activity on a resource by their ids; the job and operation names are captured only
 * in DEBUG builds, for inspection while debugging.
 */
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;
using PT.Transmissions;
using System.Diagnostics;

namespace TorviMex.TorviMex.NoAnchorDrift;

internal class BlockInfo
{
    public BaseId ActId;
    public BaseId ResourceId;

    public BlockInfo(BaseId a_resourceId, InternalActivity a_act)
    {
        ResourceId = a_resourceId;
        ActId = a_act.Id;
        // In non-DEBUG builds these calls and their argument expressions are dropped, so JobName
        // and OpName stay null.
        SetJobName(a_act.Operation.ManufacturingOrder.Job.Name);
        SetOpName(a_act.Operation.Name);
    }

    [Conditional("DEBUG")]
    private void SetJobName(string a_jobName)
    {
        JobName = a_jobName;
    }

    [Conditional("DEBUG")]
    private void SetOpName(string a_opName)
    {
        OpName = a_opName;
    }

    public string JobName { get; private set; }
    public string OpName { get; private set; }
}
