/*
 * Builds a small scenario by hand (a press, a two-person assembly crew, one steel inventory and
 * eight one-activity jobs, three of them anchored) and plays the host's part through an optimize
 * and then an expedite of one MO. Each run first calls the schedulability customization's
 * initialization with the run's type and transmission. Schedule then asks about one activity at a
 * time, moves a refused activity to the retry tick it gets back, and books the accepted activity
 * with the operation-scheduled customization. Each run ends with the post-simulation stage setup.
 * Around the expedite, every operation's hold state is recorded before initialization and after
 * it, and printed beside the state left after the stage.
 */
using System;
using System.Collections.Generic;
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;
using PT.SchedulerDefinitions;
using PT.Transmissions;
using TorviMex.TorviMex.NoAnchorDrift;
using OperationScheduled = TorviMex.TorviMex.NoAnchorDrift.OperationScheduled;

namespace TorviMex.Example;

/// <summary>
/// Does the host's part on one small scenario in the stand-in: it creates and links the three
/// customizations, asks them about each activity of an optimize and of an expedite, and prints what
/// they answer. It is no scheduling engine: it moves a refused activity to the tick it is given.
/// </summary>
internal static class Program
{
    /// <summary>
    /// Hour zero of every time in the scenario; At and the printed times count from it.
    /// </summary>
    private static readonly DateTime s_day = new DateTime(2026, 1, 5);
    /// <summary>
    /// Shared by every kind of object, so no two ids in the scenario are equal; each NextId call
    /// returns the current value and then raises it.
    /// </summary>
    private static long s_nextId = 1;
    /// <summary>
    /// The one scenario that every helper adds to and every customization call receives; its
    /// horizon ends 30 days out, far past any hour the jobs use.
    /// </summary>
    private static readonly ScenarioDetail s_sd = new ScenarioDetail { PlanningHorizonEnd = s_day.AddDays(30) };
    /// <summary>
    /// The resource each activity runs on, filled by AddJob for every job. Schedule looks the
    /// resource up here because the activity holds no link to it, and the keys are the activities
    /// whose holds get printed.
    /// </summary>
    private static readonly Dictionary<InternalActivity, Resource> s_resources = new Dictionary<InternalActivity, Resource>();

