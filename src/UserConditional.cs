/*
 * Evaluates one yes-or-no fact about a player chosen by the player subset: setup state, turn, GX
 * and VStar power use, winning, blocked input, time left, mulligan choice, or whether a grouping's
 * entities belong to that player. EvaluateConditionalVariable picks player 1 or 2 through
 * EntityLocation.ShouldUseP1, reads player or board metadata or the match operation's timers, and
 * negates the answer when conditionalResult is FALSE. It needs
 * stateInformation.matchOperation.workingBoard set before the switch runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{

    public class UserConditional : ConditionalVariable
    {
        /// <summary>
        /// Values are explicit and not in declaration order; IsWinner is 5 and InputBlocked is 6,
        /// though both are listed after UsedVStarPower 7 and CanUseVStarPower 8.
        /// </summary>
        public enum ConditionalType
        {
            NONE = 0,
            IsSetup = 1,
            IsTurn = 2,
            UsedGX = 3,
            CanUseGX = 4,
            UsedVStarPower = 7,
            CanUseVStarPower = 8,
            IsWinner = 5,
            InputBlocked = 6,
            IsPlayer = 9, //  This was previously added to Opposite, but due to how the EntityFilter for ConditionalEntityCategory works it couldn't have an PlayerSubset of 'Opposite'
            HasMatchTimeRemaining = 10,
            ChoseToMulligan = 11
        }

        #region Properties

        [JsonProperty]
        [DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset player;

        [JsonProperty]
        [DefaultValue(ConditionalType.IsTurn)]
        public ConditionalType conditionalType;

        [JsonProperty]
        public EntityGrouping entityGrouping = new EntityGrouping();

        #endregion

        /// <summary>
        /// Evaluates this ConditionalVariable based on whether the specified player targeted by this conditional is in Game Setup state
        /// </summary>
        /// <returns></returns>
        public override ConditionalVariableValue EvaluateConditionalVariable(MatchEntity selfEntity, StateInformation stateInformation)
        {
            var currentPlayerIsP1 = EntityLocation.ShouldUseP1(selfEntity, stateInformation, player);
            
            MatchBoard workingBoard = stateInformation.matchOperation.workingBoard;
            PlayerEntity playerForConditional = currentPlayerIsP1 ? workingBoard.player1 : workingBoard.player2;
            // The opponent is simply the other board player; only IsWinner reads it.
            PlayerEntity opponentForConditional = !currentPlayerIsP1 ? workingBoard.player1 : workingBoard.player2;
            bool value = false;
            switch (conditionalType)
                {
                    case ConditionalType.IsSetup:
                    {
                        int setupState = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerSetupState);
                        // Any positive setup state counts as setup; 0 or a negative value does
                        // not.
                        value = setupState > 0;
                    }
                        break;
                    case ConditionalType.IsTurn:
                    {
                        int gameCurrentPlayer = workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer);
                        // GameCurrentPlayer is compared with 1 or 2; for example, if it holds 2
                        // and the subset resolves to player 2, the result is true.
                        value = gameCurrentPlayer == (currentPlayerIsP1?1:2);
                    }
                        break;
                    case ConditionalType.UsedGX:
                    {
                        int gxValue = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerUsedGx);
                        value = gxValue > 0;
                    }
                        break;
                    case ConditionalType.CanUseGX:
                    {
                        int gxValue = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerUsedGx);
                        // CanUseGX is the exact complement of UsedGX only for values 0 and above,
                        // since a negative counter makes both false. The VStar pair below works
                        // the same way.
                        value = gxValue == 0;
                    }
                        break;
                    case ConditionalType.UsedVStarPower:
                    {
                        int vStarValue = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerUsedVStarPower);
                        value = vStarValue > 0;
                    }
                        break;
                    case ConditionalType.CanUseVStarPower:
                    {
                        int vStarValue = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerUsedVStarPower);
                        value = vStarValue == 0;
                    }
                        break;
                    case ConditionalType.IsWinner:
                    {
                        int targetValue = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerWinConditions);
                        int opponentValue = opponentForConditional.GetMetaData<int>(MetaDataKey.PlayerWinConditions);

                        // Strictly greater: with 3 against 3, IsWinner is false for both players.
                        value = targetValue > opponentValue;
                    }
                        break;
                    
                    case ConditionalType.InputBlocked:
                    {
                        // The resolved side, not the player entity, is passed to the state lookup.
                        value = stateInformation.PlayerInputIsBlocked(currentPlayerIsP1);
                    }
                        break;
                    case ConditionalType.IsPlayer:
                    {
                        List<MatchEntity> entities = entityGrouping.GetEntities(selfEntity, stateInformation);

                        // An empty grouping returns false directly and skips the inversion below,
                        // so the result stays false even when conditionalResult is FALSE.
                        if (entities.Count == 0)
                        {
                            return new ConditionalVariableValue(false);
                        }

                        value = MatchUtils.IsPlayerMatch(player, entities, selfEntity, stateInformation);
                    }
                        break;

                    case ConditionalType.HasMatchTimeRemaining:
                    {
                        // Which timer is read follows the chosen player's own isPlayer1 flag
                        // rather than currentPlayerIsP1.
                        value = playerForConditional.isPlayer1
                            ? stateInformation.matchOperation.p1MatchTimeRemaining > 0
                            : stateInformation.matchOperation.p2MatchTimeRemaining > 0;
                    }
                        break;
                    case ConditionalType.ChoseToMulligan:
                    {
                        var mulliganValue = playerForConditional.GetMetaData<int>(MetaDataKey.PlayerMulliganChoice);
                        value = mulliganValue > 0;
                    }
                        break;
                    // NONE leaves value false, which becomes true under a FALSE conditionalResult.
                    case ConditionalType.NONE:
                        break;
                    // Any number outside the enum, such as one read from stored data, throws
                    // instead of returning a value.
                    default:
                        throw new ArgumentOutOfRangeException(nameof(conditionalType), $"Unhandled Conditional of type: {conditionalType}");
                }

            if (conditionalResult == ConditionalResult.TRUE)
            {
                return new ConditionalVariableValue(value);
            }

            return new ConditionalVariableValue(!value);
        }

        /// <summary>
        /// Like the other conditionals here, returns an empty parameter list.
        /// </summary>
        public override List<Tuple<string, string>> GetLocParams(string filteredObjectName)
        {
            return new List<Tuple<string, string>>();
        }
    }
}
