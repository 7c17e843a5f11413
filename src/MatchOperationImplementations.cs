/*
 * Adapters that each wrap one MatchOperation and expose a single narrow interface over it. None
 * keeps state of its own. Every read and write goes straight to the wrapped operation, so adapters
 * built on the same operation see each other's changes at once.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
	public class MatchOperationActionModificationsManipulator : IActionModificationsManipulator
	{
		private readonly MatchOperation _matchOperation;

		public MatchOperationActionModificationsManipulator(MatchOperation matchOperation)
		{
			_matchOperation = matchOperation;
		}

		/// <summary>
		/// Items go through MatchOperation.AddModification one at a time, in enumeration order.
		/// </summary>
		public void AddModifications(IEnumerable<ActionModification> modifications)
		{
			foreach (var modification in modifications)
			{
				_matchOperation.AddModification(modification);
			}
		}

		/// <summary>
		/// The cast selects the IEnumerable overload rather than calling this one again.
		/// </summary>
		public void AddModifications(params ActionModification[] modifications)
		{
			AddModifications((IEnumerable<ActionModification>)modifications);
		}

		public void RemoveModification(ActionModification modification)
		{
			// Removal edits the actionModifications list directly instead of going through the
			// operation's add path. List.Remove drops only the first equal entry and does nothing
			// if none is found.
			_matchOperation.actionModifications.Remove(modification);
		}
	}

	public class MatchOperationActionModificationRetriever : IActionModificationRetriever
	{
		private readonly MatchOperation _matchOperation;

		public MatchOperationActionModificationRetriever(MatchOperation matchOperation)
		{
			_matchOperation = matchOperation;
		}

		public IEnumerable<T> GetActionModificationsOfType<T>() where T : ActionModification
		{
			// OfType is lazy, so the result reflects the list when it is enumerated, not when this
			// is called.
			return _matchOperation.actionModifications.OfType<T>();
		}
	}

	public class MatchOperationCurrentActionActionProcessIdRetriever : IActionProcessIdRetriever
	{
		private readonly MatchOperation _matchOperation;

		public MatchOperationCurrentActionActionProcessIdRetriever(MatchOperation matchOperation)
		{
			_matchOperation = matchOperation;
		}

		public string ActionProcessId => _matchOperation.GetCurrentAction().actionProcessID;
	}

	public class MatchOperationOperationStatusManipulator : IOperationStatusManipulator
	{
		private readonly MatchOperation _matchOperation;

		public MatchOperationOperationStatusManipulator(MatchOperation matchOperation)
		{
			_matchOperation = matchOperation;
		}

		public void SetStatus(OperationStatus newStatus)
		{
			_matchOperation.status = newStatus;
		}
	}

	public class MatchOperationOperationStatusRetriever : IOperationStatusRetriever
	{
		private readonly MatchOperation _matchOperation;

		public MatchOperationOperationStatusRetriever(MatchOperation matchOperation)
		{
			_matchOperation = matchOperation;
		}

		public OperationStatus GetStatus()
		{
			return _matchOperation.status;
		}
	}
}
