/*
 * Produces builders for UI-trigger modifications pre-filled from the captured parent action,
 * source entity and state, so callers set only the trigger-specific fields.
 */
namespace MatchLogic
{
    public class CreateUITriggerModificationBuilderFactory :
        IActionModificationBuilderFactory<CreateUiTriggerModificationBuilder, CreateUITriggerModification>
    {
        private readonly MatchAction _parentAction;
        private readonly MatchEntity _selfEntity;
        private readonly StateInformation _stateInformation;

        public CreateUITriggerModificationBuilderFactory(MatchAction parentAction, MatchEntity selfEntity,
            StateInformation stateInformation)
        {
            _parentAction = parentAction;
            _selfEntity = selfEntity;
            _stateInformation = stateInformation;
        }

        /// <summary>
        /// Each call yields a new builder, and the process IDs are read from the state as it stands
        /// at that moment.
        /// </summary>
        public CreateUiTriggerModificationBuilder Create()
        {
            return new CreateUiTriggerModificationBuilder()
                .WithDefaultValuesForState(_parentAction, _selfEntity, _stateInformation);
        }
    }
}
