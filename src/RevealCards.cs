/*
 * Builds one RevealCardsModification for the cards selected by target, after blocked entities are
 * removed, and appends it to the operation. In CardMatch mode it also gathers matchTarget, pairs
 * cards with CardMatcher and adds one match group per side. If both sides are empty in that mode,
 * it shows a message bar instead and fails. Who sees the reveal is set from the side of the first
 * revealed entity and the two reveal flags.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
	[Serializable]
	public class RevealCards : SubAction
	{
		public enum RevealType
		{
			Default,
			Board,
			FullScreenScroll,
			Mulligan,
			PrizeFlip,
			CardMatch
		}

		[JsonProperty]
		public EntityGrouping target = new EntityGrouping();

		[JsonProperty]
		public List<CardFilter.CardFilterType> cardFilterTypes = new List<CardFilter.CardFilterType>();

		[JsonProperty]
		[DefaultValue(RevealType.Mulligan)]
		public RevealType revealType;

		[JsonProperty]
		public string clientMessageLocID = "";

		[JsonProperty]
		public EntityGrouping matchTarget = new EntityGrouping();

		[JsonProperty]
		public bool revealCardToOwner;

		[JsonProperty]
		public bool revealCardToOpponent;

		[JsonProperty]
		public string playerLocID = "";

		[JsonProperty]
		public string opponentLocID = "";

		[JsonProperty]
		public bool shuffleFromLocation;

		public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
		{
			var entitiesToReveal = target.GetEntities(selfEntity, stateInformation);
			// Resolving the grouping can request a player choice; if it did, this returns false
			// before any modification is added.
			if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;

			MatchUtils.RemoveBlockedSubActionEntities(entitiesToReveal, SubActionType.RevealCards, selfEntity, parentAction, false, stateInformation);

			var currentAction = stateInformation.matchOperation.GetCurrentAction();

			var currentActionUID = currentAction.actionProcessID;
			var currentSubActionProcId = currentAction.GetCurrentSubActionProcessID();
			// Built before the branch so that both the match path and the plain path fill the same
			// modification.
			var revealCardsModification = new RevealCardsModification(revealType, parentAction, selfEntity, currentActionUID, currentSubActionProcId, BoardPos.NONE);

			if (revealType == RevealType.CardMatch)
			{
				var matchingEntities = matchTarget.GetEntities(selfEntity, stateInformation);
				if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;

				MatchUtils.RemoveBlockedSubActionEntities(matchingEntities, SubActionType.RevealCards, selfEntity, parentAction, false, stateInformation);

				// A match pass runs if either side has cards. Only when both are empty does the
				// message bar appear, with 3 and clientMessageLocID as its arguments.
				if (entitiesToReveal.Count > 0 || matchingEntities.Count > 0)
				{
					var cardsToTest = MatchUtils.GetCardsFromMatchEntities(entitiesToReveal);
					var matchCards = MatchUtils.GetCardsFromMatchEntities(matchingEntities);

					var cardMatcher = new CardMatcher();
					// Get the list of matching cards, passing in the card filters to use.
					var cardMatches = cardMatcher.FindAndSortCardMatches(cardsToTest, matchCards, cardFilterTypes);
					// Add entities to modifications.
					AddMatchingGroupToModifications(selfEntity, target, cardMatches.Item1, cardsToTest, revealCardsModification, stateInformation);
					AddMatchingGroupToModifications(selfEntity, matchTarget, cardMatches.Item2, matchCards, revealCardsModification, stateInformation);
				}
				else
				{
					var modification = new CreateUITriggerModification(parentAction, selfEntity, selfEntity.currentPos,
					                                                   currentActionUID, currentSubActionProcId,
					                                                   true, true, ClientTrigger.ShowMessageBar, 3, clientMessageLocID);
					stateInformation.matchOperation.AddModification(modification);
					// Returns before the reveal modification is added, so nothing is revealed in
					// this case.
					return false;
				}
			}
			else
			{
				foreach (var entity in entitiesToReveal)
				{
					revealCardsModification.AddRevealedCard(entity, stateInformation);
				}
			}

			var revealCardOwner = false;
			var revealCardOpponent = false;
			if (entitiesToReveal.Count > 0)
			{
				// For a player-1 card the flags pass through unchanged; for a player-2 card they
				// are swapped. For example, with only revealCardToOwner set, a player-2 card gives
				// (false, true). With nothing revealed, both stay false.
				revealCardOwner = entitiesToReveal[0].isPlayer1 && revealCardToOwner || !entitiesToReveal[0].isPlayer1 && revealCardToOpponent;
				revealCardOpponent = !entitiesToReveal[0].isPlayer1 && revealCardToOwner || entitiesToReveal[0].isPlayer1 && revealCardToOpponent;
			}
			revealCardsModification.WhoViews(revealCardOwner, revealCardOpponent);

			stateInformation.matchOperation.AddModification(revealCardsModification);

			// Returns false only for a non-match reveal with no entities. A CardMatch reveal that
			// gets here reports true even if one side was empty.
			return !(revealType != RevealType.CardMatch && entitiesToReveal.Count == 0);
		}

		/// <summary>
		/// Adds one match group for a side. The side comes from the first matched card, or from the
		/// grouping's player owner when nothing matched, and stays false when neither is available.
		/// </summary>
		private void AddMatchingGroupToModifications(MatchEntity selfEntity, EntityGrouping originGrouping, List<CardEntity> matchingEntities, List<CardEntity> originEntityList,
			RevealCardsModification revealCardsModification, StateInformation stateInformation)
		{
			// Skips the group without error when any needed input is null.
			if (selfEntity == null || matchingEntities == null || originEntityList == null || revealCardsModification == null) return;

			var isPlayer = false;
			if (matchingEntities.Count > 0)
			{
				isPlayer = matchingEntities[0].isPlayer1;
			}
			else
			{
				var playerOwnerForCardGrouping = originGrouping.GetPlayerOwnerForCardGrouping(selfEntity, stateInformation);
				if (playerOwnerForCardGrouping != null)
				{
					isPlayer = playerOwnerForCardGrouping.isPlayer1;
				}
			}
			revealCardsModification.AddMatchingRevealGroup(isPlayer, playerLocID, opponentLocID, originEntityList, matchingEntities);
		}

		internal override List<Tuple<string, string>> GetLocParams()
		{
			return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
			return SubActionType.RevealCards;
		}
	}
}
