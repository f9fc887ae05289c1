using System;
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;
using PT.Transmissions;
using System.Collections.Generic;
using PT.SchedulerDefinitions;

namespace TorviMex.TorviMex.NoAnchorDrift;

/// <summary>
/// Keeps anchored work fixed while other activities are delayed around anchored blocks and managed
/// material shortages within lead time.
/// </summary>
public class NoAnchorDrift : SchedulabilityCustomization
{
    private bool m_optimizeIsCTP;

    private readonly ScheduledBlockManager m_blockManager = new ScheduledBlockManager();

    private readonly ATPManager m_atpManager = new ATPManager();

    private readonly Dictionary<BaseId, BaseId> m_itemIdHash = new Dictionary<BaseId, BaseId>();

    private readonly HashSet<BaseId> m_newOpIdsHash = new HashSet<BaseId>();

    private readonly Dictionary<long, DateTime> m_originalHoldTimes = new Dictionary<long, DateTime>();

    public override string Name => "NoAnchorDrift";
    
    public override string Description => "Prevents anchored activities from drifting during optimize";

    public void SimulationInitializationExternalCall(ScenarioDetail a_sd, SchedulabilitySimulationInitializationHelper a_schedulabilityHelper, ScenarioDetail.SimulationType a_simulationType, ScenarioBaseT a_transmission)
    {
        SimulationInitialization(a_sd, a_schedulabilityHelper, a_simulationType, a_transmission);
    }

