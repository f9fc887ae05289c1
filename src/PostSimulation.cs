/*
 * After a simulation stage, rebuilds the NoAnchorDrift ATP store from current inventories and,
 * when that customization ran a CTP simulation, restores the hold state of scheduled operations
 * that its initialization put on hold. The override finds the customization instance and hands it
 * to the public overload, which does the work through a change helper.
 */
using System;
using PT.Scheduler;
using PT.Scheduler.Simulation.Customizations;
using PT.Transmissions;
using System.Collections.Generic;
using PT.SchedulerDefinitions;

namespace TorviMex.TorviMex.NoAnchorDrift;

public class PostSimulation : PostSimStageCustomization
{
    private NoAnchorDrift m_noAnchorDriftCust = null;

    protected override void PostSimStageSetup(ScenarioDetail.SimulationType a_simType, ScenarioBaseT a_t, ScenarioDetail a_sd, PostSimStageChangeHelper a_changeHelper, int a_currentSimStageIdx, int a_lastSimStageIdx)
    {
        // The instance is looked up once from the scenario's schedulability customization and
        // cached; if it is not a NoAnchorDrift, nothing is done this stage and the lookup is
        // retried next time.
        if (m_noAnchorDriftCust == null)
        {
            m_noAnchorDriftCust = a_sd.CustomizationInstances.SchedulabilityCustomization as NoAnchorDrift;
            if (m_noAnchorDriftCust == null)
            {
                return;
            }
        }
        PostSimStageSetup(a_simType, a_t, a_sd, a_changeHelper, a_lastSimStageIdx, a_lastSimStageIdx, m_noAnchorDriftCust);
    }

    public void PostSimStageSetup(ScenarioDetail.SimulationType a_simType, ScenarioBaseT a_t, ScenarioDetail a_sd, PostSimStageChangeHelper a_changeHelper, int a_currentSimStageIdx, int a_lastSimStageIdx, NoAnchorDrift a_noAnchorDriftCust)
    {
        if (a_noAnchorDriftCust != null)
        {
            // Clearing first matters because AddATPInfo keeps the first entry per warehouse and
            // item, so stale entries would otherwise block the fresh inventory snapshot.
            a_noAnchorDriftCust.PostSimulationInventoryStorageClear();
            foreach (Warehouse wh in a_sd.WarehouseManager)
            {
                foreach (InventoryManager.ItemInventory itmInv in wh.Inventories)
                {
                    a_noAnchorDriftCust.PostSimulationInventoryStorage(itmInv.Inventory);
                }
            }
            // When this is false the initialization returned before setting any holds, so there is
            // nothing to undo.
            if (a_noAnchorDriftCust.IsCTPSimulation() == false)
            {
                //Save inventory for analysis, but don't adjust holding for potential CTP material.
                return;
            }
            
            //Set all operations that were left onHold = true back to their original values
            foreach (Job job in a_sd.JobManager)
            {
                List<BaseOperation> opList = job.GetOperations();
                foreach (BaseOperation op in opList)
                {
                    //Only set resolved operations which we changed to onHold = true, or anchored times back to normal.
                    if (op.Scheduled == true && op.OnHold == true)
                    {
                        
                        // Int64.MaxValue means no original hold was recorded, so the operation was
                        // not on hold before initialization and its hold is lifted. Otherwise, for
                        // example, an operation first held until a given date gets OnHold back
                        // with that date's ticks as HoldUntil.
                        long holdUntil = a_noAnchorDriftCust.GetOriginalHoldDate(op);
                        BaseOperationValueChanges changes = new BaseOperationValueChanges(op);
                        //Check to see if this was an OS that set hold times
                        if (holdUntil != Int64.MaxValue)
                        {
                            changes.OnHold = true;
                            changes.HoldUntil = holdUntil;
                        }
                        else
                        {
                            changes.OnHold = false;
                        }
                        //No need to save for the re-syncing process
                        a_changeHelper.SchedulabilityChangeHelper.AddOperationChanger(changes);
                    }
                }
            }
            
        }
    }

    public override string Name
    {
        get => "PostSimulation";
    }
    public override string Description
    {
        get => "Part of the CTP customization";
    }
}
