/*
 * Builds a small scheduling scenario and drives the NoAnchorDrift customization through the same
 * entry points the host calls: initialization, the schedulability check, the scheduled-operation
 * hook and the post-simulation stage. The constructor creates a single-tasking machine, a
 * sequencing crew, one warehouse holding one material, and registers NoAnchorDrift as the
 * scenario's schedulability customization. Tests then add jobs and material requirements before
 * calling these entry points. Times are given as whole hours after a fixed base day and are
 * converted to DateTime or ticks by At.
 */
using System;
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;
using PT.SchedulerDefinitions;
using PT.Transmissions;
using TorviMex.TorviMex.NoAnchorDrift;
using OperationScheduled = TorviMex.TorviMex.NoAnchorDrift.OperationScheduled;

namespace TorviMex.Tests;

/// <summary>
/// A small scenario in the stand-in: a machine, a crew of two, one warehouse with one material, and
/// jobs of one scheduled operation and activity each, added by the tests.
/// </summary>
internal class Scenario
{
    /// <summary>
    /// A fixed base day means the same hour offset gives the same ticks on every run.
    /// </summary>
    private static readonly DateTime s_day = new DateTime(2026, 1, 5);
    /// <summary>
    /// Ids count up from 1, so every object in one Scenario gets a distinct id.
    /// </summary>
    private long m_nextId = 1;

    /// <summary>
    /// The planning horizon ends 720 hours (30 days) after the base day.
    /// </summary>
    public readonly ScenarioDetail Sd = new ScenarioDetail { PlanningHorizonEnd = At(24 * 30) };
    public readonly Resource Machine;
    public readonly Resource Crew;
    public readonly Warehouse Warehouse;
    public readonly Item Material;
    public readonly Inventory Inventory;
    public readonly NoAnchorDrift NoAnchorDrift = new NoAnchorDrift();
    public readonly OperationScheduled OperationScheduled = new OperationScheduled();

    public Scenario()
    {
        Machine = new Resource { Id = NextId(), Active = true, CapacityType = InternalResourceDefs.capacityTypes.SingleTasking };
        Crew = new Resource { Id = NextId(), Active = true, CapacityType = InternalResourceDefs.capacityTypes.Sequencing };
        // The crew has capacity only from hour 0 to hour 24, with two people.
        Crew.ResourceCapacityIntervals.Add(new ResourceCapacityInterval { StartDateTime = At(0), EndDateTime = At(24), NbrOfPeople = 2 });
        Sd.PlantManager.Resources.Add(Machine);
        Sd.PlantManager.Resources.Add(Crew);

        Warehouse = new Warehouse { Id = NextId() };
        Material = new Item { Id = NextId() };
        // Ten units are on hand, with a 48-hour lead time.
        Inventory = new Inventory { Id = NextId(), Warehouse = Warehouse, Item = Material, OnHandQty = 10, LeadTime = TimeSpan.FromHours(48) };
        Warehouse.Inventories.Add(new InventoryManager.ItemInventory { Inventory = Inventory });
        Sd.WarehouseManager.Add(Warehouse);
        Sd.CustomizationInstances.SchedulabilityCustomization = NoAnchorDrift;
    }

    public static DateTime At(int a_hour)
    {
        return s_day.AddHours(a_hour);
    }

    private BaseId NextId()
    {
        return new BaseId(m_nextId++);
    }

