/*
 * Chooses where ActionConditional gets the actions it tests, based on the conditional's settings
 * and the current state. Create checks the sources in a fixed priority and returns the first that
 * applies. The fields are set once in the constructor and only read afterward.
 */
namespace MatchLogic
{
    public class ActionConditionalActionLookupFactory : IActionLookupFactory
    {
        private StateInformation _stateInformation;

        private ActionConditional _actionConditional;

        private MatchEntity _selfEntity;

        public ActionConditionalActionLookupFactory(ActionConditional actionConditional, MatchEntity selfEntity, StateInformation stateInformation)
        {
            _selfEntity = selfEntity;
            _actionConditional = actionConditional;
            _stateInformation = stateInformation;
        }

        public IActionLookup Create()
        {
            // A missing variable total and a null value both become an empty string, which skips
            // the GUID lookup.
            var actionsList = _actionConditional.stringVariableTotal?.GetValue(_selfEntity, _stateInformation) ?? "";

            if(!string.IsNullOrEmpty(actionsList))
            {
                return new ActionWithGuidActionLookup(actionsList, _stateInformation.matchOperation.workingBoard);
            }

            // Requires a trigger event as well as the flag; without one, control falls through to
            // the later options.
            if (_actionConditional.currentOperationAction && _stateInformation.triggerEvent != null)
            {
                return new ActionThatTriggeredCurrentActionLookup(_stateInformation);
            }

            if(_actionConditional.originOperationAction)
            {
                return new OperationOriginActionLookup(_stateInformation.matchOperation);
            }

            if (_actionConditional.useActivelyExecutingAction)
            {
                return new ActivelyExecutingActionLookup(_stateInformation.matchOperation);
            }

            // With no source selected the lookup yields nothing, so the conditional evaluates to
            // false before inversion.
            return new NullActionLookup();
        }
    }
}
