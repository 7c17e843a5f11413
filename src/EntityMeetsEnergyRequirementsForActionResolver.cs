/*
 * Checks whether the trigger event's entity holds enough energy to pay for an action.
 */
namespace MatchLogic
{
    public class EntityMeetsEnergyRequirementsForActionResolver : IActionConditionalResolver
    {
        public StateInformation StateInformation { get; }

        public EntityMeetsEnergyRequirementsForActionResolver(StateInformation stateInformation)
        {
            this.StateInformation = stateInformation;
        }

        public bool ConditionIsTrue(MatchAction matchAction)
        {
            // Needs a trigger event to be present; entities that are not CardEntity and actions
            // that are not CardAction fail.
            return EntityMeetsEnergyRequirementsForAction(this.StateInformation.triggerEvent.triggerEntity as CardEntity, matchAction as CardAction, this.StateInformation);
        }

        public bool EntityMeetsEnergyRequirementsForAction(CardEntity cardEntity, CardAction cardAction, StateInformation stateInformation)
        {
            if (cardEntity == null || cardAction == null)
            {
                return false;
            }

            var entityMeetsEnergyReq = false;

            // An action may have several alternative energy costs, and meeting any one of them is
            // enough; if no costs are returned, the result is false.
            foreach (var energyCost in cardEntity.GetAllEnergyCostsForAction(stateInformation, cardAction, out var autoEnergyCost))
            {
                entityMeetsEnergyReq |= MatchUtils.EnergyValueContained(cardEntity.GetTotalEnergy(stateInformation), energyCost);
            }

            return entityMeetsEnergyReq;
        }
    }
}
