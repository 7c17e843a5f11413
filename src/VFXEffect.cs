using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace MatchLogic
{
    /// <summary>
    /// Passive status effect used to trigger visual effects during attachments.
    /// </summary>
    public class VFXEffect : StatusEffect
    {
        /// <summary>
        /// Determines when the visual effect should play.
        /// </summary>
        [JsonProperty]
        [DefaultValue(EffectTag.PlayVFXWhenAttachingCard)]
        public EffectTag effectTag;

        /// <summary>
        /// The key for the VisualEffect asset to play.
        /// </summary>
        [JsonProperty]
        public StringVariableTotal vfxAssetIdentifier;

        /// <summary>
        /// Determines the effect type to play.
        /// </summary>
        [JsonProperty]
        public PlayEffect.EffectType effectType;

        /// <summary>
        /// Determines whether the effect should play on the original or updated state action.
        /// </summary>
        [JsonProperty]
        public MovementVFXTiming effectTiming;

        /// <summary>
        /// Priority for playing effect in queue.
        /// </summary>
        [JsonProperty]
        public int effectPrecedence;

        /// <summary>
        /// Positions where limiting effect to specific state action (just moving to this position).
        /// </summary>
        [JsonProperty]
        public List<EntityPosition> triggeredWhenMovedToPositions;

        /// <summary>
        /// The default tag is PlayVFXWhenAttachingCard; None (0) means no trigger.
        /// </summary>
        public enum EffectTag
        {
            /// <summary>
            /// Default value if no value is specified.
            /// </summary>
            None,
            /// <summary>
            /// Play the VFX when an associated card is attached to the owning card.
            /// </summary>
            PlayVFXWhenAttachingCard,
            /// <summary>
            /// Play the VFX when evolving.
            /// </summary>
            PlayVFXForEvolution,
            /// <summary>
            /// Play the VFX when moving to or from the specific positions in the effect.
            /// </summary>
            PlayVFXWhenMoved,
            /// <summary>
            /// Play the VFX when adding the card for the status effect.
            /// </summary>
            PlayVFXForCardStatusEffect,
            /// <summary>
            /// Play the VFX when adding the card for the hand status effect, if it is manually added.
            /// </summary>
            PlayVFXForHandStatusEffect,
        }

        public override int GetEffectEnumValue()
        {
            return (int)effectTag;
        }
        public override string PrintInheritor(bool verbose)
        {
            return $"EffectTag: {effectTag}";
        }
        public override List<Tuple<string, string>> GetLocParams()
        {
            var listTuples = new List<Tuple<string, string>>();
            return listTuples;
        }
        public override string GetStrValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            // Returns null when there is no asset identifier, because this field has no
            // initializer.
            return vfxAssetIdentifier?.GetValue(statusEffectOwner, state);
        }

        /// <summary>
        /// Not positive and not negative either, so the effect counts as neutral.
        /// </summary>
        public override bool IsPositiveEffect()
        {
            return false;
        }
        public override bool IsNegativeEffect()
        {
            return false;
        }
    }
}