    private static void Main()
    {
        // The press is single tasking and the assembly resource sequencing; AddJob's printout
        // calls the sequencing one the crew of 2.
        Resource press = AddResource(InternalResourceDefs.capacityTypes.SingleTasking);
        Resource assembly = AddResource(InternalResourceDefs.capacityTypes.Sequencing);
        // IntervalType is left at its default, the first value Online, and the interval spans the
        // first two days, so every hour the jobs use has 2 people.
        assembly.ResourceCapacityIntervals.Add(new ResourceCapacityInterval { StartDateTime = s_day, EndDateTime = s_day.AddDays(2), NbrOfPeople = 2 });

        Warehouse warehouse = new Warehouse { Id = NextId() };
        Item steel = new Item { Id = NextId() };
        Inventory inventory = new Inventory { Id = NextId(), Warehouse = warehouse, Item = steel, OnHandQty = 10, LeadTime = TimeSpan.FromHours(48) };
        // A negative ChangeQty takes stock away, so the printout negates it to show 4 as the
        // quantity taken.
        inventory.Adjustments.Add(new Adjustment { AdjDate = At(40), ChangeQty = -4 });
        warehouse.Inventories.Add(new InventoryManager.ItemInventory { Inventory = inventory });
        s_sd.WarehouseManager.Add(warehouse);
        Console.WriteLine($"Steel: {inventory.OnHandQty} on hand, a sales order takes {-inventory.Adjustments[0].ChangeQty} at {Time(inventory.Adjustments[0].AdjDate.Ticks)}");

        // Mold blocks the press from 8 to 12. Fit A (8 to 14) and Fit B (10 to 14) both run on the
        // crew of 2 from 10 to 14, so both people are taken there.
        AddJob("Mold", press, 8, 12, true);
        AddJob("Fit A", assembly, 8, 14, true);
        AddJob("Fit B", assembly, 10, 14, true);
        // Each free job's hours give the start it is first offered at and, through their
        // difference, the duration kept across retries. Cut's 9 to 11 lies inside Mold's block,
        // and Assemble's 11 to 13 lies where both crew blocks run.
        InternalActivity cut = AddJob("Cut", press, 9, 11, false);
        InternalActivity assemble = AddJob("Assemble", assembly, 11, 13, false);
        InternalActivity cast = AddJob("Cast", press, 20, 22, false);
        // Cast adds 8 to the same inventory: Weld's 5, Pack's 6 and the sales order's 4 take 15 of
        // the 10 on hand, so only Cast's output lets all of them be covered.
        cast.Operation.Products.Add(new Product { Warehouse = warehouse, Inventory = inventory, TotalOutputQty = 8 });
        InternalActivity weld = AddJob("Weld", press, 16, 18, false);
        Require(weld, warehouse, steel, 5);
        InternalActivity pack = AddJob("Pack", assembly, 14, 15, false);
        Require(pack, warehouse, steel, 6);

        // The three customizations are built once and kept for both runs; NoAnchorDrift is
        // registered on the scenario and handed to OperationScheduled's initialization.
        NoAnchorDrift noAnchorDrift = new NoAnchorDrift();
        OperationScheduled operationScheduled = new OperationScheduled();
        PostSimulation postSimulation = new PostSimulation();
        s_sd.CustomizationInstances.SchedulabilityCustomization = noAnchorDrift;
        operationScheduled.SimulationInitialization(s_sd, noAnchorDrift);

        Console.WriteLine("Optimize:");
        ScenarioDetailOptimizeT optimize = new ScenarioDetailOptimizeT();
        noAnchorDrift.SimulationInitializationExternalCall(s_sd, new SchedulabilitySimulationInitializationHelper(), ScenarioDetail.SimulationType.Optimize, optimize);
        // Activities are offered in this order, each at the start AddJob gave it, so an earlier
        // one is booked before a later one is asked about.
        foreach (InternalActivity act in new[] { cut, assemble, cast, weld, pack })
        {
            Schedule(noAnchorDrift, operationScheduled, act, act.ScheduledStartDate.Ticks);
        }
        // Stage indexes 0 and 0 make this both the first and the last stage of a one-stage run.
        postSimulation.PostSimStageSetup(ScenarioDetail.SimulationType.Optimize, optimize, s_sd, new PostSimStageChangeHelper(), 0, 0, noAnchorDrift);

        // A planner holds Weld before the expedite of Pack's MO.
        weld.Operation.OnHold = true;
        // A hold date of Weld's own, set before the expedite, lets the after column show whether
        // this date is what remains.
        weld.Operation.HoldUntil = At(15);
        Console.WriteLine("Expedite of Pack's MO:");
        ScenarioDetailExpediteMOsT expedite = new ScenarioDetailExpediteMOsT();
        // The expedite names Pack's MO by its job's id; MOs is a linked list that only appends.
        expedite.MOs.Add(new ScenarioDetailExpediteMOsT.MOKey { JobId = pack.Operation.ManufacturingOrder.Job.Id });
        // Holds are read for every activity three times: before the expedite's initialization,
        // right after it, and after the post-simulation stage.
        Dictionary<InternalActivity, string> holdsBefore = new Dictionary<InternalActivity, string>();
        foreach (InternalActivity act in s_resources.Keys)
        {
            holdsBefore.Add(act, Hold(act.Operation));
        }
        noAnchorDrift.SimulationInitializationExternalCall(s_sd, new SchedulabilitySimulationInitializationHelper(), ScenarioDetail.SimulationType.PlanningBoard, expedite);
        Dictionary<InternalActivity, string> holdsDuring = new Dictionary<InternalActivity, string>();
        foreach (InternalActivity act in s_resources.Keys)
        {
            holdsDuring.Add(act, Hold(act.Operation));
        }
        // Pack is offered at hour 13, an hour before the start AddJob gave it, and keeps its
        // one-hour duration.
        Schedule(noAnchorDrift, operationScheduled, pack, At(13).Ticks);
        postSimulation.PostSimStageSetup(ScenarioDetail.SimulationType.PlanningBoard, expedite, s_sd, new PostSimStageChangeHelper(), 0, 0, noAnchorDrift);
        foreach (InternalActivity act in s_resources.Keys)
        {
            Console.WriteLine($"  {Name(act)}: before {holdsBefore[act]}; during {holdsDuring[act]}; after {Hold(act.Operation)}");
        }
    }

