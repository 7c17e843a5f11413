/*
 * Refreshes card entities after their card data is reloaded. For each card, passive effects
 * already applied from the old card source are pointed at the new source's effects and their
 * cached values are recomputed; then the entity's cached card source is cleared. This runs from
 * the template's per-board loop, and the value calculations use a MatchOperation built only from
 * the given board.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic.source.MatchLogic.Utils
{
    public abstract class CardDataReloaderBase<T> : CardDataReloaderTemplate<T> where T : ICardEntityProvider
    {
        protected override void UpdateCachedCardEntityState(
            MatchBoard matchBoard, 
            T cardEntityToUpdate,
            CardSource updatedCardSource)
        {
            UpdateCachedPassiveEffectsOnEntity(matchBoard, cardEntityToUpdate, updatedCardSource);
            ClearCachedCardSourcesOnEntities(cardEntityToUpdate);
        }

        private void UpdateCachedPassiveEffectsOnEntity(
                            MatchBoard matchBoard, 
                            ICardEntityProvider cardToUpdate, 
                            CardSource updatedCardSource)
        {
            // Triggered actions go into the same list as passive ones, so both kinds are matched
            // by GUID against the entity's effects in one loop. A null list on the source is
            // skipped.
            var passiveActions = new List<IPassiveAction>();
            if (updatedCardSource.passiveActions != null) {
                passiveActions.AddRange(updatedCardSource.passiveActions);
            }

            if (updatedCardSource.triggeredActions != null) {
                passiveActions.AddRange(updatedCardSource.triggeredActions);
            }

            // Only the board is supplied and the other arguments are null, so the calculations
            // below get a state whose operation holds nothing but this board.
            var matchOperation = new global::MatchLogic.MatchOperation(
                matchBoard,
                null,
                null,
                null,
                null);
            
            var state = new StateInformation(
                matchOperation,
                null,
                null);
            
            foreach (var updatedPassiveAction in passiveActions)
            {
                var guid = updatedPassiveAction.GetActionGUID();
                // Each action's GUID is looked up in both retained lists, so a matching effect
                // stored in either list is refreshed. Effects with no matching GUID keep their old
                // status effect.
                var priorPassiveActions = AllPassiveActionsMatchingGuid(
	                cardToUpdate.cardEntity.cardEntityGetStatusEffects.GetRetainedListOfPassiveEffects(),
	                guid);
                var priorTriggeredActions = AllPassiveActionsMatchingGuid(
	                cardToUpdate.cardEntity.cardEntityGetStatusEffects.GetRetainedListOfTriggeredPassiveEffects(),
	                guid);
                
                foreach (var passiveEffect in priorPassiveActions.Concat(priorTriggeredActions))
                {
                    // The new status effect must be assigned before the two recalculations;
                    // otherwise the cached int and string values would come from the old effect.
                    passiveEffect.appliedPassiveEffect.statusEffect = updatedPassiveAction.GetPassiveEffect();
                    // The applier and the target are resolved by their stored entity IDs on this
                    // board, and both calculations receive those entities.
                    var effectByEntity = matchBoard.GetEntityByID(passiveEffect.appliedPassiveEffect.appliedByEntityID);
                    var effectToEntity = matchBoard.GetEntityByID(passiveEffect.appliedPassiveEffect.appliedToEntityID);

                    passiveEffect.appliedPassiveEffect.CalculateAndCacheStatusEffectIntValue(
                        effectByEntity, effectToEntity, state);
                    
                    passiveEffect.appliedPassiveEffect.CalculateAndCacheStatusEffectStringValue(
                        effectByEntity, effectToEntity, state);
                }
            }
        }

        private static List<CardEntity.PassiveEffect> AllPassiveActionsMatchingGuid(List<CardEntity.PassiveEffect> passiveActions, string guid)
        {
            // FindAll builds a new list of the matching entries. An empty list means the loop
            // above does nothing for that GUID.
            return passiveActions.FindAll(effect => effect.id == guid);
        }

        private void ClearCachedCardSourcesOnEntities(ICardEntityProvider cardToUpdate)
        {
            cardToUpdate.cardEntity.ClearCachedCardSource();
        }
    }
}
