/*
 * Turns an applied status effect into a match action, copying its source ID and action type and
 * looking up the entity it is applied to on the working board.
 */
namespace MatchLogic
{
    public class AppliedStatusEffectAction : MatchAction
    {
        public MatchEntity parent;

        public AppliedStatusEffectAction(AppliedStatusEffect appliedStatusEffect, StateInformation stateInformation)
        {
            actionSourceID = appliedStatusEffect.actionSourceID;
            // The source ID doubles as the action GUID, so actions built from effects with the
            // same source share a GUID.
            actionGuid = appliedStatusEffect.actionSourceID;

            parent = stateInformation.matchOperation.workingBoard.GetEntityByID(appliedStatusEffect.appliedToEntityID);
            actionType = appliedStatusEffect.actionType;
        }

        /// <summary>
        /// Always false, so IsValid also returns false for this action in every case.
        /// </summary>
        public override bool IsValidAction(MatchEntity selfEntity, StateInformation stateInformation)
        {
            return false;
        }
    }
}
