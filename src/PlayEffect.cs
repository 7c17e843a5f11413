using JetBrains.Annotations;
using MatchLogic.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Current flow is JumbotronVFX should have continuationDurationInMS set to a number,
    /// this is true for the warning shape.JumbotronLifetimeManager starts the continuation timer.
    /// When it calls JumbotronComponent.OnVFXCompleted which sets the OperationStatus to WaitingForClientInput.
    /// This then will create a VFXPlayUpdateToken to the client, if the SignalR connection receives this token,
    /// it will call the VFXFinishedToken which will change the status to InProgress. This will create an unprocessed VFXFinishedToken
    /// which will be processed the next time the UpdateMatchManager runs.
    /// </summary>
    public class PlayEffect : SubAction
    {
        public enum EffectType
        {
            NONE,
            JumbotronVFX,
            CardEffect
        }

        [JsonProperty]
        public EffectType effectType;

        [JsonProperty]
        public StringVariableTotal effectIdentifier = new StringVariableTotal();

        [JsonProperty]
        public EntityGrouping triggerEntityGrouping = new EntityGrouping();
        
        [JsonProperty]
        public NumberVariableTotal continuationDelay = new NumberVariableTotal();

        [JsonProperty]
        public NumberVariableTotal destructionDelay = new NumberVariableTotal();

        [JsonProperty]
        public VisualEffectContinuationSetting whenToContinueAction;

        [JsonProperty]
        public VisualEffectDestructionSetting whenToDestroyEffect;

        [JsonProperty]
        [DefaultValue(EntityCategoryPlayerSubset.Both)]
        public EntityCategoryPlayerSubset displayToPlayer = EntityCategoryPlayerSubset.Both;

        public PlayEffect() { }

        public PlayEffect(EffectType effectType, StringVariableTotal effectIdentifier, EntityGrouping triggerEntityGrouping)
        {
            this.effectType = effectType;
            this.effectIdentifier = effectIdentifier;
            this.triggerEntityGrouping = triggerEntityGrouping;
        }

        /// <summary>
        /// Always reports success, even when the factory returns no delta and nothing is played.
        /// </summary>
        public override bool RunSubAction(MatchAction parentAction, MatchEntity selfEntity, StateInformation stateInformation)
        {
            var actionProcessID = stateInformation.matchOperation.GetCurrentAction().actionProcessID;
            var subactionProcessID = stateInformation.matchOperation.GetCurrentAction().GetCurrentSubActionProcessID();

            PlayEffectDeltaFactory playEffectDeltaFactory = new PlayEffectDeltaFactory(this);
            PlayEffectDelta playEffectDelta = playEffectDeltaFactory.Create(selfEntity, stateInformation);

            // A null delta means nothing to show; no modification is added then.
            if (playEffectDelta != null)
            {
                PlayEffectModification playEffectModification = new PlayEffectModification(
                    parentAction,
                    selfEntity,
                    actionProcessID,
                    subactionProcessID,
                    playEffectDelta
                );
                stateInformation.matchOperation.AddModification(playEffectModification);
            }

            return true;
        }

        internal override List<Tuple<string, string>> GetLocParams()
        {
            return new List<Tuple<string, string>>();
        }

        public override SubActionType GetSubActionType()
        {
            return SubActionType.PlayEffect;
        }
    }
}
