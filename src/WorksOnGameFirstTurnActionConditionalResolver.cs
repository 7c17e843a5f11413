/*
 * Decides whether an action may be used on the game's first turn.
 */
namespace MatchLogic
{
    public class WorksOnGameFirstTurnActionConditionalResolver : IActionConditionalResolver
    {
        private readonly StateInformation stateInformation;

        public WorksOnGameFirstTurnActionConditionalResolver(StateInformation incomingStateInformation)
        {
            this.stateInformation = incomingStateInformation;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            // Null-conditional access means a missing state, trigger event, operation or board
            // skips the status-effect check instead of throwing.
            var entity = stateInformation?.triggerEvent?.triggerEntity;

            var statusEffects = stateInformation?.matchOperation?.workingBoard?.GetActiveStatusEffectsByType<StatusEffectTypes.ModifyUsableActions>(entity, stateInformation);
            if (statusEffects != null) 
            { 
                // A ModifyUsableActions effect tagged AttacksWorkOnFirstTurn, among those returned
                // for the trigger entity, passes every action, even one whose own
                // worksOnGameFirstTurn flag is false.
                if (statusEffects.Exists(appliedStatusEffect => 
                    (appliedStatusEffect.statusEffect is StatusEffectTypes.ModifyUsableActions modifyUsableActions && modifyUsableActions.effectTag == StatusEffectTypes.ModifyUsableActions.EffectTag.AttacksWorkOnFirstTurn)
                    ))
                {
                    return true;
                }
            }

            return matchAction.worksOnGameFirstTurn;
        }
    }
}
