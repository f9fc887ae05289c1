/*
 * Records blocks already placed on each resource and, for a candidate time window, works out
 * whether the window clashes with them and where it could start instead. AddBlock files each block
 * under its resource id in one of two maps, chosen by the multi-tasking flag; GetScheduleDelay
 * checks the single-tasking map first and falls back to the multi-tasking one. On a single-tasking
 * resource any overlapping block clashes, while on a multi-tasking resource a clash needs the
 * overlapping blocks within a capacity interval to reach its NbrOfPeople. Every query that finds a
 * resource's list also permanently drops stored blocks that end before the candidate's start.
 */
using System;
using System.Collections.Generic;
using PT.Common.Range;
using PT.Scheduler;

namespace TorviMex.TorviMex.NoAnchorDrift
{
    class ScheduledBlockManager
    {
        /// <summary>
        /// Blocks per resource id for single-tasking resources, kept in insertion order, which
        /// decides which overlapping block is found first.
        /// </summary>
        private readonly Dictionary<BaseId, List<ScheduledBlockInfo>> m_resourceBlocks;
        /// <summary>
        /// Blocks per resource id for multi-tasking resources, counted against each capacity
        /// interval's NbrOfPeople.
        /// </summary>
        private readonly Dictionary<BaseId, List<ScheduledBlockInfo>> m_resourceBlocksMulti;

        public ScheduledBlockManager()
        {
            m_resourceBlocks = new Dictionary<BaseId, List<ScheduledBlockInfo>>();
            m_resourceBlocksMulti = new Dictionary<BaseId, List<ScheduledBlockInfo>>();
        }

        /// <summary>
        /// Appends to the resource's list, creating it on first use. A resource added once with
        /// each flag ends up in both maps, and then GetScheduleDelay only consults the
        /// single-tasking list.
        /// </summary>
        public void AddBlock(ScheduledBlockInfo a_blockInfo, bool a_multiTasking)
        {
            if (a_multiTasking)
            {
                if (m_resourceBlocksMulti.TryGetValue(a_blockInfo.ResourceId, out List<ScheduledBlockInfo> blocklist))
                {
                    blocklist.Add(a_blockInfo);
                }
                else
                {
                    blocklist = new List<ScheduledBlockInfo> {a_blockInfo};
                    m_resourceBlocksMulti.Add(a_blockInfo.ResourceId, blocklist);
                }
            }
            else
            {
                if (m_resourceBlocks.TryGetValue(a_blockInfo.ResourceId, out List<ScheduledBlockInfo> blocklist))
                {
                    blocklist.Add(a_blockInfo);
                }
                else
                {
                    blocklist = new List<ScheduledBlockInfo> {a_blockInfo};
                    m_resourceBlocks.Add(a_blockInfo.ResourceId, blocklist);
                }
            }

        }

        public void Clear()
        {
            m_resourceBlocks.Clear();
            m_resourceBlocksMulti.Clear();
        }

        /// <summary>
        /// Returns 0 when the resource has no stored blocks, when nothing blocks the window, or
        /// when the clashing block belongs to the same activity. Otherwise it returns an absolute
        /// tick one past a blocking end, not a duration: a block ending at tick 250 yields 251.
        /// </summary>
        public long GetScheduleDelay(BlockInfo a_blockToSchedule, ScenarioDetail a_sd, SchedulableInfo a_schedulableInfo)
        {
            if (m_resourceBlocks.TryGetValue(a_blockToSchedule.ResourceId, out List<ScheduledBlockInfo> blockList))
            {
                return GetScheduleDelaySingleTasking(a_blockToSchedule, blockList, a_schedulableInfo.m_scheduledStartDate, a_schedulableInfo.m_finishDate);
            }
            else if (m_resourceBlocksMulti.TryGetValue(a_blockToSchedule.ResourceId, out blockList))
            {
                return GetScheduleDelayMultiTasking(a_blockToSchedule, blockList, a_schedulableInfo.m_scheduledStartDate, a_schedulableInfo.m_finishDate, a_sd);
            }
            return 0;
        }


        private static long GetScheduleDelaySingleTasking(BlockInfo a_blockToSchedule, List<ScheduledBlockInfo> a_blockList, long a_scheduledStart, long a_scheduledEnd)
        {
            List<int> previousScheduledBlocksIndex = new List<int>();
            long earliestStart = 0;
            for (int r = 0; r < a_blockList.Count; r++)
            {
                ScheduledBlockInfo block = a_blockList[r];
                //If previously scheduled block end is before current block can start we can ignore it and mark it to be removed because it no longer have constraints
                if (block.EndTime.Ticks < a_scheduledStart)
                {
                    previousScheduledBlocksIndex.Add(r);
                    continue;
                }
                // The three tests catch the candidate's end inside a block, its start inside a
                // block, or the candidate enclosing the block. With candidate 100–200 and block
                // 150–250 the first test holds. A block at 200–300 only touches the window and
                // does not count.
                if ((a_scheduledEnd > block.StartTime.Ticks && a_scheduledEnd <= block.EndTime.Ticks) 
                    || (a_scheduledStart >= block.StartTime.Ticks && a_scheduledStart < block.EndTime.Ticks)
                    || (a_scheduledStart <= block.StartTime.Ticks && a_scheduledEnd >= block.EndTime.Ticks))
                {
                    if (block.ActId == a_blockToSchedule.ActId) // If activities is double booked we want it to keep it original position
                    {
                        // Pruning still runs on this early return, so marked blocks are removed
                        // either way.
                        RemovePreviousBlocks(a_blockList, previousScheduledBlocksIndex);
                        return 0;
                    }
                    // The loop stops at the first overlapping block in list order, so blocks after
                    // it are neither checked nor pruned in this call.
                    earliestStart = block.EndTime.Ticks + 1;
                    break;
                }
            }
            RemovePreviousBlocks(a_blockList, previousScheduledBlocksIndex);
            return earliestStart;
        }

