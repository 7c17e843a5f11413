/*
 * Chooses the evaluator that answers an ActionFilter for one comparison card, storing the self
 * entity and state for the evaluator constructors. ActionFilter calls GetActionFilterEvaluator and
 * treats a NullActionFilterEvaluator as a signal to evaluate the filter itself.
 */
using System.Collections.Generic;

namespace MatchLogic
{
    public class ActionFilterEvaluatorFactory
    {
        private readonly MatchEntity _selfEntity;
        private readonly StateInformation _stateInformation;
        private readonly CardEntity _comparisonCardEntity;

        public ActionFilterEvaluatorFactory(CardEntity comparisonCardEntity, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            // Only the comparison card is required; the self entity and state may be null and are
            // passed on as they are.
            _comparisonCardEntity = comparisonCardEntity ?? throw new System.ArgumentNullException(nameof(comparisonCardEntity));
            _selfEntity = selfEntity;
            _stateInformation = stateInformation;
        }

        public IActionFilterEvaluator GetActionFilterEvaluator(ActionFilter actionFilter)
        {
            // The privacy check runs before the filter type, so a card private to the operating
            // account gets the fixed passPrivateConditions result for every type. It applies only
            // while isActionOutcome is set, and the account ID is null when the operation has no
            // player operation.
            if (_stateInformation != null && _stateInformation.isActionOutcome)
            {
                if (_comparisonCardEntity.IsPrivate(_stateInformation.isActionOutcome,
                    _stateInformation.matchOperation?.playerOperation?.accountID))
                    return new FixedResultActionFilterEvaluator(_stateInformation.passPrivateConditions);
            }

            switch (actionFilter.filterType)
            {
                case ActionFilter.ActionFilterType.ParentCanUseActionOfType:
                    return new ParentCanUseActionOfTypeActionFilterEvaluator(GetAllMatchActions(),
                        actionFilter.actionTypeToFilterBy,
                        actionFilter.meetsAny, _selfEntity, _stateInformation);
                case ActionFilter.ActionFilterType.CardHasAction:
                    // CardHasAction searches only usable triggered passive actions, while the
                    // other evaluators get the card's full action list.
                    var allAbilities = GetAllActions();
                    var comparisonValue = GetComparisonValue(actionFilter);
                    return new HasActionWithNameActionFilterEvaluator(allAbilities, comparisonValue);
                case ActionFilter.ActionFilterType.CardHasDamageCounterMovementAbility:
                    return new HasDamageCounterMovementAbilityActionFilterEvaluator(GetAllMatchActions());
                default:
                    // Covers NONE and the types that ActionFilter evaluates in its own loop.
                    return new NullActionFilterEvaluator();
            }
        }
        
        private string GetComparisonValue(ActionFilter actionFilter)
        {
            // Same rule as in ActionFilter: the name comes from the self entity, and a null total
            // gives an empty string.
            return actionFilter.stringVariableTotal?.GetValue(_selfEntity, _stateInformation) ?? "";
        }

        private List<IAction> GetAllActions()
        {
            return _comparisonCardEntity.GetAllUsableTriggeredPassiveActions();
        }

        private List<MatchAction> GetAllMatchActions()
        {
            return _comparisonCardEntity.GetAllActions();
        }
    }
}
