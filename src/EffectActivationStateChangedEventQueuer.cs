/*
 * Compares the previous and current sets of blocked effect ids and queues one match event per
 * changed id. An id that has left the blocked set counts as reactivated, and an id that has newly
 * joined it counts as deactivated. A null on either side yields no changes. Events go to the match
 * operation held by the StateInformation given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	public class EffectActivationStateChangedEventQueuer
	{
		private StateInformation _stateInformation;

		public EffectActivationStateChangedEventQueuer(StateInformation stateInformation)
		{
			_stateInformation = stateInformation;
		}

		public IEnumerable<string> DetermineReactivatedEffects(IEnumerable<string> previouslyBlockedEffects,
			IEnumerable<string> currentlyBlockedEffects)
		{
			if (previouslyBlockedEffects == null || currentlyBlockedEffects == null)
			{
				return Array.Empty<string>();
			}

			// Except gives distinct ids and is evaluated lazily. Example: previous {A,B}, current
			// {B,C} gives reactivated {A}.
			return previouslyBlockedEffects.Except(currentlyBlockedEffects);
		}

		public IEnumerable<string> DetermineDeactivatedEffects(IEnumerable<string> previouslyBlockedEffects,
			IEnumerable<string> currentlyBlockedEffects)
		{
			if (previouslyBlockedEffects == null || currentlyBlockedEffects == null)
			{
				return Array.Empty<string>();
			}

			// With the same example, deactivated is {C}.
			return currentlyBlockedEffects.Except(previouslyBlockedEffects);
		}

		public void QueueActionsTriggeredByEffectReactivateEvents(IEnumerable<string> reactivatedEffectIds,
			MatchEntity matchEntity)
		{
			if (reactivatedEffectIds == null)
			{
				return;
			}

			foreach (string actionId in reactivatedEffectIds)
			{
				_stateInformation.matchOperation.QueueEvent(MatchEventType.EffectReactivate, matchEntity, actionId);
			}
		}

		public void QueueActionsTriggeredByEffectDeactivateEvents(IEnumerable<string> deactivatedEffectIds,
			MatchEntity matchEntity)
		{
			if (deactivatedEffectIds == null)
			{
				return;
			}

			foreach (string actionId in deactivatedEffectIds)
			{
				_stateInformation.matchOperation.QueueEvent(MatchEventType.EffectDeactivate, matchEntity, actionId);
			}
		}
	}
}
