/*
 * Platform hook that forwards each scheduled operation to the NoAnchorDrift instance, which
 * records the operation's material use and output as ATP adjustments. SimulationInitialization
 * must run first to supply that instance.
 */
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;

namespace TorviMex.TorviMex.NoAnchorDrift;

public class OperationScheduled : PT.Scheduler.Simulation.Customizations.OperationScheduled
{
    private NoAnchorDrift m_noAnchorDriftCust;
        
    public void SimulationInitialization(ScenarioDetail a_sd, NoAnchorDrift a_noAnchorDriftCust)
    {
        m_noAnchorDriftCust = a_noAnchorDriftCust;
    }

    /// <summary>
    /// Public entry so the protected Scheduled override can be driven from outside the platform.
    /// </summary>
    public void ScheduledExternalCall(InternalOperation a_io, ref ChangeableOperationValues r_changableOperationValues, ScenarioDetail a_sd, long a_simClock)
    {
        Scheduled(a_io, ref r_changableOperationValues, a_sd, a_simClock);
    }

    protected override void Scheduled(InternalOperation a_io, ref ChangeableOperationValues r_changableOperationValues, ScenarioDetail a_sd, long a_simClock)
    {
        // Until SimulationInitialization sets the reference, scheduled operations are ignored.
        if (m_noAnchorDriftCust != null)
        {
            m_noAnchorDriftCust.OperationScheduled(a_io, a_simClock);
        }
    }

    public override string Name => "OperationScheduled";

    public override string Description => "This is required for the CTP customization to work.";


}
