/*
 * Defines a card's usable action with its usage flags and string energy costs, where extra costs
 * switch on by condition. A CardAction always passes its own validity check, so only the setup
 * rule inherited from MatchAction can reject it. GetAllEnergyCosts puts the primary cost first,
 * then each conditional cost whose conditions pass against the compared entity, in list order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    /// <summary>
    /// Pairs a cost string with conditions; SatisfiesConditionForEnergyCost asks MatchUtils whether
    /// every condition in the list passed for the compared entity.
    /// </summary>
    public class ConditionalEnergyCost
    {
        public bool SatisfiesConditionForEnergyCost(MatchEntity comparedEntity, StateInformation stateInformation)
        {
            return MatchUtils.AllConditionalVariablesPassed(comparedEntity, stateInformation, conditions);
        }

        [JsonProperty]
        public List<ConditionalVariable> conditions = new List<ConditionalVariable>();
        
        [JsonProperty]
        public string energyCost = "";
    }

    [Serializable]
    public class CardAction : MatchAction
    {
        [JsonProperty]
        public bool worksOutOfPlay;

        [JsonProperty]
        public bool worksWhileAsleep;
        
        [JsonProperty]
        public bool worksWhileParalyzed;

        [JsonProperty]
        public bool asOftenAsYouLike;

        [JsonProperty]
        public string energyCost = "";
        
        [JsonProperty]
        public bool canBeUsedOnTheBench;

        [JsonProperty]
        public string overrideNameLocID = "";

        [JsonProperty]
        public string overrideBodyLocID = "";

        [JsonProperty]
        public List<ConditionalEnergyCost> conditionalEnergyCosts = new List<ConditionalEnergyCost>();

        public override bool IsValidAction(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return true;
        }

        public string GetPrimaryEnergyCost()
        {
            return energyCost;
        }

        // This ignores the primary cost.
        public List<string> GetConditionalEnergyCosts(MatchEntity comparedEntity, StateInformation stateInformation)
        {
            List<string> conditionalCosts = new List<string>();

            // The Count guard only skips the loop; an empty list gives an empty result either way.
            if (conditionalEnergyCosts.Count > 0)
            {
                foreach (ConditionalEnergyCost conditionalEnergyCost in conditionalEnergyCosts)
                {
                    // Null entries in the deserialized list are skipped instead of throwing.
                    if (conditionalEnergyCost != null)
                    {
                        if (conditionalEnergyCost.SatisfiesConditionForEnergyCost(comparedEntity, stateInformation))
                        {
                            conditionalCosts.Add(conditionalEnergyCost.energyCost);
                        }
                    }
                }
            }

            return conditionalCosts;
        }

        /// <summary>
        /// The result always has at least one element, the primary cost, even when that cost is
        /// empty; e.g. primary "C" with one passing conditional "CC" and one failing gives ["C",
        /// "CC"].
        /// </summary>
        public List<string> GetAllEnergyCosts(MatchEntity comparedEntity, StateInformation stateInformation)
        {
            List<string> allCosts = new List<string>()
            {
                GetPrimaryEnergyCost()
            };

            allCosts.AddRange(GetConditionalEnergyCosts(comparedEntity, stateInformation));

            return allCosts;
        }
    }
}
