/*
 * Plays rock-paper-scissors between two string choices and steers the current action by the
 * outcome. Both players' blocks on this sub-action type are checked first. Each loop pass reads
 * both moves and scores them from selfEntity's side. A win or loss then either inserts the
 * configured sub-actions or jumps to the first play case with that result, while a tie clears
 * selections and repeats. Every round, ties included, appends a UI trigger with the result and the
 * moves.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
	/// <summary>
	/// Maps an outcome to the sub-action index to jump to when outcomeType is GoToSubAction.
	/// </summary>
	[Serializable]
	public class PlayCase
	{
		[JsonProperty]
		public int jumpTo;

		[JsonProperty]
		[DefaultValue(RPSResult.Win)]
		public RPSResult result = RPSResult.Tie;
	}

	[Serializable]
	public class RockPaperScissors : SubAction
	{
		/// <summary>
		/// Moves are compared with these IDs. A player move that is none of them throws; an unknown
		/// opponent move leaves the round a tie.
		/// </summary>
		public const string ROCK_ID = "option_rock";
		public const string PAPER_ID = "option_paper";
		public const string SCISSORS_ID = "option_scissors";

		[JsonProperty]
		public StringVariableTotal playersChoice = new SingleStringTotal();

		[JsonProperty]
		public StringVariableTotal opponentsChoice = new SingleStringTotal();

		[JsonProperty]
		public List<int> subActionsToPerformOnWin = new List<int>();

		[JsonProperty]
		public List<int> subActionsToPerformOnLoss = new List<int>();

		[JsonProperty]
		[DefaultValue(RPSOutcomeType.GoToSubAction)]
		public RPSOutcomeType outcomeType;

		[JsonProperty]
		public List<PlayCase> playCases = new List<PlayCase>();

		// Client Message Templates
		[JsonProperty]
		public string drawLocID = "";

		public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
		{
			var subActionData = new SubActionDataObject{ SubActionType = GetSubActionType()};

			var player1SubActionBlocked = MatchUtils.IsSubActionBlocked(stateInformation.matchOperation.workingBoard.player1,
			                                                        subActionData, parentAction, false, stateInformation);

			var player2SubActionBlocked = MatchUtils.IsSubActionBlocked(stateInformation.matchOperation.workingBoard.player2,
			                                                        subActionData, parentAction, false, stateInformation);

			// If either player is blocked from this sub-action type, no game is played and false
			// is returned.
			if(player1SubActionBlocked || player2SubActionBlocked)
			{
				return false;
			}

			var result = RPSResult.Tie;
			// Loops until a round is won or lost; a tie records its round and reads the choices
			// again.
			while (result == RPSResult.Tie)
			{
				var playerMove = playersChoice.GetValue(selfEntity, stateInformation);
				// A pending choice ends the run with false, and the opponent's choice is requested
				// only once the player's is available.
				if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;

				var opponentMove = opponentsChoice.GetValue(selfEntity, stateInformation);

				if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput) return false;

				// Scored from playersChoice's side, so rock against scissors is a Win. Equal moves
				// leave result at Tie.
				if (playerMove.Equals(ROCK_ID))
				{
					if (opponentMove.Equals(PAPER_ID))
					{
						result = RPSResult.Loss;
					}
					if (opponentMove.Equals(SCISSORS_ID))
					{
						result = RPSResult.Win;
					}
				}
				else if (playerMove.Equals(PAPER_ID))
				{
					if (opponentMove.Equals(SCISSORS_ID))
					{
						result = RPSResult.Loss;
					}
					if (opponentMove.Equals(ROCK_ID))
					{
						result = RPSResult.Win;
					}
				}
				else if (playerMove.Equals(SCISSORS_ID))
				{
					if (opponentMove.Equals(ROCK_ID))
					{
						result = RPSResult.Loss;
					}
					if (opponentMove.Equals(PAPER_ID))
					{
						result = RPSResult.Win;
					}
				}
				else
				{
					throw new ArgumentOutOfRangeException(nameof(playerMove), "Unhandled player move of: " + playerMove);
				}

				// Setup modification
				CreateUITriggerModification uiTriggerMod = null;
				// Read for each round from the operation's current action, which is also the
				// action the outcome inserts into or jumps within.
				var actionProcZId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
				var subActionProvZId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

				switch (result)
				{
					case RPSResult.Win:{
						if(outcomeType == RPSOutcomeType.InsertActions){
							stateInformation.matchOperation.GetCurrentAction().InsertSubActionsByIndex(subActionsToPerformOnWin, parentAction, "",
									stateInformation.matchOperation.workingBoard);
						}else if(outcomeType == RPSOutcomeType.GoToSubAction){
							// Only the first play case with a Win result is used; with none, the
							// process index is left unchanged.
							foreach(var playCase in playCases){
								if(playCase.result == RPSResult.Win){
									stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(playCase.jumpTo, adjustUsingSubActionOffset: true);
									break;
								}
							}
						}
						break;}

					case RPSResult.Loss:{
						if(outcomeType == RPSOutcomeType.InsertActions){
							stateInformation.matchOperation.GetCurrentAction().InsertSubActionsByIndex(subActionsToPerformOnLoss, parentAction, "",
									stateInformation.matchOperation.workingBoard);
						}else if(outcomeType == RPSOutcomeType.GoToSubAction){
							foreach(var playCase in playCases){
								if(playCase.result == RPSResult.Loss){
									stateInformation.matchOperation.GetCurrentAction().SetCurrentProcessIndex(playCase.jumpTo, adjustUsingSubActionOffset: true);
									break;
								}
							}
						}
						break;}

					case RPSResult.Tie:
						// Clears the operation's recorded selections before the next pass reads
						// the choices again.
						stateInformation.matchOperation.ClearSelections();
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(result), "Unhandled result of type: " + result);
				}

				// The code treats playersChoice as selfEntity's side, so this string is always
				// ordered player-1 move, then player-2 move.
				var moveString = selfEntity.isPlayer1 ? playerMove + "/" + opponentMove : opponentMove + "/" + playerMove;
				var rpsResult = RPSPlayerResult.Draw;

				if (result != RPSResult.Tie)
				{
					// Converts the self-relative result to an absolute one: for example, a Win
					// when selfEntity is player 2 becomes Player2_Win.
					rpsResult = selfEntity.isPlayer1
					        ? (result == RPSResult.Win ? RPSPlayerResult.Player1_Win : RPSPlayerResult.Player2_Win)
					        : (result == RPSResult.Win ? RPSPlayerResult.Player2_Win : RPSPlayerResult.Player1_Win);
				}
				// After performing actions, create a ui trigger for display on the client
				uiTriggerMod = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos,
				                                               actionProcZId, subActionProvZId, true, true, ClientTrigger.RockPaperScissorsResult, (int) rpsResult, moveString);

				stateInformation.matchOperation.AddModification(uiTriggerMod);
			}

			// Only reached after a round that was not a tie, so true means an outcome was applied.
			return true;
		}

		internal override List<Tuple<string, string>> GetLocParams()
		{
			return new List<Tuple<string, string>>();
		}

		public override SubActionType GetSubActionType()
		{
			return SubActionType.RockPaperScissors;
		}
	}
}