    protected override void SimulationInitialization(ScenarioDetail a_sd, SchedulabilitySimulationInitializationHelper a_schedulabilityHelper, ScenarioDetail.SimulationType a_simulationType, ScenarioBaseT a_transmission)
    {
        // Reset on every simulation so a later simulation of another type never reuses the
        // previous one's state.
        m_optimizeIsCTP = false;

        if (a_simulationType != ScenarioDetail.SimulationType.PlanningBoard && a_simulationType != ScenarioDetail.SimulationType.Optimize)
        {
            //We only care about the optimize simulation, non expedite. CTP uses Optimize.
            return;
        }
        List<BaseId> jobIdsToScan = new List<BaseId>();
        // Expedite scans only the jobs of the expedited MOs, each added once; optimize scans every
        // schedulable non-template job.
        if (a_transmission as PT.Transmissions.ScenarioDetailExpediteMOsT != null) //We will only grab the anchored operations of jobs included in expedite transmissions.
        {
            var trans = a_transmission as PT.Transmissions.ScenarioDetailExpediteMOsT;
            for (var node = trans.MOs.First; node != null; node = node.Next)
            {
                Job job = a_sd.JobManager.GetById(node.Data.JobId);
                if (job != null)
                {
                    if (jobIdsToScan.Contains(job.Id) == false)
                    {
                        jobIdsToScan.Add(job.Id);
                    }
                }
            }
        }
        else if (a_transmission as ScenarioDetailOptimizeT != null) //We will only grab the anchored operations of jobs included in optimize transmissions.
        {
            foreach (Job job in a_sd.JobManager)
            {
                if (job.Template == false && job.DoNotSchedule == false)
                {
                    jobIdsToScan.Add(job.Id);
                }
            }
        }

        // With no jobs to scan, the flag stays false and IsSchedulable lets everything through.
        if (jobIdsToScan.Count == 0)
        {
            //No valid jobs found without a scheduling error.
            return;
        }

        // The stores below are cleared only after jobs were found, so a skipped simulation keeps
        // the earlier data.
        m_optimizeIsCTP = true;
        //Clear our scheduled anchored activity blocks
        m_blockManager.Clear();
        m_itemIdHash.Clear();
        m_newOpIdsHash.Clear();
        m_originalHoldTimes.Clear();

        //Track the operations of the scanned jobs, and the warehouse of each item they require.
        foreach (BaseId jobId in jobIdsToScan)
        {
            foreach (BaseOperation op in a_sd.JobManager.GetById(jobId).GetOperations())
            {
                InternalOperation internalOp = op as InternalOperation;
                if (internalOp != null)
                {
                    m_newOpIdsHash.Add(internalOp.Id);
                    for (int i = 0; i < internalOp.MaterialRequirements.Count; i++)
                    {
                        MaterialRequirement req = internalOp.MaterialRequirements[i];
                        m_itemIdHash[req.Item.Id] = req.Warehouse.Id;
                    }
                }
            }
        }

        //Grab active anchored operations in jobs and resource blocks. Wants to ensure that nonanchored operations are simulated first, so anchored operations will only
        //check themselves against nonanchored operation blocks.
        List<Resource> resList = a_sd.PlantManager.GetResourceList();
        foreach (Resource resource in resList)
        {
            if (resource.Active == true)
            {
                //Grab scheduled anchored operation blocks from resources
                if (resource.Blocks != null)
                {
                    for (var node = resource.Blocks.First; node != null; node = node.Next)
                    {
                        if (node.Data != null)
                        {
                            InternalActivity firstAct = node.Data.Batch.FirstActivity;
                            // Only a batch's first activity decides whether its block is treated
                            // as anchored.
                            if (firstAct.Anchored)
                            {
                                //Grab info about this operation only to save memory;
                                ScheduledBlockInfo blockInfo = new ScheduledBlockInfo(resource.Id, firstAct);
                                // The second argument flags sequencing resources so the manager
                                // can treat them differently.
                                m_blockManager.AddBlock(blockInfo, resource.CapacityType == InternalResourceDefs.capacityTypes.Sequencing);
                            }
                        }
                    }
                }
            }
        }

        //Since the app only sets HoldUntil for expedite, only worry about preventing mos from scheduling early in the expedite simulation.
        if (a_transmission as PT.Transmissions.ScenarioDetailExpediteMOsT != null)
        {
            //Set all other scheduled operations to OnHold to prevent reverse draft
            //Once the expedite simulation finishes, hold times will be reset to the event list right before this simulation.
            foreach (Job job in a_sd.JobManager)
            {
                List<BaseOperation> opList = job.GetOperations();
                foreach (BaseOperation op in opList)
                {
                    if (op.Scheduled)
                    {
                        BaseOperationValueChanges changes = new BaseOperationValueChanges(op);
                        // Existing holds are recorded before they are overwritten, so
                        // PostSimulation can restore their original hold dates. Ops not already on
                        // hold are not recorded, and are released later.
                        if (op.OnHold == false)
                        {
                            changes.OnHold = true;

                        }
                        else
                        {
                            
                            // Dictionary.Add throws on a duplicate id, so this relies on each op
                            // id appearing once per initialization.
                            m_originalHoldTimes.Add(op.Id.Value, op.HoldUntil);
                        }
                        // Holding each scheduled op until its current start keeps it from being
                        // pulled earlier during the expedite.
                        changes.HoldUntil = op.ScheduledStartDate.Ticks;
                        a_schedulabilityHelper.SchedulabilityChanger.AddOperationChanger(changes);
                    }
                }
            }
        }


        //Pull relevant material information to store before NA scheduling occurs. 
        foreach (Warehouse wh in a_sd.WarehouseManager)
        {
            foreach (InventoryManager.ItemInventory itmInv in wh.Inventories)
            {
                //Only add ATP info if the inventory item is used by any job the user wants to track for CTP (anchored = false)
                if (m_itemIdHash.ContainsKey(itmInv.Inventory.Item.Id))
                {
                    m_atpManager.AddATPInfo(new ATPInfo(itmInv.Inventory));
                }
            }
        }
    }

    public bool IsSchedulableExternalCall(ScenarioDetail a_sd, ScenarioDetail.SimulationType a_simType, long a_clock, long a_simulationClock, BaseResource a_res, BaseActivity a_activity, SchedulableInfo a_schedulableInfo, out long o_postEventTime)
    {
        return IsSchedulable(a_sd, a_simType, a_clock, a_simulationClock, a_res, a_activity, a_schedulableInfo, out o_postEventTime);
    }

