/*
 * Answers questions about the overall match state by reading both players' metadata on the working
 * board, or asks MatchUtils whether the game is active. The boolean is inverted when
 * conditionalResult is not TRUE, so NONE normally yields false but yields true when inverted. No
 * localization parameters are produced.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
	public class GameConditional : ConditionalVariable
	{
		public enum ConditionalType 
		{ 
			NONE,
			IsInSetup,
			IsGameActive,
			IsGameOver,
			IsGameTie,
		}

		[JsonProperty][DefaultValue(ConditionalType.IsGameActive)] public ConditionalType conditionalType;

		public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
		{
			bool evalTrue = false;
			switch (conditionalType)
			{
				case ConditionalType.NONE:
					break;
				case ConditionalType.IsInSetup:
					// Setup is still under way while either player's setup state is zero or below.
					evalTrue = stateInformation.matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerSetupState) <= 0 ||
					           stateInformation.matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerSetupState) <= 0;
					break;
				case ConditionalType.IsGameActive:
					evalTrue = MatchUtils.IsGameActive(stateInformation.matchOperation);
					break;
				case ConditionalType.IsGameOver:
					// The game counts as over once either player has a win-condition count above
					// zero.
					evalTrue = stateInformation.matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions) > 0 ||
					           stateInformation.matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions) > 0;
					break;
				case ConditionalType.IsGameTie:
					// A tie needs both counts to be non-zero and equal: 2 and 2 is a tie, while 2
					// and 0 is not.
					evalTrue = stateInformation.matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions) != 0 && 
						stateInformation.matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions) != 0 && 
						stateInformation.matchOperation.workingBoard.player1.GetMetaData<int>(MetaDataKey.PlayerWinConditions) ==
					           stateInformation.matchOperation.workingBoard.player2.GetMetaData<int>(MetaDataKey.PlayerWinConditions);
					break;
				default:
					// Thrown only for values outside the declared enum members.
					throw new System.ArgumentOutOfRangeException("conditionalType", "Unhandled Conditional of type: " + conditionalType.ToString());
			}
            
            // The inversion applies to every case, including NONE.
            if (conditionalResult == ConditionalResult.TRUE)
				return new ConditionalVariableValue(evalTrue ) ;
			else
				return new ConditionalVariableValue(!evalTrue);

		}

		public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
		{
			return new List<Tuple<string, string>>();
		}
    }
}
