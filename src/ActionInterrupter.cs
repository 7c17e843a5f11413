/*
 * Gathers the actions a match event triggers through the operation's ActionQueuer and runs them
 * ahead of the current action. ProcessInterruptingActions inserts them at the front of
 * operationActionQueue and processes the head until the interrupted action is at the front again.
 * It stops early when the operation waits for input, and uses a fixed limit of 100 to halt runaway
 * chains.
 */
using System.Collections.Generic;

namespace MatchLogic
{
	[System.Serializable]
	public class ActionInterrupter : IActionInterrupter
	{
		private const int MaxInterruptIterations = 100;
		private const int MaxInterruptRecursionDepth = 100;

		public List<QueuedAction> GetTriggeredActionsTriggeredByEvent(MatchOperation matchOperation, MatchEvent matchEvent)
		{
			List<QueuedAction> listToAddTo = new List<QueuedAction>();
			AddTriggeredActionsTriggeredByEventToList(matchOperation, matchEvent, listToAddTo);
			return listToAddTo;
		}

		private void AddTriggeredActionsTriggeredByEventToList(MatchOperation matchOperation, MatchEvent matchEvent, List<QueuedAction> listToAddTo)
		{
			bool drawOnlyPriority = false;
			matchOperation.ActionQueuer.QueueActions(
				matchEvent,
				listToAddTo,
				drawOnlyPriority,
				null);
		}

		public void ProcessInterruptingActions(List<QueuedAction> actionsToProcess, MatchOperation matchOperation)
		{
			if (actionsToProcess.Count == 0)
			{
				return;
			}

			if (matchOperation?.operationActionQueue == null)
			{
				return;
			}

			// A queue already longer than the limit is treated as runaway recursion, and nothing
			// is inserted.
			if (matchOperation.operationActionQueue.Count > MaxInterruptIterations)
			{
				CriticalErrorLogger.LogCriticalError("Infinite recursion detected when processing interrupting actions.");
				return;
			}

			QueuedAction actionBeingInterrupted = matchOperation.operationActionQueue.Count > 0
				? matchOperation.GetCurrentAction()
				: null;

			// Drops any triggered action sharing the current action's GUID, so the current action
			// is not queued in front of itself.
			actionsToProcess.RemoveAll(
				queuedAction => queuedAction.matchAction.GetActionGUID().Equals(actionBeingInterrupted?.matchAction.GetActionGUID()));

			//Add actions to the beginning of the queue
			matchOperation.operationActionQueue.InsertRange(0, actionsToProcess);

			int prevInterruptingActionsQueueCount = 0;
			while (matchOperation.operationActionQueue.Count > 0 &&
				   matchOperation.GetCurrentAction() != actionBeingInterrupted)
			{
				// After 100 processed actions, the remaining interrupters ahead of the interrupted
				// action are discarded unprocessed.
				if (prevInterruptingActionsQueueCount > MaxInterruptIterations)
				{
					CriticalErrorLogger.LogCriticalError("Infinite loop detected when processing interrupting actions.");
					while (matchOperation.operationActionQueue.Count > 0 &&
						   matchOperation.GetCurrentAction() != actionBeingInterrupted)
					{
						matchOperation.operationActionQueue.RemoveAt(0);
					}
					return;
				}

				QueuedAction actionToProcess = matchOperation.operationActionQueue[0];

				actionToProcess.ProcessAction(matchOperation, null);

				// The action stays at the head of the queue, so processing can resume from it
				// after input.
				if (matchOperation.status == OperationStatus.WaitingForInput)
				{
					return;
				}

				// Removal is by reference because processing may have changed what sits at index
				// 0.
				matchOperation.operationActionQueue.Remove(actionToProcess);
				prevInterruptingActionsQueueCount++;
			};
		}

		public void ProcessInterruptingTriggeredActionsTriggeredByEvent(MatchEvent matchEvent, MatchOperation matchOperation)
		{
			List<QueuedAction> actionsToProcess = GetTriggeredActionsTriggeredByEvent(matchOperation, matchEvent);
			ProcessInterruptingActions(actionsToProcess, matchOperation);
		}
	}
}
