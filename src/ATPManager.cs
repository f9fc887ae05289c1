using System;
using System.Collections.Generic;
using PT.Scheduler;

namespace TorviMex.TorviMex.NoAnchorDrift;

/// <summary>
/// ATP data keyed by warehouse id, then item id; at most one ATPInfo per pair.
/// </summary>
internal class ATPManager
{
    private readonly Dictionary<BaseId, Dictionary<BaseId, ATPInfo>> m_warehouseDictionary;

    public ATPManager()
    {
        m_warehouseDictionary = new Dictionary<BaseId, Dictionary<BaseId, ATPInfo>>();
    }

    public void Clear()
    {
        m_warehouseDictionary.Clear();
    }

    public void AddATPInfo(ATPInfo a_atpInfo)
    {
        //Do not recalculate this every simulation. Since the simulation does not actually schedule materials/operations is applied will always be the same.
        //ATP is applied to the inventory storage after standard post simulation changes are made to the inventories.

        Dictionary<BaseId, ATPInfo> itemIdDictionary;
        //See if you have any usages of this warehouse in the dictionary.
        if (m_warehouseDictionary.TryGetValue(a_atpInfo.WarehouseId, out itemIdDictionary))
        {
            //Warehouse data was found.
            //Add item information if it has not been added already. 
            if (!itemIdDictionary.ContainsKey(a_atpInfo.ItemId))
            {
                itemIdDictionary.Add(a_atpInfo.ItemId, a_atpInfo);
            }
        }
        else
        {
            //Add new warehouse and item id dictionaries, then add this usage data.
            itemIdDictionary = new Dictionary<BaseId, ATPInfo>();
            itemIdDictionary.Add(a_atpInfo.ItemId, a_atpInfo);
            m_warehouseDictionary.Add(a_atpInfo.WarehouseId, itemIdDictionary);
        }
    }

    public bool IsManaged(BaseId a_warehouseId, BaseId a_itemId)
    {
        Dictionary<BaseId, ATPInfo> itemIdDictionary;
        //See if you have any usages of this warehouse in the dictionary.
        if (m_warehouseDictionary.TryGetValue(a_warehouseId, out itemIdDictionary))
        {
            if (itemIdDictionary.ContainsKey(a_itemId))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns 0 when the requirement can be met at the clock, otherwise the tick just after the
    /// adjustment that first drives projected stock below zero. Unmanaged warehouse/item pairs
    /// always return 0.
    /// </summary>
    public long GetScheduleDelayWithATP(BaseId a_warehouseId, BaseId a_itemId, long a_clock, long a_requiredTime, decimal a_requiredQty, BaseIdObject a_reason)
    {
        Dictionary<BaseId, ATPInfo> itemIdDictionary;
        //See if you have any usages of this warehouse in the dictionary.
        if (m_warehouseDictionary.TryGetValue(a_warehouseId, out itemIdDictionary))
        {
            ATPInfo atpInfo;
            if (itemIdDictionary.TryGetValue(a_itemId, out atpInfo))
            {
                //The event adjustments are sorted by the beginning date of the adjustment event. Get each adjustment event's changes and determine if the requiredQty
                //will dip into negatives after subtracting it. If at any point it drops below 0, wait until this time has passed to activate this event.
                //
                //You will also have some operation in the simulation that would wish to consume the material before that event if you do not push the operation. Accounting for that is
                //beyond the scope of this example.
                
                decimal trackingQty = atpInfo.OnHandQty;
                // Walks adjustments in time order from the on-hand quantity, stopping at the first
                // one at or beyond clock plus lead time. Example: clock 100, lead time 50 ticks,
                // so only adjustments before tick 150 are checked.
                for (int i = 0; i < atpInfo.Adjustments.Count; i++)
                {
                    Adjustment adjustment = atpInfo.Adjustments[i];
                    //Check lead-time.
                    
                    if ((adjustment.Time.Ticks < (a_clock + atpInfo.LeadTime.Ticks)) == false)
                    {
                        //If the inventory adjustment occurs outside the lead-time horizon, inventory is not being managed.
                        //ATP only needs to consider adjustments within the lead-time horizon.
                        break;
                    }
                    //See if this event is your "activation" reason. If it is, skip any changes made. This event will ensure you are not in negatives.
                    if (adjustment.ReasonId == a_reason.Id)
                    {
                        //Your "activation" event. Skip it because it will return you to 0 anyways.
                        continue;
                    }

                    //Check to see if this adjustment is during/after this operation. The requirement is subtracted once, at the first such adjustment.
                    if (adjustment.Time.Ticks >= a_requiredTime && a_requiredQty != 0)
                    {
                        //Most inventory events will be (-) due to issues when this is called. Add other operation required quantity to see if this operation can be satisfied at this time.
                        trackingQty -= a_requiredQty;

                        //After the requiredQty is subtracted, see if inventory will fall into negatives. Check this here instead of after the adjustments because you want
                        //to prevent -1 from until after this event is scheduled
                        if (trackingQty < 0)
                        {
                            //Starting in the next simulation, return the ticks of the event that put you into the negatives.
                            //Unless more adjustments share this time: then wait until all of them are processed, and the check below decides.
                            if (i == (atpInfo.Adjustments.Count - 1) || atpInfo.Adjustments[i+1].Time != adjustment.Time)
                            {
                                // Worked example: on hand 10, required 15 at tick 200, an adjustment
                                // at tick 200 drops the tracked quantity to -5, so the result is 201.
                                return TryAfterAdjustmentTicks(adjustment);
                            }
                        }
                        
                        //Set this to 0 so that future adjustments will not double count this material requirement.
                        a_requiredQty = 0;
                    }

                    // The next adjustment's quantity is included only after the requirement check,
                    // so the shortage is tested against stock as it stood before this event.
                    trackingQty += adjustment.ChangeQty;

                    if (trackingQty < 0)
                    {
                        //Starting in the next simulation, return the ticks of the event that put you into the negatives.
                        if (i < (atpInfo.Adjustments.Count - 1) && atpInfo.Adjustments[i+1].Time == adjustment.Time)
                        {
                            //Wait until all adjustments at this same time are processed
                            continue;
                        }
                        return TryAfterAdjustmentTicks(adjustment);
                    }
                }
            }
            else
            {
                //No ITEM inventory found. Return original value
            }
        }
        else
        {
            //No warehouse/item found and ATP was not set. Return original value
        }
        return 0L;
    }

    /// <summary>
    /// One tick past the adjustment, so the retry happens strictly after the event that caused the
    /// shortage.
    /// </summary>
    private long TryAfterAdjustmentTicks(Adjustment a_adj)
    {
        return a_adj.Time.Ticks + 1L;
    }

    /// <summary>
    /// Records a quantity change caused by an operation; items not managed here are ignored.
    /// </summary>
    public void InventoryUpdate(BaseId a_warehouseId, BaseId a_itemId, DateTime a_time, decimal a_adjustmentQty, InternalOperation a_reason)
    {
        Dictionary<BaseId, ATPInfo> itemIdDictionary;
        //See if you have any usages of this warehouse in the dictionary.
        if (m_warehouseDictionary.TryGetValue(a_warehouseId, out itemIdDictionary))
        {
            ATPInfo atpInfo;
            if (itemIdDictionary.TryGetValue(a_itemId, out atpInfo))
            {
                atpInfo.Adjustments.Add(new Adjustment(a_time, a_adjustmentQty, a_reason));
            }
        }
    }

}
