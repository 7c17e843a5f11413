/*
 * Action filter that asks whether the self entity can use the comparison actions of one
 * ActionType. In any mode, one usable action is enough; in all mode, every one must be usable.
 * Before each MatchUtils.CanUseAction call, it points the shared trigger event at that action's
 * GUID, and afterwards it puts the original trigger action ID back.
 */
using System.Collections.Generic;
using System.Linq;

namespace MatchLogic
{
    public class ParentCanUseActionOfTypeActionFilterEvaluator : IActionFilterEvaluator
    {
        public ParentCanUseActionOfTypeActionFilterEvaluator(
            IEnumerable<MatchAction> comparisonActions,
            ActionType filterActionType,
            bool meetsAny,
            MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            _selfEntity = selfEntity;
            _meetsAny = meetsAny;
            _filterActionType = filterActionType;
            _stateInformation = stateInformation;
            _comparisonActions = comparisonActions;
        }

        StateInformation _stateInformation;

        IEnumerable<MatchAction> _comparisonActions;

        ActionType _filterActionType;

        bool _meetsAny;

        MatchEntity _selfEntity;

        public bool ContainedInFilter()
        {
            // Without a working board no check runs, and the filter reports false.
            if (_stateInformation?.matchOperation?.workingBoard == null) return false;

            // Saved so the edits made for each action on the shared trigger event can be undone; a
            // null ID is saved, and later restored, as an empty string.
            string restoreTriggerActionID = _stateInformation.triggerEvent?.triggerActionID ?? string.Empty;

            bool anyMeetsResult = false;

            // Actions of any other type are never passed to CanUseAction.
            var checkActions = _comparisonActions.Where(action => action.actionType == _filterActionType);
            foreach (var action in checkActions)
            {
                string actionGUID = action.GetActionGUID();
                if (_stateInformation.triggerEvent != null && _stateInformation.triggerEvent.triggerActionID != actionGUID)
                {
                    // Retargets the shared trigger event to the action under test before checking
                    // it.
                    _stateInformation.triggerEvent.triggerActionID = actionGUID;
                }
                bool canUse = MatchUtils.CanUseAction(action, _selfEntity, _stateInformation);

                // Any mode stops at the first usable action.
                if (canUse && _meetsAny)
                {
                    anyMeetsResult = true;
                    break;
                }
                // In all mode the result follows the last checked action.
                if (!_meetsAny) anyMeetsResult = canUse;
                // All mode stops at the first unusable action with a false result; for example,
                // usable, unusable, usable ends after the second action with false.
                if (!canUse && !_meetsAny)
                {
                    break;
                }                        
            }

            // Restore actionID
            if (_stateInformation.triggerEvent != null)
            {
                // Runs after the loop, including after an early break, so the caller's trigger
                // event is put back.
                _stateInformation.triggerEvent.triggerActionID = restoreTriggerActionID;
            }

            // In all mode this is true only when every action passed, and an empty match
            // set gives false in both modes.
            return anyMeetsResult;
        }
    }
}
