// A stand-in for the host scheduler's API (PT.Scheduler.Simulation.Customizations): the bases that the
// host's customizations derive from and the helpers it hands them. The host's calls are left to the caller.
using PT.Scheduler;
using PT.Transmissions;

namespace PT.Scheduler.Simulation.Customizations;

public abstract class SchedulabilityCustomization
{
    public abstract string Name { get; }
    public abstract string Description { get; }

    protected abstract void SimulationInitialization(ScenarioDetail a_sd, SchedulabilitySimulationInitializationHelper a_schedulabilityHelper, ScenarioDetail.SimulationType a_simulationType, ScenarioBaseT a_transmission);

    protected abstract bool IsSchedulable(ScenarioDetail a_sd, ScenarioDetail.SimulationType a_simType, long a_clock, long a_simulationClock, BaseResource a_res, BaseActivity a_activity, SchedulableInfo a_schedulableInfo, out long o_postEventTime);
}

public abstract class OperationScheduled
{
    public abstract string Name { get; }
    public abstract string Description { get; }

    protected abstract void Scheduled(InternalOperation a_io, ref ChangeableOperationValues r_changableOperationValues, ScenarioDetail a_sd, long a_simClock);
}

public abstract class PostSimStageCustomization
{
    public abstract string Name { get; }
    public abstract string Description { get; }

    protected abstract void PostSimStageSetup(ScenarioDetail.SimulationType a_simType, ScenarioBaseT a_t, ScenarioDetail a_sd, PostSimStageChangeHelper a_changeHelper, int a_currentSimStageIdx, int a_lastSimStageIdx);
}

public class ChangeableOperationValues
{
}

/// <summary>
/// Values to change on one operation; only those that were set are applied.
/// </summary>
public class BaseOperationValueChanges
{
    private readonly BaseOperation m_operation;
    private bool? m_onHold;
    private long? m_holdUntil;

    public BaseOperationValueChanges(BaseOperation a_operation)
    {
        m_operation = a_operation;
    }

    public bool OnHold
    {
        set => m_onHold = value;
    }

    public long HoldUntil
    {
        set => m_holdUntil = value;
    }

    internal void Apply()
    {
        if (m_onHold.HasValue)
        {
            m_operation.OnHold = m_onHold.Value;
        }
        if (m_holdUntil.HasValue)
        {
            m_operation.HoldUntil = new System.DateTime(m_holdUntil.Value);
        }
    }
}

/// <summary>
/// Applies each operation changer to its operation as it is added.
/// </summary>
public class OperationChanger
{
    public void AddOperationChanger(BaseOperationValueChanges a_changes)
    {
        a_changes.Apply();
    }
}

public class SchedulabilitySimulationInitializationHelper
{
    public OperationChanger SchedulabilityChanger { get; } = new OperationChanger();
}

public class PostSimStageChangeHelper
{
    public OperationChanger SchedulabilityChangeHelper { get; } = new OperationChanger();
}
