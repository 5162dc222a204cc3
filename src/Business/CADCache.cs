/*
 * Holds per-unit queues of pending actions. Other commands add to a unit's queue with Enqueue, and
 * the unit's device collects them with GetUnitUpdates, which takes the whole queue away so each
 * action is delivered once.
 */
using System.Collections.Generic;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Actions;
using SelvaRia.PublicSafety.MobileResponder.DataContracts.Entities;

namespace SelvaRia.PublicSafety.MobileResponder.Business
{
    /// <summary>
    /// The updates waiting for each unit until its device asks for them.
    /// </summary>
    public class CADCache
    {
        /// <summary>
        /// Keyed by unit Id. The dictionary is also the lock object for both methods.
        /// </summary>
        private readonly Dictionary<string, List<ActionBase>> updates = new Dictionary<string, List<ActionBase>>();

        public void Enqueue(string unitId, ActionBase action)
        {
            lock (updates)
            {
                List<ActionBase> queue;
                if (!updates.TryGetValue(unitId, out queue))
                {
                    updates[unitId] = queue = new List<ActionBase>();
                }
                queue.Add(action);
            }
        }

        /// <summary>
        /// Hands the unit's queued updates over once.
        /// </summary>
        public List<ActionBase> GetUnitUpdates(Credentials credentials)
        {
            lock (updates)
            {
                List<ActionBase> queue;
                if (credentials.UnitId == null || !updates.TryGetValue(credentials.UnitId, out queue))
                {
                    return new List<ActionBase>();
                }
                // Removing the entry hands the list to the caller, and a later Enqueue starts a
                // fresh list, so nothing is returned twice.
                updates.Remove(credentials.UnitId);
                return queue;
            }
        }
    }
}
