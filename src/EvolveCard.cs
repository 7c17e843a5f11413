/*
 * Evolves or devolves a card, choosing the path by the devolve flag. Evolving resolves the
 * evolution cards, optionally shuffles their location when there are none, and moves them to their
 * owner's visible pending area while the target choice waits for input. Once targets are known, it
 * replaces the first target with the first evolution card and records an EvolveModification.
 * Devolving resolves the target, stops on a blocking effect or a movement block, and picks which
 * card to revert to. It then records evolve and move modifications, swaps the cards, sends the
 * removed cards to the container given by moveToPos and raises an AfterDevolvingDaldedorImmediate
 * event. Both paths return false whenever input is pending or nothing changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public class EvolveCard : SubAction
    {
        /// <summary>
        /// Cards to evolve into; when devolving, this is the fallback source of the card to revert
        /// to if devolveAmount does not pick an attached card.
        /// </summary>
        [JsonProperty] public EntityGrouping evolution = new EntityGrouping();
        /// <summary>
        /// Card to evolve onto or devolve; only the first resolved entity is used.
        /// </summary>
        [JsonProperty] public EntityGrouping target = new EntityGrouping();
        /// <summary>
        /// Enables shuffling of the source location after evolving, or of the destination container
        /// after devolving.
        /// </summary>
        [JsonProperty] public bool shuffleFromLocation = false;
        [JsonProperty] public bool devolve = false;
        /// <summary>
        /// How many attached cards to step back; a null total counts as 0, which falls back to the
        /// evolution grouping.
        /// </summary>
        [JsonProperty] public NumberVariableTotal devolveAmount = new NumberVariableTotal();
        /// <summary>
        /// Destination for devolved cards, mapped to a concrete board position by
        /// GetPlayerBoardPos.
        /// </summary>
        [JsonProperty][DefaultValue(EntityPosition.Bench)] public EntityPosition moveToPos;
        /// <summary>
        /// Runs the triggered actions raised by the after-devolve event.
        /// </summary>
        private ActionInterrupter _actionInterrupter = new ActionInterrupter();

        [JsonConstructor]
        public EvolveCard() {}

        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            if (devolve == false)
            {
                return EvolveDaldedor(parentAction, selfEntity, stateInformation);
            }

            return DevolveDaldedor(parentAction, selfEntity, stateInformation);

        }

        private bool EvolveDaldedor(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // These IDs are shared by every modification this path adds.
            var currentActionProcessId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var currentSubActionProcessId =
                stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            var evolutions = evolution.GetEntities(selfEntity, stateInformation);

            // Resolving the grouping can put the operation into WaitingForInput; returning false
            // here changes nothing until the choice is made.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }

            if (evolutions.Count == 0)
            {
                // With no evolution cards, only the first configured location is shuffled, and a
                // modification is added only when ShuffleCardsAtBoardPos reports true.
                if (shuffleFromLocation && evolution.entityLocations.Count > 0)
                {
                    var entityBoardPos = evolution.entityLocations[0].GetBoardPos(selfEntity, stateInformation);
                    if (MatchUtils.ShuffleCardsAtBoardPos(entityBoardPos, stateInformation))
                    {
                        ActionModification shuffleCardsModification = new ShuffleCardsModification(entityBoardPos, parentAction, selfEntity, currentActionProcessId, currentSubActionProcessId);
                        stateInformation.matchOperation.AddModification(shuffleCardsModification);
                    }
                }
                return false;   
            }

            BoardPos selectedPendingBoardPos;

            // The position remembered for later shuffles is the first configured location, or else
            // the current position of the first evolution card.
            if (evolution.entityLocations.Count > 0)
            {
                selectedPendingBoardPos = evolution.entityLocations[0].GetBoardPos(selfEntity, stateInformation);
            }
            else
            {
                selectedPendingBoardPos = evolutions[0].currentPos;
            }
            
            var targets = target.GetEntities(selfEntity, stateInformation);

            // If the target choice is pending, each evolution card is moved to its owner's visible
            // pending area and the move is recorded with visibility set from that owner. It
            // returns false so that the step runs again after input.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                List<ActionResolutionInfluencingFactorBase> actionResolutionInfluencingFactorBases = new List<ActionResolutionInfluencingFactorBase>();
                MoveCardsModification moveCardsModification = new MoveCardsModification(parentAction, selfEntity,
                    stateInformation.actionOriginPos, currentActionProcessId, currentSubActionProcessId);
                foreach (var evolutionEntity in evolutions)
                {
                    if (evolutionEntity is CardEntity evolutionCardEntity)
                    {
                        BoardPos moveToPosition = evolutionCardEntity.isPlayer1 ? BoardPos.Player1VisiblePending : BoardPos.Player2VisiblePending;
                        var movedCards = stateInformation.matchOperation.workingBoard.MoveEntity(
                            evolutionCardEntity, moveToPosition, stateInformation,
                            actionResolutionInfluencingFactorBases, false);
                        foreach (var movedCard in movedCards)
                        {
                            // Every moved card is added with the same two zero arguments.
                            moveCardsModification.AddMoveCard(movedCard, stateInformation, 0, 0);
                        }

                        moveCardsModification.WhoViews(!evolutionCardEntity.isPlayer1, evolutionCardEntity.isPlayer1);   
                    }
                }
                moveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(actionResolutionInfluencingFactorBases);
                stateInformation.matchOperation.AddModification(moveCardsModification);
                return false;
            }
            // Targets on which EvolveCard is blocked are removed; if none remain, only the
            // partial-selection shuffle can happen.
            MatchUtils.RemoveBlockedSubActionEntities(targets, SubActionType.EvolveCard, selfEntity, parentAction ,false, stateInformation);
            if (targets.Count == 0)
            {
                if (shuffleFromLocation && evolution.WasAPartialSelection(stateInformation))
                {
                    if (MatchUtils.ShuffleCardsAtBoardPos(selectedPendingBoardPos, stateInformation))
                    {
                        ActionModification shuffleCardsModification = new ShuffleCardsModification(selectedPendingBoardPos, parentAction, selfEntity, currentActionProcessId, currentSubActionProcessId);
                        stateInformation.matchOperation.AddModification(shuffleCardsModification);
                    }    
                }
               
                return false;
            }

            // Only the first target and the first evolution card take part, even when more were
            // resolved.
            CardEntity targetCard = targets[0] as CardEntity;
            CardEntity evoCard = evolutions[0] as CardEntity;
            // A target already out of play is left unchanged.
            if (MatchUtils.IsOutOfPlay(targetCard.currentGamePos))
            {
                return false;  // if the target card is not in consideration anymore don't evolve it.
            }
            // The evolution card's index is read before ReplaceEntity moves it, so the
            // modification can refer to where it came from.
            int orignalTargetCardIndexInPosition = MatchUtils.GetCardIndexAtPosition(evoCard, stateInformation.matchOperation);
            // The board replacement happens first, then the evolution card takes the target
            // through its own EvolveDaldedor.
            stateInformation.matchOperation.workingBoard.ReplaceEntity(targetCard,evoCard, stateInformation);
            evoCard.EvolveDaldedor(targetCard, stateInformation);

            EvolveModification actionResultModification = new EvolveModification(parentAction , selfEntity, currentActionProcessId, currentSubActionProcessId);
            actionResultModification.AddEvolvedCard(evoCard,  orignalTargetCardIndexInPosition,targetCard, stateInformation);

            stateInformation.matchOperation.AddModification(actionResultModification);

            // After a successful evolve, the pending location is shuffled only if the evolution
            // selection was partial.
            if (shuffleFromLocation && evolution.WasAPartialSelection(stateInformation))
            {
                if (MatchUtils.ShuffleCardsAtBoardPos(selectedPendingBoardPos, stateInformation))
                {
                    ActionModification shuffleCardsModification = new ShuffleCardsModification(selectedPendingBoardPos, parentAction, selfEntity, currentActionProcessId, currentSubActionProcessId);
                    stateInformation.matchOperation.AddModification(shuffleCardsModification);
                }    
            }
            return true;
        }
        
        private bool DevolveDaldedor(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // The target is resolved first; pending input or an empty result returns false with no
            // changes.
            var targets = this.target.GetEntities(selfEntity, stateInformation);
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }
            if (targets.Count == 0)
            {
                return false;
            }

            var currentActionProcessId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var currentSubActionProcessId =
                stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();
            // A blocked devolve on the first target adds a special-effect UI trigger for that
            // entity and stops.
            if (MatchUtils.IsSubActionBlocked(targets[0], new SubActionDataObject(){SubActionType = GetSubActionType()}, parentAction , false, stateInformation))
            {
                //show vfx
                CreateUITriggerModification createUITriggerModification = new CreateUITriggerModification(
                    parentAction, selfEntity, stateInformation.actionOriginPos, currentActionProcessId, currentSubActionProcessId,
                    true, true, ClientTrigger.ActionEffect, (int)ActionVFX.EffectSpecial, targets[0].entityID);
                stateInformation.matchOperation.AddModification(createUITriggerModification);
                return false;
            }
            int devolveAmountValue = devolveAmount?.GetValue(selfEntity, stateInformation) ?? 0;
            // Evaluating devolveAmount may itself ask for input.
            if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
            {
                return false;
            }
            
            if (!(targets[0] is CardEntity target))
            {
                return false;
            }

            //check for ModifyMovement effect with blocked space
            foreach (var statusEffect in
                     stateInformation.matchOperation.workingBoard.GetActiveStatusEffectsByType(
                         typeof(ModifyMovement), target, stateInformation))
            {
                // Any affecting BlockMovement effect whose blocked positions include moveToPos
                // prevents the devolve, with the same UI trigger as a blocked sub-action.
                if (statusEffect.statusEffect is ModifyMovement modifyMovement && modifyMovement.IsTargetAffected(target, stateInformation))
                {
                    if (modifyMovement.effectTag == ModifyMovement.EffectTag.BlockMovement)
                    {
                        if (modifyMovement.blockedPositions.Contains(moveToPos))
                        {
                            var createUITriggerModification = new CreateUITriggerModification(parentAction, selfEntity, stateInformation.actionOriginPos, currentActionProcessId, currentSubActionProcessId,
                                true,true, ClientTrigger.ActionEffect, (int)ActionVFX.EffectSpecial,targets[0].entityID);
                            stateInformation.matchOperation.AddModification(createUITriggerModification);
                            return false;   // player can't move it. 
                        }
                    }
                }
            }
            
            CardEntity devolveTarget = null;
            int numberOfAttachedDaldedor = target.attachedDaldedor.Count;
            // The amount is clamped to the attached count. For example, with attached [A, B, C]
            // and an amount of 5, the amount becomes 3 and picks C. An amount of 1 picks A.
            if (devolveAmountValue > 0 && numberOfAttachedDaldedor > 0)
            {
                if (devolveAmountValue > numberOfAttachedDaldedor)
                {
                    devolveAmountValue = numberOfAttachedDaldedor;
                }

                devolveTarget = target.attachedDaldedor[devolveAmountValue - 1];   //  attached daldedor order is newest to oldest
            }
            else
            {
                // With an amount of 0 or less, or with no attached cards, the card to revert to
                // comes from the evolution grouping instead.
                var evolved = evolution.GetEntities(selfEntity, stateInformation);
                if (stateInformation.matchOperation.status == OperationStatus.WaitingForInput)
                {
                    return false;
                }
                if (evolved.Count == 0)
                {
                    return false;
                }

                devolveTarget = evolved[0] as CardEntity;
            }

            if (devolveTarget == null)
            {
                return false;
            }
            // Index is taken before DevolveDaldedor and the swap change positions.
            var orignalTargetCardIndexAtPosition = MatchUtils.GetCardIndexAtPosition(devolveTarget, stateInformation.matchOperation);

            // target.DevolveDaldedor returns the cards taken off; a null or empty result returns
            // false before any modification is added.
            var devolvedDaldedor = target.DevolveDaldedor(devolveTarget, stateInformation);
            if (devolvedDaldedor == null || devolvedDaldedor.Count ==0)
            {
                return false;
            }

            EvolveModification actionResultModification = new EvolveModification(parentAction , selfEntity, currentActionProcessId, currentSubActionProcessId);
            // The evolve modification is marked as a devolve and lists the removed cards; it is
            // queued before the swap and the moves.
            actionResultModification.AddEvolvedCard(devolveTarget,orignalTargetCardIndexAtPosition, target,stateInformation, true, new ReadOnlyCollection<CardEntity>(devolvedDaldedor));
            stateInformation.matchOperation.AddModification(actionResultModification);
            var influencingFactors = new List<ActionResolutionInfluencingFactorBase>();
            // The swap puts devolveTarget in the target's place on the board.
            stateInformation.matchOperation.workingBoard.SwapEntity(
                false, 0, target, 0, devolveTarget, stateInformation,
                influencingFactors);

            MoveCardsModification moveCardsModification = new MoveCardsModification(parentAction, selfEntity,
                stateInformation.actionOriginPos, currentActionProcessId, currentSubActionProcessId);
            moveCardsModification.WhoViews(!devolveTarget.isPlayer1, devolveTarget.isPlayer1);
            // The destination belongs to the devolved card's owner, as given by target.isPlayer1.
            var moveToContainerPosition = GetPlayerBoardPos(target.isPlayer1);
            int i = 0;
            foreach (var devolvedCard in devolvedDaldedor)
            {
                // DeckBottom maps to the deck container, and this flag asks MoveEntity to place
                // the cards at the bottom.
                bool isDeckBottom = moveToPos == EntityPosition.DeckBottom;
                var movedCards = stateInformation.matchOperation.workingBoard.MoveEntity(
                    devolvedCard, moveToContainerPosition, stateInformation,
                    influencingFactors, isDeckBottom,false);
                
                foreach (var movedCard in movedCards)
                {
                    // i counts across all moved cards from every devolved card; two devolved cards
                    // moving one card each get 0 and 1.
                    moveCardsModification.AddMoveCard(movedCard, stateInformation, 0, i);    
                    i++;
                }
            }

            moveCardsModification.ActionResolutionInfluencingFactorCollection.AddInfluencingStatusEffects(influencingFactors);
            stateInformation.matchOperation.AddModification(moveCardsModification);
            // Actions triggered by the after-devolve event are processed here, with devolveTarget
            // as the event entity, after both modifications are queued.
            _actionInterrupter.ProcessInterruptingTriggeredActionsTriggeredByEvent(
                new MatchEvent(MatchEventType.AfterDevolvingDaldedorImmediate, devolveTarget,
                    stateInformation.matchOperation.operationPlayer, null, BoardPos.NONE,
                    string.Empty), stateInformation.matchOperation);
            // The destination container is shuffled only when the flag is set and the shuffle
            // reports true.
            if (shuffleFromLocation && MatchUtils.ShuffleCardsAtBoardPos(moveToContainerPosition, stateInformation))
            {
                ActionModification shuffleCardsModification = new ShuffleCardsModification(
                    moveToContainerPosition, parentAction, selfEntity, currentActionProcessId,
                    currentSubActionProcessId);
                stateInformation.matchOperation.AddModification(shuffleCardsModification);
            }

            return true;
        }

        /// <summary>
        /// Maps moveToPos to the given player's board position; Stadium is shared by both players.
        /// </summary>
        private BoardPos GetPlayerBoardPos(bool isPlayer1)
        {
            switch (moveToPos)
            {
                case EntityPosition.Deck:
                    return isPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                case EntityPosition.Hand:
                    return isPlayer1 ? BoardPos.Player1Hand : BoardPos.Player2Hand;
                case EntityPosition.Discard:
                    return isPlayer1 ? BoardPos.Player1Discard : BoardPos.Player2Discard;
                case EntityPosition.LostZone:
                    return isPlayer1 ? BoardPos.Player1LostZone : BoardPos.Player2LostZone;
                case EntityPosition.Prize:
                    return isPlayer1 ? BoardPos.Player1Prize : BoardPos.Player2Prize;
                case EntityPosition.Active:
                    return isPlayer1 ? BoardPos.Player1Active : BoardPos.Player2Active;
                case EntityPosition.Bench:
                    return isPlayer1 ? BoardPos.Player1Bench : BoardPos.Player2Bench;
                case EntityPosition.VisiblePending:
                    return isPlayer1 ? BoardPos.Player1VisiblePending : BoardPos.Player2VisiblePending;
                case EntityPosition.HiddenPending:
                    return isPlayer1 ? BoardPos.Player1HiddenPending : BoardPos.Player2HiddenPending;
                case EntityPosition.DeckBottom:
                    // deck bottom doesn't exist. Return the deck.
                    return isPlayer1 ? BoardPos.Player1Deck : BoardPos.Player2Deck;
                case EntityPosition.Stadium:
                    return BoardPos.BoardStadium;
                default:
                    // Any EntityPosition without a case throws instead of returning a position.
                    throw new ArgumentOutOfRangeException(nameof(moveToPos),"Unhandled position: " + moveToPos);
            }
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.EvolveCard;
        }
    }
}
