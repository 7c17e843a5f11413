/*
 * Defines a status effect that marks damage-counter movement as blocked and produces the feedback
 * shown when a block happens. GetFeedbackModifications builds two action modifications from the
 * serialized message, message duration and VFX identifier. It yields a visual effect on the
 * blocked entity first and then a UI message, so consumers receive them in that order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MatchLogic
{
    public class BlockDamageCounterMovement : StatusEffect
    {
        [JsonProperty]
        public LocStringVariable blockedMessage = new LocStringVariable();
        [JsonProperty]
        public ExplicitNumberVariable blockedMessageDurationSeconds = new ExplicitNumberVariable();

        [JsonProperty]
        public VFXIdentifierStringVariable blockedEffectFeedback = new VFXIdentifierStringVariable();

        public override int GetEffectEnumValue()
        {
            // There is no tag enum here, so every instance reports the same value.
            return 0;
        }

        public override string PrintInheritor(bool verbose)
        {
            return "BlockDamageCounterMovement";
        }

        public override List<Tuple<string, string>> GetLocParams()
        {
            var locParams = new List<Tuple<string, string>>();
            return locParams;
        }

        /// <summary>
        /// This is an iterator, so nothing is built until the caller enumerates the result, and
        /// every enumeration builds new modifications.
        /// </summary>
        public IEnumerable<ActionModification> GetFeedbackModifications(MatchAction parentAction, MatchEntity selfEntity,
            StateInformation stateInformation, string appliedByEntityId, string actionSourceId)
        {
            yield return new PlayEffectModificationBuilderFactory(parentAction, selfEntity, stateInformation)
                .Create()
                .WithEffect(new CardEffectDeltaBuilder()
                    .WithEffectIdentifier(blockedEffectFeedback.vfxIdentifier)
                    .WithTargetEntity(selfEntity)
                    .WithContinuationSetting(VisualEffectContinuationSetting.TimeAfterVisualEffectFinishedPlaying)
                    .Build())
                .Build();

            var locParamProvider = new LocParameterProvider();
            yield return new CreateUITriggerModificationBuilderFactory(parentAction, selfEntity, stateInformation)
                .Create()
                .WithModificationOriginEntityId(appliedByEntityId)
                .WithMessage(blockedMessage.plLocID, blockedMessageDurationSeconds.GetVariableValue().value)
                .WithLocParam(locParamProvider.GetActionSourceIdParam(actionSourceId))
                .Build();
        }

        public override bool IsPositiveEffect()
        {
            return true;
        }
    }
}
