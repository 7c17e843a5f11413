/*
 * Queues match actions for events, plays and game phases. Every method takes a List<QueuedAction>
 * and returns void, so any queued work lands in a list the caller passes in. The general
 * QueueActions can put actions at the front instead of the back, and a second overload merges one
 * list into another. Attack, ability and trainer queuing take an isTriggered flag, the entity the
 * action comes from and the entity that triggered it. The phase methods, such as start turn, end
 * turn, checkup and KO check, need only the list.
 */
using System.Collections.Generic;

namespace MatchLogic;

public interface IActionQueuer
{
    /// <summary>
    /// Actions go at the back unless toFront is set. ignoredCard defaults to null.
    /// </summary>
    void QueueActions(MatchEvent matchEvent, List<QueuedAction> addedActions,
        bool toFront = false, List<string> ignoredCard = null);
    /// <summary>
    /// Adds toQueue into toQueueInto, at the front when queueInFront is true. Unlike the overload
    /// above, the flag has no default.
    /// </summary>
    void QueueActions(List<QueuedAction> toQueueInto, List<QueuedAction> toQueue, bool queueInFront);
    void QueueActionsTriggeredByModifications(
        IEnumerable<ActionModification> modifications, List<QueuedAction> queueToAddTo);

    void QueueAttack(bool isTriggered, MatchAction selectedAction,
        MatchEntity fromEntity, MatchEntity triggerEntity, List<QueuedAction> addedActions);
    /// <summary>
    /// targetEntity is optional here and defaults to null, while QueueUseTrainer requires a target.
    /// </summary>
    void QueueAbility(bool isTriggered, MatchAction selectedAction,
        MatchEntity fromEntity, MatchEntity triggerEntity, 
        List<QueuedAction> addedActions, MatchEntity targetEntity = null);
    void QueueUseTrainer(bool isTriggered, MatchAction selectedAction,
        MatchEntity fromEntity, MatchEntity triggerEntity, MatchEntity targetEntity, List<QueuedAction> addedActions);
    void QueueBeforeKOEffects(List<QueuedAction> actionQueue);
    void QueueKOCheck(List<QueuedAction> actionQueue);
    void QueueStartGameOperation(List<QueuedAction> addedActions);
    void QueueDuringEndTurnOperation(List<QueuedAction> addedActions);
    void QueueAfterEndTurnOperation(List<QueuedAction> addedActions);
    void QueueDaldedorCheckupSpecialConditionsOperation(List<QueuedAction> addedActions);
    void QueueDaldedorCheckupStadiumOperation(List<QueuedAction> addedActions);
    void QueueDaldedorCheckupAbilitiesOperation(List<QueuedAction> addedActions);
    void QueueStartTurnOperation(List<QueuedAction> addedActions);
    void QueueRetreatOperation(List<QueuedAction> addedActions);
    /// <summary>
    /// Energy, tool, evolve and placement queuing take CardEntity rather than MatchEntity.
    /// Placement targets a BoardPos instead of a card, and the stadium method needs only the played
    /// card.
    /// </summary>
    void QueueAttachEnergyOperation(MatchAction selectedAction, CardEntity fromEntity, CardEntity toEntity,
        List<QueuedAction> addedActions);
    void QueueAttachToolOperation(CardEntity fromEntity, CardEntity toEntity, List<QueuedAction> addedActions);
    void QueueEvolveOperation(CardEntity fromEntity, CardEntity toEntity, List<QueuedAction> addedActions);
    void QueuePlaceDaldedorOperation(CardEntity fromEntity, BoardPos toPos, List<QueuedAction> addedActions);
    void QueuePlaceStadiumOperation(CardEntity fromEntity, List<QueuedAction> addedActions);
    void QueueSpecialEnergyTrigger(MatchAction selectedAction, MatchEntity fromEntity,
        MatchEntity triggerEntity, List<QueuedAction> addedActions);
    void QueueUseGameAction(MatchAction selectedAction, MatchEntity fromEntity, List<QueuedAction> addedActions);
    void QueueDebug(MatchAction matchAction, List<QueuedAction> queuedActions);

    void QueueQuitOperation(List<QueuedAction> queuedActions);
}
