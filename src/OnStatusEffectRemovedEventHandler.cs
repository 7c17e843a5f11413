/*
 * Drops pending queued actions tied to a temporary triggered-response effect once that effect is
 * removed from an entity.
 */
using System.Collections.Generic;


namespace MatchLogic
{
	public class OnStatusEffectRemovedEventHandler
	{
		private readonly List<QueuedAction> _pendingActionQueue;

		public OnStatusEffectRemovedEventHandler(List<QueuedAction> pendingActionQueue)
		{
			// The list is kept by reference, so removals change the caller's queue.
			_pendingActionQueue = pendingActionQueue;
		}

		public void RemoveTempTriggeredActionFromQueue(MatchEntity removedFromEntity, AppliedStatusEffect removedStatus)
		{
			StatusEffect status = removedStatus.statusEffect;
			var tempAction = status as MatchActionEffects;
			// Every queued action whose GUID equals the effect's triggered action GUID is removed;
			// other effects leave the queue untouched.
			if (tempAction != null &&
			    tempAction.effectTag == MatchActionEffects.EffectTag.TriggeredResponse)
			{
				// Match exisiting match action GUID instead of searching for triggedAction
				_pendingActionQueue.RemoveAll(action =>
					action.matchAction.GetActionGUID() == tempAction.triggeredAction.GetActionGUID());
			}
		}
	}
}
