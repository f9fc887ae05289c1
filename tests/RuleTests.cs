/*
 * Checks, one rule at a time on a fresh Scenario fixture, the rules the jobs rest on. They cover
 * how ended, own and offline-time blocks count against a request, and how holds set by an expedite
 * are undone by the post-simulation stage. They also cover how the material check nets
 * adjustments, booked output and the activity's own consumption inside the lead time. Times are
 * hours from the fixture's day, and a refusal's retry is one tick past the end of what blocks it.
 */
using PT.Scheduler;
using PT.Transmissions;
using Xunit;

namespace TorviMex.Tests;

/// <summary>
/// The rules that the jobs rest on.
/// </summary>
public class RuleTests
{
    private readonly Scenario m_scenario = new Scenario();

    [Fact]
    public void EndedBlocks_AreDroppedAndTheOthersStillDelay()
    {
        m_scenario.AddJob(m_scenario.Machine, 2, 4, true);
        m_scenario.AddJob(m_scenario.Machine, 8, 12, true);
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        m_scenario.Optimize();

        // The order of these checks matters. Once the check at 5 passes the end of the 2-to-4
        // block, that block is expected to be dropped, so the later check at 3 to 4 passes, while
        // the 8-to-12 block still delays the check at 9.
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 5, 6, out _));
        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, free, 9, 10, out long retry));
        Assert.Equal(Scenario.At(12).Ticks + 1, retry);
        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 3, 4, out _));
    }

    [Fact]
    public void TheBlocksOwnActivity_KeepsItsPlaceOnEitherKindOfResource()
    {
        InternalActivity onMachine = m_scenario.AddJob(m_scenario.Machine, 8, 12, true);
        InternalActivity onCrew = m_scenario.AddJob(m_scenario.Crew, 8, 12, true);
        m_scenario.AddJob(m_scenario.Crew, 8, 12, true);
        m_scenario.Optimize();
        // Anchored is cleared after the optimize, so only each activity's own block keeps its
        // place. On the crew, the two blocks at 8 to 12 would fill both people, yet the block's
        // own activity is accepted.
        onMachine.Anchored = false;
        onCrew.Anchored = false;

        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, onMachine, 8, 12, out _));
        Assert.True(m_scenario.IsSchedulable(m_scenario.Crew, onCrew, 8, 12, out _));
    }

    [Fact]
    public void CrewBlocks_CountOnlyWithinOnlineTime()
    {
        m_scenario.AddJob(m_scenario.Crew, 8, 12, true);
        m_scenario.AddJob(m_scenario.Crew, 8, 12, true);
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        // Offline from 0 to 10, 3 people from 10 to 11 and 2 people from 11 to 24; the last two
        // intervals leave IntervalType at Online.
        m_scenario.Crew.ResourceCapacityIntervals.Clear();
        m_scenario.Crew.ResourceCapacityIntervals.Add(new ResourceCapacityInterval { StartDateTime = Scenario.At(0), EndDateTime = Scenario.At(10), NbrOfPeople = 2, IntervalType = ResourceCapacityInterval.intervalTypes.Offline });
        m_scenario.Crew.ResourceCapacityIntervals.Add(new ResourceCapacityInterval { StartDateTime = Scenario.At(10), EndDateTime = Scenario.At(11), NbrOfPeople = 3 });
        m_scenario.Crew.ResourceCapacityIntervals.Add(new ResourceCapacityInterval { StartDateTime = Scenario.At(11), EndDateTime = Scenario.At(24), NbrOfPeople = 2 });
        m_scenario.Optimize();

        // At 9 to 10 the blocks lie in offline time and do not count. At 10 to 13 the 3 people
        // outnumber the two blocks until 11, but from 11 to 12 both of the 2 people are taken, so
        // the retry falls one tick past 12.
        Assert.True(m_scenario.IsSchedulable(m_scenario.Crew, free, 9, 10, out _));
        Assert.False(m_scenario.IsSchedulable(m_scenario.Crew, free, 10, 13, out long retry));
        Assert.Equal(Scenario.At(12).Ticks + 1, retry);
    }

    [Fact]
    public void AfterAnExpedite_AnOperationHeldBeforeGetsItsOwnHoldDateBack()
    {
        InternalActivity expedited = m_scenario.AddJob(null, 2, 4, false);
        InternalActivity held = m_scenario.AddJob(null, 6, 8, false);
        held.Operation.OnHold = true;
        held.Operation.HoldUntil = Scenario.At(5);
        // The expedite replaces the earlier hold date of 5 with the operation's start at 6. The
        // stage is expected to restore hour 5 and to lift the hold the expedite put on the
        // expedited operation.
        m_scenario.Expedite(expedited.Operation.ManufacturingOrder.Job.Id);
        Assert.Equal(Scenario.At(6), held.Operation.HoldUntil);

        m_scenario.PostSimulation();

        Assert.True(held.Operation.OnHold);
        Assert.Equal(Scenario.At(5), held.Operation.HoldUntil);
        Assert.False(expedited.Operation.OnHold);
    }

    [Fact]
    public void AfterASimulationItTookNoPartIn_HoldsAreLeftAlone()
    {
        InternalActivity held = m_scenario.AddJob(null, 6, 8, false);
        held.Operation.OnHold = true;
        // After a Move simulation, the stage is expected to leave the hold set before it in place.
        m_scenario.Initialize(ScenarioDetail.SimulationType.Move, new ScenarioDetailOptimizeT());

        m_scenario.PostSimulation();

        Assert.True(held.Operation.OnHold);
    }

    [Fact]
    public void BookedOutput_CoversALaterConsumption()
    {
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        m_scenario.Require(free, 1);
        InternalActivity producer = m_scenario.AddJob(null, 14, 16, false);
        producer.Operation.Products.Add(new Product { Warehouse = m_scenario.Warehouse, Inventory = m_scenario.Inventory, TotalOutputQty = 8 });
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(18), ChangeQty = -12 });
        m_scenario.Optimize();
        m_scenario.OperationScheduled.SimulationInitialization(m_scenario.Sd, m_scenario.NoAnchorDrift);
        // Unbooked, the producer's 8 do not count: the 10 on hand less 12 at hour 18 is short of
        // 1. After Scheduled(producer), 10 + 8 - 12 = 6 covers it.
        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));

        m_scenario.Scheduled(producer);

        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));
    }

    [Fact]
    public void TheActivitysOwnAdjustmentAndOneNettedAtTheSameTime_CauseNoShortage()
    {
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        m_scenario.Require(free, 5);
        // Reason ties the -8 at hour 20 to the activity itself, so it is expected not to count
        // against it. The -12 and +12 at hour 5 net to zero, leaving 10 for a need of 5.
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(20), ChangeQty = -8, Reason = free });
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(5), ChangeQty = -12 });
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(5), ChangeQty = 12 });
        m_scenario.Optimize();

        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));
    }

    [Fact]
    public void ARequirementShortAtAGroupOfAdjustments_IsJudgedOnceTheGroupIsNetted()
    {
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        m_scenario.Require(free, 12);
        // Judged after the -1 alone, the stock would be 9 and short of 12; netted with the +5 at
        // the same hour it is 14, so the check at 20 passes.
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(20), ChangeQty = -1 });
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(20), ChangeQty = 5 });
        m_scenario.Optimize();

        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 20, 21, out _));
    }

    [Fact]
    public void AdjustmentsBeyondTheLeadTime_AreNotChecked()
    {
        InternalActivity free = m_scenario.AddJob(null, 0, 1, false);
        m_scenario.Require(free, 5);
        // From hour 10 the adjustment at hour 58 lies just outside the lead-time window and is not
        // checked. From hour 11 it falls inside, and 10 - 8 = 2 is short of 5.
        m_scenario.Inventory.Adjustments.Add(new Adjustment { AdjDate = Scenario.At(58), ChangeQty = -8 });
        m_scenario.Optimize();

        Assert.True(m_scenario.IsSchedulable(m_scenario.Machine, free, 10, 12, out _));
        Assert.False(m_scenario.IsSchedulable(m_scenario.Machine, free, 11, 12, out _));
    }
}
