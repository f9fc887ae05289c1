using System;
using System.Diagnostics;
using PT.Scheduler;

namespace TorviMex.TorviMex.NoAnchorDrift;

internal class ATPInfo
{
    public BaseId WarehouseId;
    public BaseId ItemId;
    public BaseId InventoryId;
    public AdjustmentList Adjustments;
    public decimal OnHandQty;
    public TimeSpan LeadTime;
    public Warehouse Warehouse;
    public Item Item;
    public ATPInfo(Inventory a_inventory)
    {
        WarehouseId = a_inventory.Warehouse.Id;
        ItemId = a_inventory.Item.Id;
        InventoryId = a_inventory.Id;
        Adjustments = new AdjustmentList(a_inventory.GetAdjustmentArrayUnsorted());
        OnHandQty = a_inventory.OnHandQty;
        LeadTime = a_inventory.LeadTime;
        #if DEBUG
        SetTestingValues(a_inventory);
        #endif
    }

    [Conditional("DEBUG")]
    private void SetTestingValues(Inventory a_inventory)
    {
        Warehouse = a_inventory.Warehouse;
        Item = a_inventory.Item;
    }
}
