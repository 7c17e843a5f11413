/*
 * Holds the outcome of an entity-grouping calculation: the entities found, flags for
 * auto-selection and ordering, and a list of filters.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class EntityGroupingCalculationResult
    {
        public List<MatchEntity> EntitiesInGrouping { get; }
        public bool DidAutoSelect { get; }
        public bool EntitiesAreInOrder { get; }
        public List<EntityFilter> UsePreviousStoredGroupFilters { get; }

        public EntityGroupingCalculationResult():
            this(new List<MatchEntity>(), false, false, null)
        {
        }

        public EntityGroupingCalculationResult(List<MatchEntity> entitiesInGrouping, bool didAutoSelect = false,
            bool entitiesAreInOrder = false, List<EntityFilter> entityFilters = null)
        {
            EntitiesInGrouping = entitiesInGrouping;
            DidAutoSelect = didAutoSelect;
            EntitiesAreInOrder = entitiesAreInOrder;
            // A null filter list is replaced by an empty one, so UsePreviousStoredGroupFilters is
            // never null; the parameterless constructor depends on this because it passes null.
            entityFilters ??= new List<EntityFilter>();
            UsePreviousStoredGroupFilters = entityFilters;
        }
    }
}