    protected override bool IsSchedulable(ScenarioDetail a_sd, ScenarioDetail.SimulationType a_simType, long a_clock, long a_simulationClock, BaseResource a_res, BaseActivity a_activity, SchedulableInfo a_schedulableInfo, out long o_postEventTime)
    {
        // -1 means no delay requested; it is only replaced when the activity is blocked.
        o_postEventTime = -1;
        InternalActivity act = a_activity as InternalActivity;
        if (act == null)
        {
            //No operation can continue
            return true;
        }
        if (act.Anchored)
        {
            //Anchored, no drift, schedule this activity in its requested location
            return true;
        }

        if (m_optimizeIsCTP == false)
        {
            //Drift allowed, no drafting usage
            return true;
        }



        //Check for blocks first, ensure no starvation
        BlockInfo newBlock = new BlockInfo(a_res.Id, act);
        // The anchored-block check runs before the horizon test, so anchored blocks are honored
        // even beyond the planning horizon.
        o_postEventTime = m_blockManager.GetScheduleDelay(newBlock, a_sd, a_schedulableInfo);
        if (o_postEventTime > 0)
        {
            //Since this can be scheduled at an earlier clock time, push to that earlier time.
            return false;
        }

        // Material is not checked past the planning horizon.
        if (a_simulationClock >= a_sd.GetPlanningHorizonEnd().Ticks)
        {
            //Out of planningHorizion, allow all operations to schedule. Still checks startsAfter.
            return true;
        }


        //Block found and could not be scheduled, OK to schedule.
        //Check operation material requirments for ATP, if set.
        for (int i = 0; i < act.Operation.MaterialRequirements.Count; i++)
        {
            MaterialRequirement req = act.Operation.MaterialRequirements[i];
            // Requirements with no constraint type never delay the activity.
            if (req.ConstraintType == MaterialRequirementDefs.constraintTypes.None)
            {
                //None limited materials cannot delay clock.
                continue;
            }
            // The simulation clock is passed as the required time, so only adjustments at or after
            // it subtract the requirement.
            o_postEventTime = m_atpManager.GetScheduleDelayWithATP(req.Warehouse.Id, req.Item.Id, a_clock, a_simulationClock, req.TotalRequiredQty, act);
            if (o_postEventTime > 0)
            {
                //This material is unavailable at this clock time, it must wait.
                return false;
            }
        }

        return true;
    }

    internal void OperationScheduled(InternalOperation a_operation, long a_simClock) 
    {
        if (m_optimizeIsCTP == false)
        {
            //Due to using the operationManager directly, CTP actually occurs during PT's AutoSimulation, thus 
            //if the user does not run CTP this will occur. Once the optimize version is added though, CTP 
            //simulations should also be using the operationManager.
            return;
        }

        // Only operations of the scanned jobs, put in m_newOpIdsHash at initialization, are
        // recorded.
        if (m_newOpIdsHash.Contains(a_operation.Id))
        {
            //This operation was scheduled during this simulation, remove the material gained/consumed from ATP to not double count when it occurs again next simulation.
            for (int i = 0; i < a_operation.MaterialRequirements.Count; i++)
            {
                MaterialRequirement req = a_operation.MaterialRequirements[i];
                if (req.ConstraintType == MaterialRequirementDefs.constraintTypes.None)
                {
                    //None restricted material
                    continue;
                }

                if (m_atpManager.IsManaged(req.Warehouse.Id, req.Item.Id))
                {
                    Inventory inv = req.Warehouse.Inventories[req.Item.Id];
                    if (inv == null)
                    {
                        //ATP was not calculated for this item. Ignore
                        continue;
                    }
                    // Consumption is booked at the scheduled start and output at the scheduled
                    // end, so later checks see the material movement at those times.
                    m_atpManager.InventoryUpdate(req.Warehouse.Id, req.Item.Id, a_operation.ScheduledStartDate, -req.TotalRequiredQty, a_operation);
                }
                //Else material is not managed, skip
            }
            //The operation was scheduled during this simulation, ensure capacity and non-retailing material are added.
            for (int i = 0; i < a_operation.Products.Count; i++)
            {
                Product product = a_operation.Products[i];
                if (m_atpManager.IsManaged(product.Warehouse.Id, product.Inventory.Item.Id))
                {
                    m_atpManager.InventoryUpdate(product.Warehouse.Id, product.Inventory.Item.Id, a_operation.ScheduledEndDate, product.TotalOutputQty, a_operation);
                }
            }
        }
    }

    /// <summary>
    /// Int64.MaxValue is the sentinel for an op that was not on hold before the expedite;
    /// PostSimulation tests for that exact value.
    /// </summary>
    internal long GetOriginalHoldDate(BaseOperation a_op)
    {
        if (m_originalHoldTimes.TryGetValue(a_op.Id.Value, out var ogHoldTime))
        {
            return ogHoldTime.Ticks;
        }
        else
        {
            return Int64.MaxValue;
        }
    }

    internal void PostSimulationInventoryStorageClear()
    {
        m_atpManager.Clear();
    }
    /// <summary>
    /// Snapshots inventory after the simulation so the next simulation starts from the current
    /// stock and adjustments.
    /// </summary>
    internal void PostSimulationInventoryStorage(Inventory a_inv)
    {
        m_atpManager.AddATPInfo(new ATPInfo(a_inv));
    }

    internal bool IsCTPSimulation()
    {
        return m_optimizeIsCTP;
    }
}