    /// <summary>
    /// Asks until a_act may start at a_start, moving it to each retry tick, then hands its operation
    /// over as scheduled.
    /// </summary>
    private static void Schedule(NoAnchorDrift a_noAnchorDrift, OperationScheduled a_operationScheduled, InternalActivity a_act, long a_start)
    {
        // The dictionary indexer throws KeyNotFoundException for an activity that AddJob did not
        // add.
        Resource res = s_resources[a_act];
        // Duration comes from the activity's current times, so a retry moves start and finish
        // together. For example, a 2-hour job refused at 9:00 with a retry of 12:00 plus one tick
        // is asked about next from that tick to 14:00 plus one tick.
        long duration = (a_act.ScheduledEndDate - a_act.ScheduledStartDate).Ticks;
        SchedulableInfo info = new SchedulableInfo { m_scheduledStartDate = a_start, m_finishDate = a_start + duration };
        // Both clock arguments get the candidate start. The loop ends only when the customization
        // accepts, and retry is used only after a refusal.
        while (a_noAnchorDrift.IsSchedulableExternalCall(s_sd, ScenarioDetail.SimulationType.Optimize, info.m_scheduledStartDate, info.m_scheduledStartDate, res, a_act, info, out long retry) == false)
        {
            Console.WriteLine($"  {Name(a_act)} at {Time(info.m_scheduledStartDate)}-{Time(info.m_finishDate)}: refused, retry at {Time(retry)}");
            info.m_scheduledStartDate = retry;
            info.m_finishDate = retry + duration;
        }
        InternalOperation op = a_act.Operation;
        string material = "";
        for (int i = 0; i < op.MaterialRequirements.Count; i++)
        {
            material += $", uses {op.MaterialRequirements[i].TotalRequiredQty} steel at its start";
        }
        for (int i = 0; i < op.Products.Count; i++)
        {
            material += $", makes {op.Products[i].TotalOutputQty} steel at its end";
        }
        Console.WriteLine($"  {Name(a_act)} at {Time(info.m_scheduledStartDate)}-{Time(info.m_finishDate)}: schedulable{material}");

        // Dates are set on both the operation and the activity before the hand-over, so the
        // operation passed on already carries its accepted times.
        op.Scheduled = true;
        op.ScheduledStartDate = a_act.ScheduledStartDate = new DateTime(info.m_scheduledStartDate);
        op.ScheduledEndDate = a_act.ScheduledEndDate = new DateTime(info.m_finishDate);
        // A fresh, empty values object for each booking; nothing here reads it afterwards.
        ChangeableOperationValues values = new ChangeableOperationValues();
        a_operationScheduled.ScheduledExternalCall(op, ref values, s_sd, info.m_scheduledStartDate);
    }

    private static Resource AddResource(InternalResourceDefs.capacityTypes a_capacityType)
    {
        Resource res = new Resource { Id = NextId(), Active = true, CapacityType = a_capacityType };
        s_sd.PlantManager.Resources.Add(res);
        return res;
    }

    /// <summary>
    /// A job of one operation and one activity on a_res; an anchored one is scheduled there as a block.
    /// </summary>
    private static InternalActivity AddJob(string a_name, Resource a_res, int a_startHour, int a_endHour, bool a_anchored)
    {
        Job job = new Job { Id = NextId(), Name = a_name };
        InternalOperation op = new InternalOperation { Id = NextId(), Name = a_name, Scheduled = a_anchored, ScheduledStartDate = At(a_startHour), ScheduledEndDate = At(a_endHour), ManufacturingOrder = new ManufacturingOrder { Job = job } };
        job.Operations.Add(op);
        s_sd.JobManager.Add(job);
        // The activity copies the operation's times, and Schedule reads them from the activity.
        InternalActivity act = new InternalActivity { Id = NextId(), Operation = op, Anchored = a_anchored, ScheduledStartDate = op.ScheduledStartDate, ScheduledEndDate = op.ScheduledEndDate };
        s_resources.Add(act, a_res);
        if (a_anchored)
        {
            // A block names only its batch's first activity, here the anchored activity itself.
            a_res.Blocks.Add(new ResourceBlock { Batch = new Batch { FirstActivity = act } });
            Console.WriteLine($"{a_name}: anchored on {(a_res.CapacityType == InternalResourceDefs.capacityTypes.Sequencing ? "the crew of 2" : "the press")} at {Time(op.ScheduledStartDate.Ticks)}-{Time(op.ScheduledEndDate.Ticks)}");
        }
        return act;
    }

    private static void Require(InternalActivity a_act, Warehouse a_warehouse, Item a_item, decimal a_qty)
    {
        a_act.Operation.MaterialRequirements.Add(new MaterialRequirement { ConstraintType = MaterialRequirementDefs.constraintTypes.ConstrainedByAvailableDate, Warehouse = a_warehouse, Item = a_item, TotalRequiredQty = a_qty });
    }

    private static BaseId NextId()
    {
        return new BaseId(s_nextId++);
    }

    private static DateTime At(int a_hour)
    {
        // Hours may pass 24; At(40) falls on the second day.
        return s_day.AddHours(a_hour);
    }

    private static string Name(InternalActivity a_act)
    {
        return a_act.Operation.Name;
    }

    /// <summary>
    /// Hours and minutes, and the ticks past the minute where there are any.
    /// </summary>
    private static string Time(long a_ticks)
    {
        // Ticks past the whole minute. A retry of At(12).Ticks + 1 leaves 1, so it prints as the
        // day name and 12:00 followed by +1 tick, while whole-minute times get no suffix.
        long extra = a_ticks % TimeSpan.TicksPerMinute;
        return new DateTime(a_ticks).ToString("ddd HH:mm") + (extra > 0 ? $"+{extra} tick" : "");
    }

    private static string Hold(BaseOperation a_op)
    {
        // HoldUntil is printed only while the operation is on hold.
        return a_op.OnHold ? "on hold until " + Time(a_op.HoldUntil.Ticks) : "not on hold";
    }
}
