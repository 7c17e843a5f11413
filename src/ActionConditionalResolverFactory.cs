/*
 * Maps each ActionConditional.ConditionalType to the resolver that tests a single action. Some
 * resolvers capture state when they are created: the operation's current queued action, the
 * compared index, or the name evaluated from comparisonVariableTotal. A resolver therefore
 * reflects the state at the moment it was built. ActionConditional builds a new one on every
 * evaluation, so that state stays current.
 */
namespace MatchLogic
{
    public class ActionConditionalResolverFactory
    {
        public IActionConditionalResolver GetActionConditionalResolver(ActionConditional actionConditional, MatchEntity selfEntity, StateInformation stateInformation)
        {
            // NONE and every value without a case fall to the default branch.
            switch (actionConditional.conditionalType)
            {
                // Uses the trigger event's entity, so it needs stateInformation.triggerEvent to be
                // set when the check runs.
                case ActionConditional.ConditionalType.MeetsEnergy:
                    return new EntityMeetsEnergyRequirementsForActionResolver(stateInformation);
                case ActionConditional.ConditionalType.CanBeUsedOnTheBench:
                    return new ActionCanBeUsedOnTheBenchActionConditionalResolver();
                // Property-based checks pass when the action carries any one of the listed
                // ActionProperties; IsVStarPower lists two, so either a VStar attack or a VStar
                // ability passes.
                case ActionConditional.ConditionalType.IsAttackGx:
                    return new ActionContainsAnyPropertyActionConditionalResolver(ActionProperties.GxAttack);
                case ActionConditional.ConditionalType.IsAttackVStar:
                    return new ActionContainsAnyPropertyActionConditionalResolver(ActionProperties.VStarAttack);
                case ActionConditional.ConditionalType.IsAbilityVStar:
                    return new ActionContainsAnyPropertyActionConditionalResolver(ActionProperties.VStarAbility);
                case ActionConditional.ConditionalType.IsVStarPower:
                    return new ActionContainsAnyPropertyActionConditionalResolver(ActionProperties.VStarAttack, ActionProperties.VStarAbility);
                case ActionConditional.ConditionalType.IsNormalAttack:
                    return new ActionContainsAnyPropertyActionConditionalResolver(ActionProperties.NormalAttack);
                case ActionConditional.ConditionalType.IsNormalAbility:
                    return new ActionContainsAnyPropertyActionConditionalResolver(ActionProperties.NormalAbility);
                // IsAttack, IsAbility and IsTrainer compare against a fixed type, while the
                // ActionType case uses the configured actionType field.
                case ActionConditional.ConditionalType.IsAttack:
                    return new ActionTypeActionConditionalResolver(ActionType.Attack);
                case ActionConditional.ConditionalType.IsAbility:
                    return new ActionTypeActionConditionalResolver(ActionType.Ability);
                case ActionConditional.ConditionalType.IsTrainer:
                    return new ActionTypeActionConditionalResolver(ActionType.Trainer);
                case ActionConditional.ConditionalType.WorksWhileAsleep:
                    return new WorksWhileAsleepActionConditionalResolver();
                case ActionConditional.ConditionalType.WorksWhileParalyzed:
                    return new WorksWhileParalyzedActionConditionalResolver();
                case ActionConditional.ConditionalType.WorksOnGameFirstTurn:
                    return new WorksOnGameFirstTurnActionConditionalResolver(stateInformation);
                case ActionConditional.ConditionalType.ActionType:
                    return new ActionTypeActionConditionalResolver(actionConditional.actionType);
                // Both sub-action checks read the operation's current queued action at
                // comparedIndex, not the action being tested, so every tested action gets the same
                // answer.
                case ActionConditional.ConditionalType.SubActionSuccessState:
                    return new SubActionSuccessStateActionConditionalResolver(stateInformation.matchOperation.GetCurrentAction(), actionConditional.comparedIndex);
                case ActionConditional.ConditionalType.SubActionType:
                    return new SubActionTypeActionConditionalResolver(actionConditional.subActionTypes, stateInformation.matchOperation.GetCurrentAction(), actionConditional.comparedIndex);
                // The comparison name is evaluated here, once per resolver, against selfEntity.
                case ActionConditional.ConditionalType.CheckActionName:
                    return new CheckActionNameActionConditionalResolver(actionConditional.comparisonVariableTotal.GetValue(selfEntity, stateInformation));
                // Passes for any action that is a CardAction.
                case ActionConditional.ConditionalType.IsUsableCardAction:
                    return new IsUsableCardActionActionConditionalResolver();
                // The fallback logs an error on each check and returns false.
                default:
                    return new NullActionConditionalResolver(actionConditional.conditionalType, PelnetorServiceLogger.Logger);
            }
        }
    }
}
