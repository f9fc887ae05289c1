/*
 * Runs each job of the customizations through the Scenario fixture. A test builds jobs, plays an
 * optimize, expedite or post-simulation stage, and then checks what IsSchedulable answers and
 * which retry tick it returns, or which holds the operations carry. A refused clash is expected to
 * give a retry one tick past the hour the obstacle ends.
 */
using PT.Scheduler;
using PT.SchedulerDefinitions;
using PT.Transmissions;
using Xunit;

namespace TorviMex.Tests;

/// <summary>
/// One test a job of shared/jobs.md, through the public calls that the host's part uses.
/// </summary>
public class JobTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh scenario.
    /// </summary>
    private readonly Scenario m_scenario = new Scenario();

    [Fact]
    public void Job1_AnchoredBlockOnMachine_RefusesAClashToOneTickPastTheBlock()
    {
        InternalActivity anchored = m_scenario.AddJob(m_scenario.Machine, 8, 12, true);
        InternalActivity free = m_scenario.AddJob(null, 0, 4, false);
        m_scenario.Optimize();

        // The request from 10 to 14 meets the block from 8 to 12, so the retry is expected at
        // 12:00 plus one tick; the anchored activity, asked about at its own place, passes.
        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 14, out long retry));
        Assert.Equal(Scenario.At(12).Ticks + 1, retry);
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, anchored, 8, 12, out _));
    }

    [Fact]
    public void Job2_CrewResource_RefusesWhenAsManyBlocksOverlapAsPeople()
    {
        m_scenario.AddJob(m_scenario.Crew, 8, 12, true);
        m_scenario.AddJob(m_scenario.Crew, 10, 14, true);
        InternalActivity free = m_scenario.AddJob(null, 0, 4, false);
        m_scenario.Optimize();

        // Beside one block a second person is free; beside two, the crew of two is full until 12.
        Assert.True(m_scenario.IsSchedulable(m_scenario.Crew, free, 12, 14, out _));
        // From 10 to 12 both blocks overlap the request and fill the crew; that span ends at 12,
        // hence the retry one tick later.
        Assert.False(m_scenario.IsSchedulable(m_scenario.Crew, free, 9, 13, out long retry));
        Assert.Equal(Scenario.At(12).Ticks + 1, retry);
    }

    [Fact]
    public void Job3_MaterialCheck_RefusesAShortageWithinLeadTimeOnAFirstRun()
    {
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        MaterialRequirement req = m_scenario.Require(free, 5);
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(20), ChangeQty = -8 });
        m_scenario.Optimize();

        // Hour 20 takes 8 of the 10 on hand, leaving 2 against a need of 5, so the retry falls one
        // tick past that adjustment.
        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out long retry));
        Assert.Equal(Scenario.At(20).Ticks + 1, retry);

        // With no constraint, or with the shortage at hour 20 lying past a horizon that ends at
        // hour 10, the same request is expected to pass.
        req.ConstraintType = MaterialRequirementDefs.constraintTypes.None;
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));

        req.ConstraintType = MaterialRequirementDefs.constraintTypes.ConstrainedByAvailableDate;
        m_scenario.Sd.PlanningHorizonEnd = Scenario.At(10);
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));
    }

    [Fact]
    public void Job4_ABookedOperation_IsSeenByALaterMaterialCheck()
    {
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        m_scenario.Require(free, 5);
        InternalActivity consumer = m_scenario.AddJob(null, 15, 16, false);
        m_scenario.Require(consumer, 8);
        m_scenario.Optimize();
        m_scenario.OperationScheduled.SimulationInitialization(m_scenario.Sd, m_scenario.NoAnchorDrift);
        // Before the consumer is booked the need of 5 is met; once its 8 at hour 15 count, 2
        // remain, so the retry is one tick past hour 15.
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));

        m_scenario.Scheduled(consumer);

        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out long retry));
        Assert.Equal(Scenario.At(15).Ticks + 1, retry);
    }

    [Fact]
    public void Job5_Expedite_HoldsEveryScheduledOperationUntilItsStart()
    {
        InternalActivity expedited = m_scenario.AddJob(null, 2, 4, false);
        InternalActivity other = m_scenario.AddJob(null, 6, 8, false);
        m_scenario.Expedite(expedited.Operation.ManufacturingOrder.Job.Id);

        // Both operations are expected to be held, each until its own start rather than the
        // expedited one's.
        Assert.True(expedited.Operation.OnHold);
        Assert.Equal(Scenario.At(2), expedited.Operation.HoldUntil);
        Assert.True(other.Operation.OnHold);
        Assert.Equal(Scenario.At(6), other.Operation.HoldUntil);
    }

    [Fact]
    public void Job6_PostSimulation_RefreshesTheSnapshotAndUndoesTheExpeditesHolds()
    {
        InternalActivity expedited = m_scenario.AddJob(null, 2, 4, false);
        m_scenario.Require(expedited, 5);
        m_scenario.Expedite(expedited.Operation.ManufacturingOrder.Job.Id);
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, expedited, 10, 12, out _));

        // The simulation used 8 of the 10 on hand at hour 20; after the stage the check sees it.
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(20), ChangeQty = -8 });
        // The stage is expected to lift the expedite's hold and to let the check see the hour-20
        // adjustment added after the expedite.
        m_scenario.PostSimulation();

        Assert.False(expedited.Operation.OnHold);
        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, expedited, 10, 12, out long retry));
        Assert.Equal(Scenario.At(20).Ticks + 1, retry);
    }

    [Fact]
    public void Job7_OtherSimulationOrNoJobToScan_LetsEveryActivityThrough()
    {
        m_scenario.AddJob(m_scenario.Machine, 8, 12, true);
        InternalActivity free = m_scenario.AddJob(null, 0, 4, false);

        m_scenario.Initialize(ScenarioDetail.SimulationType.Move, new ScenarioDetailOptimizeT());
        // In a Move simulation the anchored block is expected to stop nothing.
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 14, out _));

        // Job id 999 matches neither job of this test, so the clash is still expected to pass and
        // no hold to be set.
        m_scenario.Expedite(new BaseId(999));
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 14, out _));
        Assert.False(free.Operation.OnHold);
    }
}
