/*
 * Abstract base for status effects. It stores the shared JSON-serialized settings for visuals,
 * condition lists, target groupings, application type, duration, activation and trigger lists.
 * Each subclass supplies its tag through GetEffectEnumValue, PrintInheritor and GetLocParams.
 * Three static switches link the StatusEffectKey enum to subclasses: one returns the type, one
 * reads the tag name from an instance, and one names a stored tag integer. The key field
 * statusEffectType must agree with the runtime subclass, because tag lookup and the derived
 * localization ID go through the key, not the object's type. DeepCopy clones by a JSON round trip.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;

namespace MatchLogic
{
    [Serializable]
    public abstract class StatusEffect
    {
        /// <summary>
        /// Master switch for visual overrides: ShouldOverrideVisualConditions and
        /// ShouldOverrideVisualTargets both return false while this is false, whatever their own
        /// flags hold.
        /// </summary>
        [JsonProperty]
        public bool overrideVisuals;

        [JsonProperty]
        public bool hideVisualsFromClient;

        [JsonProperty]
        public bool forcePositive;

        [JsonProperty]
        public bool forceNegative;
        
        [JsonProperty]
        public string notes = "";
        
        /// <summary>
        /// True by both initializer and attribute, so enabling overrideVisuals alone overrides
        /// conditions and targets; clearing this limits the override to targets.
        /// </summary>
        [JsonProperty]
        [DefaultValue(true)]
        public bool overrideVisualConditions = true;
        
        /// <summary>
        /// Same pairing as overrideVisualConditions; clearing this limits the override to
        /// conditions.
        /// </summary>
        [JsonProperty]
        [DefaultValue(true)]
        public bool overrideVisualTargets = true;
        
        /// <summary>
        /// When non-empty, GetLocId returns this verbatim instead of building an ID from key and
        /// tag.
        /// </summary>
        [JsonProperty]
        public string locID = "";
        
        /// <summary>
        /// Passed whole to MatchUtils.AllConditionalVariablesPassed by SatisfiesVisualConditions.
        /// </summary>
        [JsonProperty]
        public List<ConditionalVariable> visualConditions = new List<ConditionalVariable>();
        
        [JsonProperty]
        public EntityGrouping visualTargets = new EntityGrouping();
        
        [JsonProperty]
        public List<LocDynamicVariableOverride> locDynamicVariableOverrides = new List<LocDynamicVariableOverride>();
        
        /// <summary>
        /// Passed whole to the same helper by SatisfiesAffectConditions; ModifyCoinFlip keeps a
        /// separate targetConditions list.
        /// </summary>
        [JsonProperty]
        public List<ConditionalVariable> affectConditions = new List<ConditionalVariable>();
        
        /// <summary>
        /// Print writes this grouping's output indented under an AffectedTargets heading.
        /// </summary>
        [JsonProperty]
        public EntityGrouping affectedTargets = new EntityGrouping();
        
        [JsonProperty]
        public bool displayOnlyOnce;

        /// <summary>
        /// No initializer, so a fresh base holds the enum's zero value unless JSON or a subclass
        /// constructor sets it; SpecialConditionEffect sets Special.
        /// </summary>
        [JsonProperty]
        [DefaultValue(StatusEffectApplicationType.Ability)]
        public StatusEffectApplicationType statusEffectApplicationType;

        /// <summary>
        /// The attribute matches the bool default, so a new instance already holds false.
        /// </summary>
        [JsonProperty]
        [DefaultValue(false)]
        public bool overrideOriginWithTarget;

        /// <summary>
        /// The base default is true. SpecialConditionEffect turns it off in its constructor, while
        /// KOCountdown and MatchActionEffects set it to true again there.
        /// </summary>
        [JsonProperty]
        [DefaultValue(true)]
        public bool allowMultipleOfEffect = true;

        /// <summary>
        /// The attribute names ModifyDamage, but with no initializer a new instance holds the
        /// enum's zero value. The key must come from JSON or the creator, because
        /// GetEffectTagFromEffect and GetStatusEffectLocId switch on it.
        /// </summary>
        [JsonProperty]
        [DefaultValue(StatusEffectKey.ModifyDamage)]
        public StatusEffectKey statusEffectType;

        /// <summary>
        /// No initializer or DefaultValue. SpecialConditionEffect presets UntilCanceled, and Print
        /// reports the current value.
        /// </summary>
        [JsonProperty]
        public PlayerDuration duration;

        /// <summary>
        /// Unlike duration, this has an initializer that matches its DefaultValue.
        /// </summary>
        [JsonProperty]
        [DefaultValue(StatusEffectActivation.Immediate)]
        public StatusEffectActivation activation = StatusEffectActivation.Immediate;

        [JsonProperty]
        public List<TriggerEvent> removalEvents = new List<TriggerEvent>();

        [JsonProperty]
        public List<TriggerEvent> activateEvents = new List<TriggerEvent>();

        [JsonProperty]
        public bool disableAfterUse;

        [JsonProperty]
        public bool startDisabled;

        /// <summary>
        /// Each subclass returns its tag cast to int. GetEffectTagFromKey turns that number back
        /// into a name, so both must use the same enum for a given key.
        /// </summary>
        public abstract int GetEffectEnumValue();
        /// <summary>
        /// The base returns zero. The shown overrides that resolve a variable pass the owner, not
        /// the origin, to it.
        /// </summary>
        public virtual int GetIntValue( MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state )
        {
            return 0;
        }
        /// <summary>
        /// The base returns an empty string; EvolveEffects overrides it and also maps null to
        /// empty.
        /// </summary>
        public virtual string GetStrValue( MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state )
        {
            return "";
        }
        /// <summary>
        /// Appended by Print as the final section, with no trailing newline added after it.
        /// </summary>
        public abstract string PrintInheritor(bool verbose);
        /// <summary>
        /// Every subclass shown returns a new empty list.
        /// </summary>
        public abstract List<Tuple<string, string>> GetLocParams();

        /// <summary>
        /// Maps a key to its concrete subclass. NONE gives null, so callers must handle a null
        /// type, and a key missing from the switch throws. A new StatusEffectKey member needs a
        /// case here and in both tag switches below.
        /// </summary>
        internal static Type GetTypeFromKey(StatusEffectKey key)
        {
            switch (key)
            {
                case StatusEffectKey.BlockCardActions:
                    return typeof(BlockCardActions);
                case StatusEffectKey.BlockSubActions:
                    return typeof(BlockSubActionEffects);
                case StatusEffectKey.BlockStatusEffects:
                    return typeof(BlockStatusEffects);
                case StatusEffectKey.BlockCardPlay:
                    return typeof(BlockCardPlay);
                case StatusEffectKey.BlockPlayerInput:
                    return typeof(BlockPlayerInput);
                case StatusEffectKey.SpecialCondition:
                    return typeof(SpecialConditionEffect);
                case StatusEffectKey.MatchActionEffects:
                    return typeof( MatchActionEffects );
                case StatusEffectKey.KOCountdown:
                    return typeof( KOCountdown );
                case StatusEffectKey.EvolveEffects:
                    return typeof( EvolveEffects );
                case StatusEffectKey.CardPlayEffects:
                    return typeof( CardPlayEffects );
                case StatusEffectKey.ModifyDamage:
                    return typeof(ModifyDamage);
                case StatusEffectKey.ModifySpecialConditions:
                    return typeof(ModifySpecialConditions);
                case StatusEffectKey.ModifyRetreat:
                    return typeof(ModifyRetreat);
                case StatusEffectKey.ModifyMovement:
                    return typeof(ModifyMovement);
                case StatusEffectKey.ModifyEnergyValue:
                    return typeof(ModifyEnergyValue);
                case StatusEffectKey.ModifyAttackCost:
                    return typeof(ModifyAttackCost);
                case StatusEffectKey.ModifyHP:
                    return typeof(ModifyHP);
                case StatusEffectKey.ModifyPrize:
                    return typeof(ModifyPrize);
                case StatusEffectKey.ModifyWeaknessResistance:
                    return typeof(ModifyWeaknessResistance);
                case StatusEffectKey.ModifyType:
                    return typeof(ModifyType);
                case StatusEffectKey.ModifyUsableActions:
                    // These two types are qualified with StatusEffectTypes here and in the
                    // switches below.
                    return typeof(StatusEffectTypes.ModifyUsableActions);
                case StatusEffectKey.ModifyPassiveActions:
                    return typeof(StatusEffectTypes.ModifyPassiveActions);
                case StatusEffectKey.ModifyPlayerLimits:
                    return typeof(ModifyPlayerLimits);
                case StatusEffectKey.ModifyGX:
                    return typeof(ModifyGX);
                case StatusEffectKey.ModifyCardLimits:
                    return typeof(ModifyCardLimits);
                case StatusEffectKey.ModifyStage:
                    return typeof(ModifyStage);
                case StatusEffectKey.ModifyGame:
                    return typeof(ModifyGame);
                case StatusEffectKey.ModifyCoinFlip:
                    return typeof(ModifyCoinFlip);
                case StatusEffectKey.PassiveVisualEffect:
                    return typeof(PassiveVisualEffect);
                case StatusEffectKey.VFXEffect:
                    return typeof(VFXEffect);
                case StatusEffectKey.BlockDamageCounterMovement:
                    return typeof(BlockDamageCounterMovement);
                case StatusEffectKey.ModifyHealing:
                    return typeof(ModifyHealing);
                // NONE is the only key that returns null instead of a type.
                case StatusEffectKey.NONE:
                    return null;
                // A value with no matching case, such as an integer cast to StatusEffectKey that
                // names no member, lands here and throws.
                default:
                    throw new ArgumentOutOfRangeException(nameof(key), key, null);
            }
        }

        /// <summary>
        /// Reads the tag name from an instance, using statusEffectType to choose the cast. If the
        /// key names a different subclass than the object's real type, the as-cast gives null and
        /// the result is an empty string, not an error; an unlisted key throws. Example: a
        /// SpecialConditionEffect keyed SpecialCondition with tag Poison returns Poison.
        /// </summary>
        internal static string GetEffectTagFromEffect(StatusEffect statusEffect)
        {
            switch (statusEffect.statusEffectType)
            {
                case StatusEffectKey.BlockCardActions:
                    return (statusEffect as BlockCardActions)?.effectTag.ToString() ?? "";
                case StatusEffectKey.BlockSubActions:
                    return (statusEffect as BlockSubActionEffects)?.effectTag.ToString() ?? "";
                case StatusEffectKey.BlockStatusEffects:
                    return (statusEffect as BlockStatusEffects)?.effectTag.ToString() ?? "";
                case StatusEffectKey.BlockCardPlay:
                    return (statusEffect as BlockCardPlay)?.effectTag.ToString() ?? "";
                case StatusEffectKey.BlockPlayerInput:
                    return (statusEffect as BlockPlayerInput)?.effectTag.ToString() ?? "";
                case StatusEffectKey.SpecialCondition:
                    return (statusEffect as SpecialConditionEffect)?.effectTag.ToString() ?? "";
                case StatusEffectKey.MatchActionEffects:
                    return ( statusEffect as MatchActionEffects )?.effectTag.ToString() ?? "";
                case StatusEffectKey.KOCountdown:
                    return ( statusEffect as KOCountdown )?.effectTag.ToString() ?? "";
                case StatusEffectKey.EvolveEffects:
                    return ( statusEffect as EvolveEffects )?.effectTag.ToString() ?? "";
                case StatusEffectKey.CardPlayEffects:
                    return ( statusEffect as CardPlayEffects )?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyDamage:
                    return (statusEffect as ModifyDamage)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifySpecialConditions:
                    return (statusEffect as ModifySpecialConditions)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyRetreat:
                    return (statusEffect as ModifyRetreat)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyMovement:
                    return (statusEffect as ModifyMovement)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyEnergyValue:
                    return (statusEffect as ModifyEnergyValue)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyAttackCost:
                    return (statusEffect as ModifyAttackCost)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyHP:
                    return (statusEffect as ModifyHP)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyPrize:
                    return (statusEffect as ModifyPrize)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyWeaknessResistance:
                    return (statusEffect as ModifyWeaknessResistance)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyType:
                    return (statusEffect as ModifyType)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyUsableActions:
                    return (statusEffect as StatusEffectTypes.ModifyUsableActions)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyPassiveActions:
                    return (statusEffect as StatusEffectTypes.ModifyPassiveActions)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyPlayerLimits:
                    return (statusEffect as ModifyPlayerLimits)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyCoinFlip:
                    return (statusEffect as ModifyCoinFlip)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyGX:
                    return (statusEffect as ModifyGX)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyCardLimits:
                    return (statusEffect as ModifyCardLimits)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyStage:
                    return (statusEffect as ModifyStage)?.effectTag.ToString() ?? "";
                case StatusEffectKey.ModifyGame:
                    return (statusEffect as ModifyGame)?.effectTag.ToString() ?? "";
                case StatusEffectKey.PassiveVisualEffect:
                    return (statusEffect as PassiveVisualEffect)?.effectTag.ToString() ?? "";
                case StatusEffectKey.VFXEffect:
                    return (statusEffect as VFXEffect)?.effectTag.ToString() ?? "";
                // This key has no tag, so it returns empty without a cast, both here and in
                // GetEffectTagFromKey.
                case StatusEffectKey.BlockDamageCounterMovement:
                    return string.Empty;
                case StatusEffectKey.ModifyHealing:
                    return (statusEffect as ModifyHealing)?.effectTag.ToString() ?? "";
                // NONE gives an empty name, so GetStatusEffectLocId would produce the lowered key
                // followed by a bare underscore, none_.
                case StatusEffectKey.NONE:
                    return "";
                default:
                    // The message names the unhandled key, which helps when a new enum member
                    // lacks a case.
                    throw new ArgumentOutOfRangeException(nameof(statusEffect.statusEffectType), $"Unhandled StatusEffectKey: {statusEffect.statusEffectType}");
            }
        }

        /// <summary>
        /// Names a stored tag integer for a key without needing an instance. Casting an int to an
        /// enum never fails, so a number with no member comes back as its digits: EvolveEffects
        /// with 9 returns EvolveCoolDown, but with 12 it returns 12.
        /// </summary>
        internal static string GetEffectTagFromKey(StatusEffectKey key, int tagValue)
        {
            switch (key)
            {
                case StatusEffectKey.BlockCardActions:
                    return ((BlockCardActions.EffectTag) tagValue).ToString();
                case StatusEffectKey.BlockSubActions:
                    return ((BlockSubActionEffects.EffectTag)tagValue).ToString();
                case StatusEffectKey.BlockCardPlay:
                    return ((BlockCardPlay.EffectTag)tagValue).ToString();
                case StatusEffectKey.BlockPlayerInput:
                    return ((BlockPlayerInput.EffectTag)tagValue).ToString();
                case StatusEffectKey.SpecialCondition:
                    return ((SpecialConditionEffect.EffectTag) tagValue).ToString();
                case StatusEffectKey.MatchActionEffects:
                    return ( (MatchActionEffects.EffectTag) tagValue ).ToString();
                case StatusEffectKey.KOCountdown:
                    return ( (KOCountdown.EffectTag) tagValue ).ToString();
                case StatusEffectKey.EvolveEffects:
                    return ( (EvolveEffects.EffectTag) tagValue ).ToString();
                case StatusEffectKey.CardPlayEffects:
                    return ( (CardPlayEffects.EffectTag) tagValue ).ToString();
                case StatusEffectKey.ModifyDamage:
                    return ((ModifyDamage.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifySpecialConditions:
                    return ((ModifySpecialConditions.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifyRetreat:
                    return ((ModifyRetreat.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifyMovement:
                    return ((ModifyMovement.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifyEnergyValue:
                    return ((ModifyEnergyValue.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyAttackCost:
                    return ((ModifyAttackCost.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyHP:
                    return ((ModifyHP.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifyPrize:
                    return ((ModifyPrize.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifyWeaknessResistance:
                    return ((ModifyWeaknessResistance.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyType:
                    return ((ModifyType.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyUsableActions:
                    return ((StatusEffectTypes.ModifyUsableActions.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyPassiveActions:
                    return ((StatusEffectTypes.ModifyPassiveActions.EffectTag) tagValue).ToString();
                case StatusEffectKey.ModifyPlayerLimits:
                    return ((ModifyPlayerLimits.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyGX:
                    return ((ModifyGX.EffectTag)tagValue).ToString();
                // BlockStatusEffects sits later in this switch than in the others; case order does
                // not affect the result.
                case StatusEffectKey.BlockStatusEffects:
                    return ((BlockStatusEffects.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyCoinFlip:
                    return ((ModifyCoinFlip.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyCardLimits:
                    return ((ModifyCardLimits.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyStage:
                    return ((ModifyStage.EffectTag)tagValue).ToString();
                case StatusEffectKey.ModifyGame:
                    return ((ModifyGame.EffectTag)tagValue).ToString();
                case StatusEffectKey.PassiveVisualEffect:
                    return ((PassiveVisualEffect.EffectTag)tagValue).ToString();
                case StatusEffectKey.VFXEffect:
                    return ((VFXEffect.EffectTag)tagValue).ToString();
                case StatusEffectKey.BlockDamageCounterMovement:
                    return string.Empty;
                case StatusEffectKey.ModifyHealing:
                    return ((ModifyHealing.EffectTag)tagValue).ToString();
                // Unlike the two switches above, NONE and any unlisted key both return empty here
                // instead of throwing.
                case StatusEffectKey.NONE:
                default:
                    return "";
            }
        }

        /// <summary>
        /// Builds a multi-line dump: four key-value lines, then the affected targets, then the
        /// subclass section from PrintInheritor.
        /// </summary>
        public string Print( bool verbose )
        {
            string message = $"StatusEffectType: {statusEffectType}\n";
            message += $"StatusEffectApplicationType: {statusEffectApplicationType}\n";
            message += $"AllowMultipleOfEffect: {allowMultipleOfEffect}\n";
            message += $"Duration: {duration}\n";
            // Trim drops outer whitespace from the grouping's output and each inner newline gains
            // a tab, so every line sits indented under the heading. For output a\nb\n this appends
            // AffectedTargets:\n\ta\n\tb\n.
            message += "AffectedTargets:\n\t" + affectedTargets.Print(verbose).Trim().Replace("\n", "\n\t") + "\n";
            message += PrintInheritor(verbose);
            return message;
        }

        public bool ShouldOverrideVisualConditions()
        {
            // Both the master flag and the per-aspect flag must be true.
            return overrideVisuals && overrideVisualConditions;
        }

        public bool ShouldOverrideVisualTargets()
        {
            return overrideVisuals && overrideVisualTargets;
        }

        /// <summary>
        /// Returns the explicit locID when it is set. Otherwise it falls back to the derived ID and
        /// passes the applied values through for subclasses that override the derivation.
        /// </summary>
        public string GetLocId( int appliedStatusIntValue = 0, string appliedStatusStringValue = "" )
        {
            if ( !string.IsNullOrEmpty( locID ) )
            {
                return locID;
            }
            return GetStatusEffectLocId( appliedStatusIntValue, appliedStatusStringValue );
        }
        
        protected virtual string GetStatusEffectLocId( int appliedStatusIntValue = 0, string appliedStatusStringValue = "" )
        {
            // The base ignores both parameters and lowercases the key plus the tag name. A
            // SpecialConditionEffect keyed SpecialCondition with tag Poison gives
            // specialcondition_poison.
            return ( statusEffectType.ToString() + "_" + GetEffectTagFromEffect( this ) ).ToLower();
        }

        /// <summary>
        /// Base effects count as negative: this returns false, so IsNegativeEffect returns true
        /// unless a subclass such as ModifyCoinFlip overrides this method.
        /// </summary>
        public virtual bool IsPositiveEffect()
        {
            return false;
        }

        /// <summary>
        /// Defined as the negation, so overriding only IsPositiveEffect keeps the pair consistent;
        /// an effect can be both or neither only if this is overridden too.
        /// </summary>
        public virtual bool IsNegativeEffect()
        {
            return !IsPositiveEffect();
        }

        /// <summary>
        /// Delegates to MatchUtils with affectConditions, so the result rests entirely on how that
        /// helper judges the list against the entity and state.
        /// </summary>
        internal bool SatisfiesAffectConditions( MatchEntity selfEntity, StateInformation stateInformation )
        {
            return MatchUtils.AllConditionalVariablesPassed( selfEntity, stateInformation, affectConditions );
        }

        /// <summary>
        /// Same check against visualConditions; ShouldOverrideVisualConditions is a separate flag
        /// and is not consulted here.
        /// </summary>
        internal bool SatisfiesVisualConditions( MatchEntity selfEntity, StateInformation stateInformation)
        {
            return MatchUtils.AllConditionalVariablesPassed( selfEntity, stateInformation, visualConditions );
        }

        /// <summary>
        /// Clones by serializing to JSON and deserializing into GetType(), so the copy keeps its
        /// subclass and gets newly built lists and groupings instead of sharing the original's.
        /// Only what the serializer settings write is carried over.
        /// </summary>
        public StatusEffect DeepCopy()
        {
            // Writing uses SerializeResolver.settings and reading uses
            // DeserializeResolver.settings; the type argument comes from the instance, not from
            // statusEffectType.
            return (StatusEffect)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(this, SerializeResolver.settings), this.GetType(), DeserializeResolver.settings);
        }
    }
}
