/*
 * Turns one card move of a match entity into the match events it implies. The events depend on
 * whether the source and destination positions are out of play and whether the destination is a
 * discard pile. Events are produced lazily by an iterator, and each carries the action GUID and
 * the modification that caused the move.
 */
using System.Collections.Generic;

namespace MatchLogic
{
	public class MoveCardsEventProvider
	{
		private readonly MatchEntity _modifiedEntity;
		private readonly string _actionGuid;
		private readonly MoveCardsModification.MoveCardDelta _delta;
		private readonly ActionModification _triggeringModification;

		public MoveCardsEventProvider(MatchEntity modifiedEntity, string actionGuid, MoveCardsModification.MoveCardDelta delta, MoveCardsModification triggeringModification)
		{
			_modifiedEntity = modifiedEntity;
			_actionGuid = actionGuid;
			_delta = delta;
			_triggeringModification = triggeringModification;
		}

		public IEnumerable<MatchEvent> Resolve()
		{
			// Nothing is yielded unless every input is set and both addresses belong to the
			// modified entity. Because Resolve is an iterator, this check runs only when the
			// result is enumerated.
			if (_modifiedEntity == null || _actionGuid == null || _delta == null ||
			    _delta.fromCardAddress == null || _delta.toCardAddress == null ||
			    _delta.fromCardAddress.entityID != _modifiedEntity.entityID ||
			    _delta.toCardAddress.entityID != _modifiedEntity.entityID)
			{
				yield break;
			}

			if (MatchUtils.IsOutOfPlay(_delta.fromCardAddress.pos) && !MatchUtils.IsOutOfPlay(_delta.toCardAddress.pos))
			{
				yield return CreateEventOfType(MatchEventType.EntityBroughtIntoPlay, _actionGuid, _modifiedEntity);
			}

			if (!MatchUtils.IsOutOfPlay(_delta.fromCardAddress.pos) && !MatchUtils.IsOutOfPlay(_delta.toCardAddress.pos))
			{
				yield return CreateEventOfType(MatchEventType.EntityMovedInPlay, _actionGuid, _modifiedEntity);
			}

			// This check is independent of the others. A move into either discard pile therefore
			// yields CardDiscarded on top of any in-play or out-of-play event produced before or
			// after it.
			if (_delta.toCardAddress.pos == BoardPos.Player1Discard || _delta.toCardAddress.pos == BoardPos.Player2Discard)
			{
				yield return CreateEventOfType(MatchEventType.CardDiscarded, _actionGuid, _modifiedEntity);
			}

			if (!MatchUtils.IsOutOfPlay(_delta.fromCardAddress.pos) && MatchUtils.IsOutOfPlay(_delta.toCardAddress.pos))
			{
				yield return CreateEventOfType(MatchEventType.EntityMovedOutOfPlay, _actionGuid, _modifiedEntity);
			}
		}

		private MatchEvent CreateEventOfType(MatchEventType eventType, string actionGuid, MatchEntity modifiedEntity)
		{
			return new MatchEvent(eventType, modifiedEntity, null, null, BoardPos.NONE, actionGuid, _triggeringModification);
		}
	}
}
