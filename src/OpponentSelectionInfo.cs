/*
 * Builds the message that describes a pending selection from the other player's side. It copies
 * identifiers and settings from a PlayerSelection, takes a snapshot of both players' match and
 * operation timers from the MatchOperation, and lists the board positions of the entities that can
 * be chosen. Unless it is offline, the constructor draws its message index from the opposite
 * player's counter, so creating one advances that counter. The parameterless constructor exists
 * for Newtonsoft.Json deserialization.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
	[System.Serializable]
	public class OpponentSelectionInfo
	{
		[JsonProperty]
		public int messageIndex { get; private set; }
		[JsonProperty]
		public readonly string selectionID = "";
		[JsonProperty]
		public readonly string operationID = "";
		[JsonProperty]
		public readonly string matchID = "";
		[JsonProperty]
		public readonly string selectingPlayerID = "";
		[JsonProperty]
		public VariableSelectionSettings variableSelectionSettings;
		[JsonProperty]
		readonly public string originCardEntityID = "";
		[JsonProperty]
		public readonly string originActionRefID = "";
		[JsonProperty]
		[DefaultValue(VariableSelectionSettings.SelectionMethod.Default)]
		public VariableSelectionSettings.SelectionMethod selectionMethod;
		[JsonProperty]
		public List<System.Tuple<string, string>> locParams = new List<System.Tuple<string, string>>();
		/// <summary>
		/// Holds the distinct positions of the choosable entities. It is filled only for entity and
		/// reparent selections; every other selection type leaves it empty.
		/// </summary>
		[JsonProperty]
		public readonly List<BoardPos> allValidBoardPos = new List<BoardPos>();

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
		public OpponentSelectionInfo()
		{
		}

		/// <summary>
		/// Reports false when variableSelectionSettings is null.
		/// </summary>
		[JsonIgnore]
		public bool KeepOpenThroughFlaggedInterrupts => variableSelectionSettings?.keepOpenThroughFlaggedInterrupts ?? false;

		public OpponentSelectionInfo(PlayerSelection playerSelection, MatchOperation matchOperation, bool isOffline = false)
		{
			if (isOffline)
			{
				messageIndex = 0; // show selection via coroutine if offline
			}
			else
			{
				// Post-increment: the message takes the counter's current value and the counter
				// moves on, so a p2MessageIndex of 4 gives index 4 and leaves 5. A player 1
				// selection draws from player 2's counter, which is the reverse of
				// PlayerSelectionInfo.
				messageIndex = playerSelection.ForPlayer1() ? matchOperation.p2MessageIndex++ : matchOperation.p1MessageIndex++;
			}
			
			selectionID = playerSelection.selectionID;
			operationID = playerSelection.operationID;
			matchID = playerSelection.matchID;
			selectingPlayerID = playerSelection.selectingPlayerID;
			originCardEntityID = playerSelection.originCardEntityID;
			originActionRefID = playerSelection.originActionRefID;
			variableSelectionSettings = playerSelection.variableSelection.variableSelectionSettings;
			selectionMethod = playerSelection.variableSelection.selectionMethod;
			// When the match timer is off, time counts as inactive, the remaining time becomes
			// MatchUtils.DEBUG_MAX_MATCH_TIME and the end time is 0. When the operation timer is
			// off, its remaining time is 0.
			p1TimeIsActive = matchOperation.p1TimeActive && matchOperation.p1UseMatchTimer;
			p1MatchTimeRemaining = matchOperation.p1UseMatchTimer
				? matchOperation.p1MatchTimeRemaining
				: MatchUtils.DEBUG_MAX_MATCH_TIME;
			p1MatchEndTime = matchOperation.p1UseMatchTimer
				? matchOperation.p1MatchEndTime
				: 0;
			p1OperationTimeRemaining = matchOperation.p1UseOperationTimer
				? matchOperation.p1OperationTimeRemaining
				: 0;
			// An end tick is computed only for a positive remaining time, so a disabled or
			// exhausted operation timer gives an end time of 0.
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
			
			// Each option's entity ID is resolved on the working board, and IDs that no longer
			// resolve are skipped.
			EntitySelection entitySelection = playerSelection.variableSelection as EntitySelection;
			if (entitySelection != null)
			{
				foreach (CardAddress cardAddress in entitySelection.allOptions)
				{
					MatchEntity entity = matchOperation.workingBoard.GetEntityByID(cardAddress.entityID);
					if (entity != null)
					{
						// Cards report currentGamePos instead of currentPos; other entities keep
						// currentPos. The Contains check skips a position that is already listed.
						BoardPos pos = entity.currentPos;
						CardEntity cardEntity = entity as CardEntity;
						if (cardEntity != null)
						{
							pos = cardEntity.currentGamePos;
						}
						if(!allValidBoardPos.Contains(pos))
						{
							allValidBoardPos.Add(pos);
						}
					}
				}
			}
			else
			{
				ReparentSelection reparentSelection = playerSelection.variableSelection as ReparentSelection;
				if (reparentSelection != null)
				{
					foreach (ReparentOption cardAddress in reparentSelection.reparentOptions)
					{
						MatchEntity entity = matchOperation.workingBoard.GetEntityByID(cardAddress.entityID);
						if (entity != null)
						{
							// Reparent options use currentPos even for cards.
							if (!allValidBoardPos.Contains(entity.currentPos))
							{
								allValidBoardPos.Add(entity.currentPos);
							}
						}
					}
				}
			}   
		}
		
		public string Print()
		{
			// Needs variableSelectionSettings to be non-null, because its members are read without
			// a null check.
			return $"OpponentSelection:\nOperationID:{operationID}\n" +
			       $"MessageIndex:{messageIndex}\n" +
			       $"MatchID:{matchID}\n" +
			       $"SelectionID:{selectionID}\n" +
			       $"SelectionReference:{variableSelectionSettings.selectionID}\n" +
			       $"SelectingPlayerID:{selectingPlayerID}\n" +
			       $"SelectionType:{variableSelectionSettings.selectionMethod.ToString()}";
		}
	}
}
