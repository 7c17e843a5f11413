/*
 * Serialized trigger rule that fires when the current match event has the configured type, its
 * trigger entity suits triggerTarget and triggeredByWho, and every trigger condition passes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using MatchLogic;
using Newtonsoft.Json;

namespace MatchLogic
{
	public class TriggerEvent
	{
		[JsonProperty]
		[DefaultValue(MatchEventType.DuringEndTurn)]
		public MatchEventType triggerEventType;
		[JsonProperty]
		[DefaultValue(EntityCategoryPlayerSubset.Both)]
		public EntityCategoryPlayerSubset triggeredByWho = EntityCategoryPlayerSubset.Both;
		[JsonProperty]
		public EntityGrouping triggerTarget = new EntityGrouping();
		[JsonProperty]
		public List<ConditionalVariable> triggerConditions = new List<ConditionalVariable>();

		public bool IsTriggered(MatchEntity selfEntity, StateInformation stateInformation)
		{
			if (stateInformation.triggerEvent.matchEventType == triggerEventType)
			{
				// A triggerTarget with no entity locations accepts any trigger entity; a non-empty
				// one must include it.
				if (triggerTarget.Includes(stateInformation.triggerEvent.triggerEntity, selfEntity, stateInformation) || 
							triggerTarget.entityLocations.Count == 0)
				{
					// A new evaluator factory is made on every call. The player-subset test and
					// the conditions run only after the type and target checks match.
					return new EntityCategoryPlayerSubsetEvaluatorFactory().GetEntityCategoryPlayerSubsetEvaluator(triggeredByWho)
							.EntityMatchesCategory(stateInformation.triggerEvent.triggerEntity, selfEntity, stateInformation) && 
							MatchUtils.AllConditionalVariablesPassed(selfEntity, stateInformation, triggerConditions);

				}
			}
			return false;
		}
	}
}
