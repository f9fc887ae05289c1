// A stand-in for the host scheduler's API (PT.SchedulerDefinitions): the enumerations that src/ reads.
namespace PT.SchedulerDefinitions;

public static class MaterialRequirementDefs
{
    public enum constraintTypes { None, ConstrainedByAvailableDate }
}

public static class InternalResourceDefs
{
    public enum capacityTypes { SingleTasking, Sequencing }
}