    /// <summary>
    /// A job whose one operation is scheduled from a_startHour to a_endHour; with a resource, its
    /// activity stands there as a block.
    /// </summary>
    public InternalActivity AddJob(Resource a_res, int a_startHour, int a_endHour, bool a_anchored)
    {
        // Id = NextId() runs before Name is built, so the name holds the already-advanced counter.
        // In a fresh Scenario the constructor uses ids 1 to 5, so the first job gets Id 6 and the
        // name "Job7".
        Job job = new Job { Id = NextId(), Name = "Job" + m_nextId };
        InternalOperation op = new InternalOperation { Id = NextId(), Name = "Op", Scheduled = true, ScheduledStartDate = At(a_startHour), ScheduledEndDate = At(a_endHour), ManufacturingOrder = new ManufacturingOrder { Job = job } };
        job.Operations.Add(op);
        Sd.JobManager.Add(job);
        // The activity copies the operation's scheduled dates, so both report the same window.
        InternalActivity act = new InternalActivity { Id = NextId(), Operation = op, Anchored = a_anchored, ScheduledStartDate = op.ScheduledStartDate, ScheduledEndDate = op.ScheduledEndDate };
        if (a_res != null)
        {
            // With a null resource, the activity is left off every resource's blocks.
            a_res.Blocks.Add(new ResourceBlock { Batch = new Batch { FirstActivity = act } });
        }
        return act;
    }

    public MaterialRequirement Require(InternalActivity a_act, decimal a_qty)
    {
        // Every requirement is constrained by available date and draws on the scenario's one
        // warehouse and material.
        MaterialRequirement req = new MaterialRequirement { ConstraintType = MaterialRequirementDefs.constraintTypes.ConstrainedByAvailableDate, Warehouse = Warehouse, Item = Material, TotalRequiredQty = a_qty };
        a_act.Operation.MaterialRequirements.Add(req);
        return req;
    }

    public void Initialize(ScenarioDetail.SimulationType a_simType, ScenarioBaseT a_transmission)
    {
        // Each call passes a new helper, so changes made through one initialization's helper are
        // not carried into the next.
        NoAnchorDrift.SimulationInitializationExternalCall(Sd, new SchedulabilitySimulationInitializationHelper(), a_simType, a_transmission);
    }

    /// <summary>
    /// An expedite of the MO of the job with a_jobId.
    /// </summary>
    public void Expedite(BaseId a_jobId)
    {
        ScenarioDetailExpediteMOsT expedite = new ScenarioDetailExpediteMOsT();
        expedite.MOs.Add(new ScenarioDetailExpediteMOsT.MOKey { JobId = a_jobId });
        // An expedite is run as a PlanningBoard simulation.
        Initialize(ScenarioDetail.SimulationType.PlanningBoard, expedite);
    }

    public void Optimize()
    {
        Initialize(ScenarioDetail.SimulationType.Optimize, new ScenarioDetailOptimizeT());
    }

    /// <summary>
    /// Hands a_act's operation over as scheduled, as the host does.
    /// </summary>
    public void Scheduled(InternalActivity a_act)
    {
        ChangeableOperationValues values = new ChangeableOperationValues();
        // The simulation clock passed in is the operation's own scheduled start, in ticks.
        OperationScheduled.ScheduledExternalCall(a_act.Operation, ref values, Sd, a_act.Operation.ScheduledStartDate.Ticks);
    }

    public void PostSimulation()
    {
        // Passing stage indexes 0 and 0 makes the current stage also the last stage.
        new PostSimulation().PostSimStageSetup(ScenarioDetail.SimulationType.Optimize, new ScenarioDetailOptimizeT(), Sd, new PostSimStageChangeHelper(), 0, 0, NoAnchorDrift);
    }

    /// <summary>
    /// Asks whether a_act may run on a_res from a_startHour to a_endHour, with the clock at its start.
    /// </summary>
    public bool IsSchedulable(Resource a_res, InternalActivity a_act, int a_startHour, int a_endHour, out long o_retry)
    {
        // Both the clock and the simulation clock are the start hour. For example, hours 8 to 10
        // give a clock of At(8).Ticks and a finish of At(10).Ticks.
        long clock = At(a_startHour).Ticks;
        SchedulableInfo info = new SchedulableInfo { m_scheduledStartDate = clock, m_finishDate = At(a_endHour).Ticks };
        return NoAnchorDrift.IsSchedulableExternalCall(Sd, ScenarioDetail.SimulationType.Optimize, clock, clock, a_res, a_act, info, out o_retry);
    }
}
