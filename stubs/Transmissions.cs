// A stand-in for the host scheduler's API (PT.Transmissions): the requests that start a simulation.
using PT.Scheduler;

namespace PT.Transmissions;

public class ScenarioBaseT
{
}

public class ScenarioDetailOptimizeT : ScenarioBaseT
{
}

public class ScenarioDetailExpediteMOsT : ScenarioBaseT
{
    public class MOKey
    {
        public BaseId JobId { get; set; }
    }

    public SimpleLinkedList<MOKey> MOs { get; } = new SimpleLinkedList<MOKey>();
}
