/*
 * Passes a card when the cards attached to it meet a list of sub-filters, each evaluated with the
 * same self entity and state. Both the comparison entity and the self entity must be cards. An
 * attached card qualifies only if every sub-filter contains it.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace MatchLogic
{
    [System.Serializable]
    [UsedImplicitly]
    public class AttachedFilter : EntityFilter
    {
        [JsonProperty]
        public List<EntityFilter> attachedFilters = new List<EntityFilter>();

        [JsonProperty]
        public bool anyMatch = true;

        [JsonConstructor]
        [UsedImplicitly]
        public AttachedFilter()
        {
        }

        public override bool ContainedInFilter(MatchEntity comparisonEntity, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            if (!(comparisonEntity is CardEntity comparisonCardEntity))
                return false;
            if (!(selfEntity is CardEntity))
                return false;

            var comparisonAttachedCards = comparisonCardEntity.AllAttachedCards();
            var result = false;
            foreach (var comparisonAttachedCard in comparisonAttachedCards)
            {
                // An empty attachedFilters list lets every attached card qualify.
                var includedInAll = true;

                foreach (var attachedFilter in attachedFilters)
                {
                    if (!attachedFilter.ContainedInFilter(comparisonAttachedCard, selfEntity, stateInformation))
                    {
                        includedInAll = false;
                        break;
                    }
                }

                if (includedInAll)
                {
                    result = true;
                    // With anyMatch true, the first qualifying attached card decides the result.
                    if (anyMatch)
                        break;
                }

                // With anyMatch false, the first attached card that fails makes the result false.
                // Example: if A passes and B fails, the result is true for any-match and false for
                // all-match.
                if (!includedInAll && !anyMatch)
                {
                    result = false;
                    break;
                }
            }

            // A card with no attachments returns false in both modes.
            return result;
        }
    }
}
