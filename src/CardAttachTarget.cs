/*
 * JSON-bound attach rule for a card: conditions checked on the attaching card, and a grouping its
 * target must fall in, with each checked separately.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class CardAttachTarget
	{
		[JsonProperty]
		public List<ConditionalVariable> conditions = new List<ConditionalVariable>();
		[JsonProperty]
		public EntityGrouping targets = new EntityGrouping();
	
		internal bool IsCardInEntityGrouping(MatchEntity selfEntity, MatchEntity targetEntity, StateInformation stateInformation)
		{
			// Includes takes the target entity first and the self entity second.
			return targets.Includes(targetEntity, selfEntity, stateInformation);
		}

		internal bool DoConditionsPass(MatchEntity selfEntity, StateInformation stateInformation)
		{
			return MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, conditions);
		}
	}
}