        private static long GetScheduleDelayMultiTasking(BlockInfo a_blockToSchedule, List<ScheduledBlockInfo> a_blockList, long a_scheduledStart, long a_scheduledEnd, ScenarioDetail a_sd)
        {
            List<int> previousScheduledBlocksIndex = new List<int>();

            DateTime start = new DateTime(a_scheduledStart);
            DateTime end = new DateTime(a_scheduledEnd);

            List<ScheduledBlockInfo> previousBlocks = new List<ScheduledBlockInfo>();

            for (int r = 0; r < a_blockList.Count; r++)
            {
                ScheduledBlockInfo block = a_blockList[r];
                //If previously scheduled block end is before current block can start we can ignore it and mark it to be removed because it no longer have constraints
                if (block.EndTime.Ticks < a_scheduledStart)
                {
                    previousScheduledBlocksIndex.Add(r);
                    continue;
                }
                if ((a_scheduledEnd > block.StartTime.Ticks && a_scheduledEnd <= block.EndTime.Ticks) 
                    || (a_scheduledStart >= block.StartTime.Ticks && a_scheduledStart < block.EndTime.Ticks)
                    || (a_scheduledStart <= block.StartTime.Ticks && a_scheduledEnd >= block.EndTime.Ticks))
                {
                    if (block.ActId == a_blockToSchedule.ActId) // If activities is double booked we want it to keep it original position
                    {
                        RemovePreviousBlocks(a_blockList, previousScheduledBlocksIndex);
                        return 0;
                    }

                    // Overlap alone does not block here. Overlapping blocks of other activities
                    // are gathered so they can be counted against capacity below.
                    previousBlocks.Add(block);
                }
            }


            List<ResourceCapacityInterval> intervalList = new List<ResourceCapacityInterval>();
            Resource resource = a_sd.PlantManager.GetResource(a_blockToSchedule.ResourceId) as Resource;

            // Collects the capacity intervals spanning the window. It takes the online or overtime
            // interval containing the start, then each following online interval, until one ends
            // after the window end or starts after it. If none contains the start, the list stays
            // empty and the method returns 0.
            DateTime next = start;
            var interval = resource.ResourceCapacityIntervals.FindFirstOnlineOrOvertimeIntervalContainingDate(next);

            while (interval != null)
            {
                intervalList.Add(interval);
                next = interval.EndDateTime;
                if (next > end)
                {
                    break;
                }

                interval = resource.ResourceCapacityIntervals.FindFirstOnlineAfter(next);
                if (interval == null || interval.StartDateTime > end)
                {
                    break;
                }
            }
            foreach (ResourceCapacityInterval capacityinterval in intervalList)
            {
                decimal nbrOfPeople = capacityinterval.NbrOfPeople;
                // Each interval is clipped to the candidate window, and each overlapping block is
                // clipped to that, so only the shared part is counted. For example, window
                // 100–200, interval 50–150 and block 120–300 give the range 120–150.
                DateTime intervalStart = new DateTime(Math.Max(a_scheduledStart, capacityinterval.StartDateTime.Ticks));
                DateTime intervalEnd = new DateTime(Math.Min(a_scheduledEnd, capacityinterval.EndDateTime.Ticks));
                RangeValidator<long> rangeValidator = new RangeValidator<long>();

                foreach (ScheduledBlockInfo previousScheduledBlock in previousBlocks)
                {
                    // Touching endpoints count as overlap here, unlike the stricter test used when
                    // gathering previousBlocks.
                    if(intervalEnd < previousScheduledBlock.StartTime || intervalStart > previousScheduledBlock.EndTime)
                    {
                        continue;
                    }
                    DateTime startBlock = new DateTime(Math.Max(intervalStart.Ticks, previousScheduledBlock.StartTime.Ticks));
                    DateTime endBlock = new DateTime(Math.Min(intervalEnd.Ticks, previousScheduledBlock.EndTime.Ticks));
                    rangeValidator.Add(startBlock.Ticks, endBlock.Ticks);
                }

                long highestOverlaps = 0;
                long maxEnd = 0;
             
                int overlaps = rangeValidator.FindIntersection(ref highestOverlaps, ref maxEnd);

                // When the overlap count reported for the clipped ranges reaches the interval's
                // NbrOfPeople, the candidate is pushed to one tick past the maxEnd the validator
                // reported. The first interval in time order that meets this decides the result.
                if (overlaps >= nbrOfPeople)
                {
                    RemovePreviousBlocks(a_blockList, previousScheduledBlocksIndex);
                    return maxEnd + 1;
                }
            }

            RemovePreviousBlocks(a_blockList, previousScheduledBlocksIndex);
            return 0;
        }

        /// <summary>
        /// Removes from the highest index down so that each removal does not shift the indexes
        /// still to be removed. The sort makes this hold whatever order the indexes were collected
        /// in.
        /// </summary>
        private static void RemovePreviousBlocks(List<ScheduledBlockInfo> a_scheduledBlockList, List<int> a_removalIndexList)
        {
            a_removalIndexList.Sort();
            for (int r = a_removalIndexList.Count - 1; r >= 0; r--)
            {
                a_scheduledBlockList.RemoveAt(a_removalIndexList[r]);
            }
        }
    }
}
