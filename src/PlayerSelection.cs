/*
 * Represents one choice that a player must make during a match operation. It wraps a
 * VariableSelection together with the operation, match and selection IDs, the selecting player's
 * ID, the origin card's position, and that player's operation timer at creation. Validation and
 * timeout defaults are delegated to the wrapped VariableSelection. isComplete only becomes true
 * through MarkComplete, which the timeout path also calls. Copies are made by a JSON round trip,
 * so state that must survive copying has to be serialized.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
	[Serializable]
	public class PlayerSelection
	{
		[JsonProperty]
		internal readonly int subActionIndex;
		/// <summary>
		/// This field and originCardBoardPos keep their default values when the origin entity does
		/// not resolve to a CardEntity.
		/// </summary>
		[JsonProperty]
		public readonly int originCardPositionIndex;
		[JsonProperty]
		public readonly BoardPos originCardBoardPos;
		[JsonProperty]
		internal string actionProcessID = "";
		[JsonProperty]
		public string selectionID = "";
		[JsonProperty]
		public readonly string operationID = "";
		[JsonProperty]
		public readonly string matchID = "";
		[JsonProperty]
		public readonly string selectingPlayerID = "";
		[JsonProperty]
		public bool isComplete { get; private set; }
		[JsonProperty]
		public VariableSelection variableSelection;
		[JsonProperty]
		readonly public string originCardEntityID = "";
		[JsonProperty]
		public readonly string originActionRefID = "";
		[JsonProperty]
		public float selectionTime;
		
		[JsonConstructor]
		internal PlayerSelection()
		{
		}

		/// <summary>
		/// Requires variableSelection and its settings to be non-null. The selectionID is reused
		/// from the operation only when the settings flag keepOpenThroughFlaggedInterrupts and the
		/// operation's stored ID is non-empty; otherwise a new GUID string is used.
		/// </summary>
		internal PlayerSelection(string actionProcessID, int subActionIndex, VariableSelection variableSelection, string originCardEntityID, string originActionRefID, MatchOperation operation) : this()
		{
			operationID = operation.operationID;
			matchID = operation.matchID;
			//keep ID open if opening a new interrupt of the same keepOpen flagged selection type. Needed for complete matchinput overhauls
			if (variableSelection.variableSelectionSettings.keepOpenThroughFlaggedInterrupts && !string.IsNullOrEmpty(operation.keepOpenThroughFlaggedInterruptsSelectionID))
			    selectionID = operation.keepOpenThroughFlaggedInterruptsSelectionID;
			else
			    selectionID = Guid.NewGuid().ToString();

			selectingPlayerID = variableSelection.forPlayer1
				? operation.workingBoard.player1.ownerPlayerId
				: operation.workingBoard.player2.ownerPlayerId;

			this.actionProcessID = actionProcessID;
			this.subActionIndex = subActionIndex;
			this.variableSelection = variableSelection;
			this.originCardEntityID = originCardEntityID;
			this.originActionRefID = originActionRefID;
			// Records the selecting player's operation timer as it stands at creation.
			selectionTime = operation.GetOperationTimer(variableSelection.forPlayer1);
			CardEntity cardEntity = operation.workingBoard.GetEntityByID(originCardEntityID) as CardEntity;
			if (cardEntity != null)
			{
				originCardBoardPos = cardEntity.currentGamePos;
				originCardPositionIndex = MatchUtils.GetCardIndexAtPosition(cardEntity, operation);
			}
		}

		[JsonIgnore]
		public bool KeepOpenThroughFlaggedInterrupts => variableSelection?.variableSelectionSettings?.keepOpenThroughFlaggedInterrupts ?? false;

		public bool ForPlayer1()
		{
			return variableSelection.forPlayer1;
		}

		public bool ForPlayer2()
		{
			return !ForPlayer1();
		}

		public bool ValidateSelection()
		{
			return variableSelection.Validate();
		}		

		/// <summary>
		/// The selection first applies its own timeout default (ActionSelection takes index 0) and
		/// is then marked complete without calling Validate.
		/// </summary>
		public void HandleTimeOutAutoSelection()
		{
			variableSelection.TimeOutAutoSelection();
			MarkComplete();
		}

		public void MarkComplete()
		{
			isComplete = true;
		}

		public string Print()
		{
			return
			    $"PlayerSelection:\nOperationID:{operationID}\nMatchID:{matchID}\nSelectionID:{selectionID}\nSelectionReference:{variableSelection.variableSelectionSettings.selectionID}\nSelectingPlayerID:{selectingPlayerID}\nSelectionType:{variableSelection.variableSelectionSettings.selectionMethod.ToString()}";
		}

		public string PrintJson()
		{
			return JsonConvert.SerializeObject(this, SerializeResolver.replayAuto);
		}

		public PlayerSelection CopySelection()
		{
			// Deep copy: serializes with SerializeResolver.settings and reads back with
			// DeserializeResolver.settings through the internal JsonConstructor. Members that are
			// not serialized do not carry over.
			return JsonConvert.DeserializeObject<PlayerSelection>(JsonConvert.SerializeObject(this, SerializeResolver.settings), DeserializeResolver.settings);
		}
		
		public void MatchInputUpdateSimulation(MatchOperation operation, StateInformation stateInformation,
			ref List<ActionModification> actionModifications)
		{
			// The selection adds its modifications to the shared list first. ActionQueuer then
			// queues the actions that this list triggers onto pendingActionQueue, so the order of
			// these two calls matters.
			variableSelection.MatchInputUpdateSimulation(operation, stateInformation, ref actionModifications);
			operation.ActionQueuer.QueueActionsTriggeredByModifications(actionModifications, operation.pendingActionQueue);
		}
	}
}
