/*
 * Collects the fields of a UI-trigger modification through chained setters and passes them all to
 * the CreateUITriggerModification constructor in Build. WithDefaultValuesForState fills the
 * identity and process fields from the parent action, source entity and match state, and the
 * remaining setters choose what the trigger carries. Every setter returns the same builder
 * instance, so calls chain, and a later call for a field overwrites an earlier one.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    public class CreateUiTriggerModificationBuilder : IActionModificationBuilder<CreateUITriggerModification>
    {
        // Required variables
        private string _modificationActionGuid = string.Empty;
        private string _modificationOriginEntityId = string.Empty;
        private string _actionProcessId = string.Empty;
        private string _subActionProcessId = string.Empty;
        /// <summary>
        /// Holds the default value of BoardPos until WithModOriginPos sets it.
        /// </summary>
        private BoardPos _modOriginPos;

        // Override defaults for missing variables
        private bool _revealToP1 = true;
        /// <summary>
        /// Like _revealToP1 this starts true, so Build passes true for both flags unless a caller
        /// sets one of them to false.
        /// </summary>
        private bool _revealToP2 = true;

        /// <summary>
        /// _triggerKey and _value stay at their type defaults unless set, and Build passes them
        /// through unchanged; WithMessage sets both at once.
        /// </summary>
        private ClientTrigger _triggerKey;

        private int _value;
        private string _body = string.Empty;

        /// <summary>
        /// Starts as an empty list so WithLocParam can append at once; WithLocParams swaps in the
        /// caller's list object itself, so later WithLocParam calls add to that list.
        /// </summary>
        private List<Tuple<string, string>> _locParams = new List<Tuple<string, string>>();

        public CreateUiTriggerModificationBuilder WithDefaultValuesForState(MatchAction parentAction,
            MatchEntity selfEntity, StateInformation stateInformation)
        {
            // GetCurrentAction is read when this method runs, so the builder records the action
            // and sub-action being processed at that moment.
            string actionProcessId = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            string subActionProcessId = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

            // Only the five identity fields are set here; the reveal flags, trigger key, value,
            // body and loc params are untouched, so this can be called before or after those
            // setters.
            WithModificationAction(parentAction);
            WithModificationOriginEntity(selfEntity);
            WithModOriginPos(stateInformation.actionOriginPos);
            WithActionProcessId(actionProcessId);
            WithSubActionProcessId(subActionProcessId);

            return this;
        }

        public CreateUiTriggerModificationBuilder WithModificationAction(
            MatchAction modificationAction
        )
        {
            // Only the action's GUID is kept, not the action object.
            return WithModificationActionGuid(modificationAction.GetActionGUID());
        }

        public CreateUiTriggerModificationBuilder WithModificationActionGuid(
            string modificationActionGuid
        )
        {
            _modificationActionGuid = modificationActionGuid;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithModificationOriginEntity(
            MatchEntity modificationOriginEntity
        )
        {
            // Only the entity's ID is kept, not the entity.
            return WithModificationOriginEntityId(modificationOriginEntity.entityID);
        }

        public CreateUiTriggerModificationBuilder WithModificationOriginEntityId(
            string modificationOriginEntityId
        )
        {
            _modificationOriginEntityId = modificationOriginEntityId;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithModOriginPos(
            BoardPos modOriginPos
        )
        {
            _modOriginPos = modOriginPos;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithActionProcessId(
            string actionProcessId
        )
        {
            _actionProcessId = actionProcessId;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithSubActionProcessId(
            string subActionProcessId
        )
        {
            _subActionProcessId = subActionProcessId;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithRevealToP1(
            bool revealToP1
        )
        {
            _revealToP1 = revealToP1;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithRevealToP2(
            bool revealToP2
        )
        {
            _revealToP2 = revealToP2;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithMessage(
            string messageLocId,
            int messageDuration
        )
        {
            // Shorthand for a message-bar trigger: the loc ID goes into _body and the duration
            // into _value, so WithMessage(id, 3) leaves _triggerKey as ShowMessageBar, _body as id
            // and _value as 3.
            WithTriggerKey(ClientTrigger.ShowMessageBar);
            WithBody(messageLocId);
            WithIntValue(messageDuration);
            return this;
        }

        public CreateUiTriggerModificationBuilder WithTriggerKey(
            ClientTrigger triggerKey
        )
        {
            _triggerKey = triggerKey;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithIntValue(
            int intVal
        )
        {
            _value = intVal;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithBody(
            string body
        )
        {
            _body = body;
            return this;
        }

        public CreateUiTriggerModificationBuilder WithLocParam(Tuple<string, string> param)
        {
            // Appends, so repeated calls build the parameters up in call order, and a key added
            // twice appears twice.
            _locParams.Add(param);
            return this;
        }

        public CreateUiTriggerModificationBuilder WithLocParam(string locParam, string value)
        {
            _locParams.Add(new Tuple<string, string>(locParam, value));
            return this;
        }

        public CreateUiTriggerModificationBuilder WithLocParams(List<Tuple<string, string>> locParams)
        {
            // Replaces, rather than merges with, any parameters added earlier.
            _locParams = locParams;
            return this;
        }

        public CreateUITriggerModification Build()
        {
            // Strings that were never set reach the constructor as string.Empty, because every
            // string field starts with that value.
            return new CreateUITriggerModification(_modificationActionGuid, _modificationOriginEntityId, _modOriginPos,
                _actionProcessId, _subActionProcessId, _revealToP1, _revealToP2, _triggerKey, _value, _body, _locParams);
        }
    }
}
