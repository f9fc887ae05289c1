// A stand-in for the host scheduler's API (PT.Scheduler): plain data set by whoever builds a scenario,
// with real work only in the look-ups. It is not the host and runs no simulation.
using System;
using System.Collections.Generic;
using PT.Scheduler.Simulation.Customizations;
using PT.SchedulerDefinitions;

namespace PT.Scheduler;

public readonly record struct BaseId(long Value)
{
    public static readonly BaseId NULL_ID = new BaseId(-1);
}

public class BaseIdObject
{
    public BaseId Id { get; set; }
}

/// <summary>
/// A singly linked list with First, node Next and node Data.
/// </summary>
public class SimpleLinkedList<T>
{
    public class Node
    {
        public T Data { get; set; }
        public Node Next { get; set; }
    }

    private Node m_last;

    public Node First { get; private set; }

    public void Add(T a_data)
    {
        Node node = new Node { Data = a_data };
        if (m_last == null)
        {
            First = node;
        }
        else
        {
            m_last.Next = node;
        }
        m_last = node;
    }
}

public class Item : BaseIdObject
{
}

public class Warehouse : BaseIdObject
{
    public InventoryManager Inventories { get; } = new InventoryManager();
}

public class InventoryManager : List<InventoryManager.ItemInventory>
{
    public class ItemInventory
    {
        public Inventory Inventory { get; set; }
    }

    /// <summary>
    /// The inventory of the item with this id, or null.
    /// </summary>
    public Inventory this[BaseId a_itemId]
    {
        get
        {
            return Find(o => o.Inventory.Item.Id == a_itemId)?.Inventory;
        }
    }
}

public class Inventory : BaseIdObject
{
    public Warehouse Warehouse { get; set; }
    public Item Item { get; set; }
    public decimal OnHandQty { get; set; }
    public TimeSpan LeadTime { get; set; }
    public List<Adjustment> Adjustments { get; } = new List<Adjustment>();

    public ReadOnlyAdjutmentArray GetAdjustmentArrayUnsorted()
    {
        return new ReadOnlyAdjutmentArray(Adjustments);
    }
}

public class ReadOnlyAdjutmentArray
{
    private readonly Adjustment[] m_adjustments;

    public ReadOnlyAdjutmentArray(List<Adjustment> a_adjustments)
    {
        m_adjustments = a_adjustments.ToArray();
    }

    public int Count => m_adjustments.Length;

    public Adjustment this[int a_index] => m_adjustments[a_index];
}

public class Adjustment
{
    public DateTime AdjDate { get; set; }
    public decimal ChangeQty { get; set; }
    public BaseIdObject Reason { get; set; }
}

public class Job : BaseIdObject
{
    public string Name { get; set; }
    public bool Template { get; set; }
    public bool DoNotSchedule { get; set; }
    public List<BaseOperation> Operations { get; } = new List<BaseOperation>();

    public List<BaseOperation> GetOperations()
    {
        return new List<BaseOperation>(Operations);
    }
}

public class ManufacturingOrder
{
    public Job Job { get; set; }
}

public class BaseOperation : BaseIdObject
{
    public bool Scheduled { get; set; }
    public bool OnHold { get; set; }
    public DateTime HoldUntil { get; set; }
    public DateTime ScheduledStartDate { get; set; }
}

public class InternalOperation : BaseOperation
{
    public string Name { get; set; }
    public ManufacturingOrder ManufacturingOrder { get; set; }
    public DateTime ScheduledEndDate { get; set; }
    public List<MaterialRequirement> MaterialRequirements { get; } = new List<MaterialRequirement>();
    public List<Product> Products { get; } = new List<Product>();
}

public class MaterialRequirement
{
    public MaterialRequirementDefs.constraintTypes ConstraintType { get; set; }
    public Warehouse Warehouse { get; set; }
    public Item Item { get; set; }
    public decimal TotalRequiredQty { get; set; }
}

public class Product
{
    public Warehouse Warehouse { get; set; }
    public Inventory Inventory { get; set; }
    public decimal TotalOutputQty { get; set; }
}

public class BaseActivity : BaseIdObject
{
}

public class InternalActivity : BaseActivity
{
    public InternalOperation Operation { get; set; }
    public bool Anchored { get; set; }
    public DateTime ScheduledStartDate { get; set; }
    public DateTime ScheduledEndDate { get; set; }
}

public class Batch
{
    public InternalActivity FirstActivity { get; set; }
}

public class ResourceBlock
{
    public Batch Batch { get; set; }
}

public class BaseResource : BaseIdObject
{
}

public class Resource : BaseResource
{
    public bool Active { get; set; }
    public InternalResourceDefs.capacityTypes CapacityType { get; set; }
    public SimpleLinkedList<ResourceBlock> Blocks { get; } = new SimpleLinkedList<ResourceBlock>();
    public ResourceCapacityIntervals ResourceCapacityIntervals { get; } = new ResourceCapacityIntervals();
}

public class ResourceCapacityInterval
{
    public enum intervalTypes { Online, Overtime, Offline }

    public intervalTypes IntervalType { get; set; }
    public DateTime StartDateTime { get; set; }
    public DateTime EndDateTime { get; set; }
    public decimal NbrOfPeople { get; set; }
}

/// <summary>
/// A resource's intervals; the look-ups search them in time order.
/// </summary>
public class ResourceCapacityIntervals : List<ResourceCapacityInterval>
{
    public ResourceCapacityInterval FindFirstOnlineOrOvertimeIntervalContainingDate(DateTime a_date)
    {
        return FindFirst(o => o.IntervalType != ResourceCapacityInterval.intervalTypes.Offline && o.StartDateTime <= a_date && a_date < o.EndDateTime);
    }

    public ResourceCapacityInterval FindFirstOnlineAfter(DateTime a_date)
    {
        return FindFirst(o => o.IntervalType == ResourceCapacityInterval.intervalTypes.Online && o.StartDateTime >= a_date);
    }

    private ResourceCapacityInterval FindFirst(Predicate<ResourceCapacityInterval> a_match)
    {
        ResourceCapacityInterval first = null;
        foreach (ResourceCapacityInterval interval in FindAll(a_match))
        {
            if (first == null || interval.StartDateTime < first.StartDateTime)
            {
                first = interval;
            }
        }
        return first;
    }
}

public class SchedulableInfo
{
    public long m_scheduledStartDate;
    public long m_finishDate;
}

public class JobManager : List<Job>
{
    public Job GetById(BaseId a_id)
    {
        return Find(o => o.Id == a_id);
    }
}

public class PlantManager
{
    public List<Resource> Resources { get; } = new List<Resource>();

    public List<Resource> GetResourceList()
    {
        return new List<Resource>(Resources);
    }

    public BaseResource GetResource(BaseId a_id)
    {
        return Resources.Find(o => o.Id == a_id);
    }
}

public class WarehouseManager : List<Warehouse>
{
}

public class CustomizationInstances
{
    public SchedulabilityCustomization SchedulabilityCustomization { get; set; }
}

public class ScenarioDetail
{
    public enum SimulationType { Optimize, PlanningBoard, Move }

    public JobManager JobManager { get; } = new JobManager();
    public PlantManager PlantManager { get; } = new PlantManager();
    public WarehouseManager WarehouseManager { get; } = new WarehouseManager();
    public CustomizationInstances CustomizationInstances { get; } = new CustomizationInstances();
    public DateTime PlanningHorizonEnd { get; set; }

    public DateTime GetPlanningHorizonEnd()
    {
        return PlanningHorizonEnd;
    }
}
