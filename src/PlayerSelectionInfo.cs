/*
 * Packages a PlayerSelection for the selecting player along with a message index, snapshots of
 * both players' timers, and the card entities the selection refers to. For hidden prize
 * selections, unrevealed cards have their addresses overwritten with placeholder IDs and revealed
 * cards are added as copies. For every other selection, each referenced card is added as a copy,
 * or its parent card is copied when it has one. Unless it is offline, creating one advances the
 * selecting player's message counter.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MatchLogic
{
	[System.Serializable]
	public class PlayerSelectionInfo
	{
		[JsonProperty]
		public PlayerSelection playerSelection { get; private set; }
		[JsonProperty]
		public int messageIndex { get; private set; }
		[JsonProperty]
		public List<MatchEntity> cardEntities { get; private set; }
		[JsonProperty]
		public List<MatchBoard.AbilityBlocker> abilityBlockList { get; private set; } = new List<MatchBoard.AbilityBlocker>();

		[JsonProperty]
		public bool p1TimeIsActive { get; private set; }
		[JsonProperty]
		public float p1MatchTimeRemaining { get; private set; }
		[JsonProperty]
		public long p1MatchEndTime { get; private set; }
		[JsonProperty]
		public float p1OperationTimeRemaining { get; private set; }
		[JsonProperty]
		public long p1OperationEndTime { get; private set; }

		[JsonProperty]
		public bool p2TimeIsActive { get; private set; }
		[JsonProperty]
		public float p2MatchTimeRemaining { get; private set; }
		[JsonProperty]
		public long p2MatchEndTime { get; private set; }
		[JsonProperty]
		public float p2OperationTimeRemaining { get; private set; }
		[JsonProperty]
		public long p2OperationEndTime { get; private set; }

		[JsonConstructor]
		public PlayerSelectionInfo()
		{
			// Deserialization starts with no selection and an empty entity list. The main
			// constructor chains here, so cardEntities exists before it is filled.
			playerSelection = null;
			cardEntities = new List<MatchEntity>();
		}

		public PlayerSelectionInfo(PlayerSelection playerSelection, MatchOperation matchOperation, bool isOffline = false) : this()
		{
			this.playerSelection = playerSelection;
			
			if (isOffline)
			{
				messageIndex = 0; // show selection via coroutine if offline
			}
			else
			{
				// Uses and post-increments the selecting player's own counter, whereas
				// OpponentSelectionInfo uses the other player's counter.
				messageIndex = playerSelection.ForPlayer1() ? matchOperation.p1MessageIndex++ : matchOperation.p2MessageIndex++;
			}

			//timers
			p1TimeIsActive = matchOperation.p1TimeActive && matchOperation.p1UseMatchTimer;
			// The timer snapshot follows the same rules as OpponentSelectionInfo: match values are
			// replaced when the match timer is off, and the operation end tick is set only for a
			// positive remaining time.
			p1MatchTimeRemaining = matchOperation.p1UseMatchTimer
				? matchOperation.p1MatchTimeRemaining
				: MatchUtils.DEBUG_MAX_MATCH_TIME;
			p1MatchEndTime = matchOperation.p1UseMatchTimer
				? matchOperation.p1MatchEndTime
				: 0;
			p1OperationTimeRemaining = matchOperation.p1UseOperationTimer
				? matchOperation.p1OperationTimeRemaining
				: 0;
			p1OperationEndTime = p1OperationTimeRemaining > 0
				? matchOperation.GetFutureTicksFromAddedSeconds(p1OperationTimeRemaining)
				: 0;
			
			p2TimeIsActive = matchOperation.p2TimeActive && matchOperation.p2UseMatchTimer;
			p2MatchTimeRemaining = matchOperation.p2UseMatchTimer
				? matchOperation.p2MatchTimeRemaining
				: MatchUtils.DEBUG_MAX_MATCH_TIME;
			p2MatchEndTime = matchOperation.p2UseMatchTimer
				? matchOperation.p2MatchEndTime
				: 0;
			p2OperationTimeRemaining = matchOperation.p2UseOperationTimer
				? matchOperation.p2OperationTimeRemaining
				: 0;
			p2OperationEndTime = p2OperationTimeRemaining > 0
				? matchOperation.GetFutureTicksFromAddedSeconds(p2OperationTimeRemaining)
				: 0;

			
			// Override-focus IDs that resolve to cards are added as the board returns them, not
			// through CopyCard. Later additions check entityID first, so they never duplicate
			// these.
			foreach (string entityID in playerSelection.variableSelection.overrideCardFocus)
			{
				CardEntity entity = matchOperation.workingBoard.GetEntityByID(entityID) as CardEntity;
				if(entity != null)
					cardEntities.Add(entity);
			}
			
			//check for private cards
			EntitySelection entitySelection = playerSelection.variableSelection as EntitySelection;
			//We can't send client the amount of cards in the hidden prize pool. We only know an upper bound.
			if (entitySelection != null && entitySelection.IsHiddenPrizeSelection())
			{
				// The placeholder number is the card's index within its own group's valid options.
				// For example, a group whose second card is hidden writes PRIVATE1, and the first
				// hidden card of another group can also be PRIVATE0. The ID is captured before the
				// overwrite so the Find calls match the original entity ID, and ?. skips lists
				// where no address still carries that ID.
				var allOptions = entitySelection.allOptions;
				var allValidOptions = entitySelection.allValidOptions;
				//fill out our hidden prize pool with junk data. Some of the prize pool can be revealed if a certain order has been created
				foreach (var selectionGroup in entitySelection.selectionGroups)
				{
					var groupOptions = selectionGroup.validOptions;
					for (int i = 0; i < groupOptions.Count; i++)
					{
						string validOptionEntityID = groupOptions[i].entityID;
						var validOption = matchOperation.workingBoard.GetEntityByID(validOptionEntityID);
						if (validOption is CardEntity validOptionCardEntity)
						{
							if (!validOptionCardEntity.HasMetaData(MetaDataKey.CardIsRevealed))
							{
								var overrideID = $"PRIVATE{i}";
								groupOptions[i].cardAddress.OverwriteID(overrideID);
								allOptions.Find(ca => ca.entityID == validOptionEntityID)?.OverwriteID(overrideID);
								allValidOptions.Find(ca => ca.entityID == validOptionEntityID)?.OverwriteID(overrideID);
							}
							else
							{
								// A revealed card is added as a copy, at most once per entityID.
								if (cardEntities.FindIndex(x => x.entityID == validOptionCardEntity.entityID) < 0)
									cardEntities.Add(validOptionCardEntity.CopyCard(validOptionCardEntity.currentPos, validOptionCardEntity.currentPos));
							}
						}
					}
				}
			}
			else
			{
				//we skip checks for private cards when there's no entity selection. Actions can just make their own determination about what should be shown.
				foreach (string entityID in playerSelection.variableSelection.GetReferencedEntities())
				{
					MatchEntity entity = matchOperation.workingBoard.GetEntityByID(entityID);
					if (entity is CardEntity cardEntity)
					{
						// A card with a parent is represented by a copy of its parent rather than
						// of itself. The cast assumes that the parent ID resolves to a CardEntity,
						// and the entityID check keeps each card from being added twice.
						if(!string.IsNullOrEmpty(cardEntity.currentParentEntityID))
						{
							CardEntity parentEntity = (CardEntity) matchOperation.workingBoard.GetEntityByID(cardEntity.currentParentEntityID);
							if(cardEntities.FindIndex(x => x.entityID == parentEntity.entityID) < 0)
								cardEntities.Add(parentEntity.CopyCard(parentEntity.currentPos, parentEntity.currentPos));
						}
						else
						{
							if (cardEntities.FindIndex(x => x.entityID == cardEntity.entityID) < 0)
								cardEntities.Add(cardEntity.CopyCard(cardEntity.currentPos, cardEntity.currentPos));
						}
					}
				}
				
			}
		}

		public string Print()
		{
			// With no selection set, playerSelection?.Print() yields null, which concatenates as
			// empty text, so only the header and the message index are printed.
			return $"PlayerSelectionInfo:\n" +
			       $"MessageIndex:{messageIndex}\n" +
			       playerSelection?.Print();
		}
	}
}
