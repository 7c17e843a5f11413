/*
 * Records one status effect applied from an origin entity to a target, and pairs it with a
 * strongly typed view of the underlying StatusEffect. The constructors call
 * ConstructAppliedStatusEffect first, which fills the ids, ownership, turn and ordering fields
 * from the board state. They then compute intVal and strVal from the StatusEffect and cache them.
 * Later calls read those cached values: GetLocId chooses localization suffixes from them, and
 * Print shows them. applicationID joins action name, effect type and tag, and
 * CheckForDuplicateStatusEffect matches on it alone. All state lives in JsonProperty fields, so
 * every value set here is written out when the object is serialized.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MatchLogic
{
    /// <summary>
    /// A <see cref="AppliedStatusEffect"/> with additional typing for the underlying 
    /// <see cref="StatusEffect"/>, which will enable strong typed-processing.
    /// </summary>
    /// Primarily for use in <see cref="EntityIterator"/>s.
    /// <typeparam name="T"><see cref="AppliedStatusEffect"/>'s underlying <see cref="StatusEffect"/>.</typeparam>
    public class TypedAppliedStatusEffect<T> where T : StatusEffect
    {
                
        /// <returns>
        /// New instance of <see cref="AppliedStatusEffect"/>.
        /// </returns>
        /// <param name="appliedStatusEffect">See <see cref="AppliedStatusEffect"/>.</param>
        /// <param name="correspondingStatusEffect">See <see cref="StatusEffect"/>.</param>
        public static TypedAppliedStatusEffect<T> GetInstance(AppliedStatusEffect appliedStatusEffect, T correspondingStatusEffect)
        {
            // The constructor is private, so this factory is the only way to build an instance
            // from outside the class. It stores both references as given, with no check that they
            // belong together.
            return new TypedAppliedStatusEffect<T>(appliedStatusEffect, correspondingStatusEffect);
        }

        private TypedAppliedStatusEffect(AppliedStatusEffect appliedStatusEffect, T correspondingStatusEffect)
        {
            this.AppliedStatusEffect = appliedStatusEffect;
            this.TypedStatusEffect = correspondingStatusEffect;
        }

        /// <summary>See <see cref="AppliedStatusEffect"/>.</summary>
        public AppliedStatusEffect AppliedStatusEffect { get; private set; }
        /// <summary>See <see cref="StatusEffect"/>.</summary>
        public T TypedStatusEffect { get; private set; }
        
        /// <summary>
        /// Value equality over both wrapped parts. A subclass instance never equals a base
        /// instance, because the runtime types must match exactly.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }
            var cast = (TypedAppliedStatusEffect<T>)obj;
            // AppliedStatusEffect does not override Equals, so its half of the test is reference
            // identity. The typed half uses whatever Equals the StatusEffect type provides.
            return cast.AppliedStatusEffect.Equals(this.AppliedStatusEffect) && 
                   cast.TypedStatusEffect.Equals(this.TypedStatusEffect);
        }

        public override int GetHashCode()
        {
            // A null AppliedStatusEffect adds 0, and EqualityComparer<T>.Default gives 0 for a
            // null T. Equal pairs hash alike because both parts feed the same Equals used above.
            return ((this.AppliedStatusEffect != null ? this.AppliedStatusEffect.GetHashCode() : 0) * 397) ^ 
                   (EqualityComparer<T>.Default.GetHashCode(TypedStatusEffect));
        }
    }
    
    /// <summary>
    /// A status effect together with the context of one application: who applied it, to whom, from
    /// which action, on which turn, and with which cached values.
    /// </summary>
    public class AppliedStatusEffect
    {
        #region Public Types and Members
                        
        /// <summary>
        /// If no id is passed in, ConstructAppliedStatusEffect replaces this empty default with a
        /// new GUID.
        /// </summary>
        [JsonProperty]
        public string effectID = "";

        [JsonProperty]
        public StatusEffect statusEffect;

        [JsonProperty]
        public PlayerDuration remainingDuration;

        [JsonProperty]
        public ActionType actionType;

        [JsonProperty]
        public string actionName = "";

        [JsonProperty]
        public string actionSourceID;

        /// <summary>
        /// Built as actionName_statusEffectType_tag. For example, action "Guard" with a ModifyHP
        /// effect gives "Guard_ModifyHP_" followed by the effect's tag. Duplicate detection uses
        /// this key.
        /// </summary>
        [JsonProperty]
        public string applicationID = "";

        /// <summary>
        /// Holds the target's id instead of the origin's when the StatusEffect sets
        /// overrideOriginWithTarget.
        /// </summary>
        [JsonProperty]
        public string appliedByEntityID = "";

        [JsonProperty]
        public string appliedToEntityID = "";

        /// <summary>
        /// The cached result of StatusEffect.GetIntValue. It is computed at construction and
        /// refreshed only by CalculateAndCacheStatusEffectIntValue. GetLocId reads it to pick the
        /// _increase, _decrease and _multiple suffixes.
        /// </summary>
        [JsonProperty]
        public int intVal;

        /// <summary>
        /// The cached result of StatusEffect.GetStrValue. An empty value makes GetLocId add "_free"
        /// for ModifyAttackCost, and makes Print omit the StrVal line.
        /// </summary>
        [JsonProperty]
        public string strVal = "";

        /// <summary>
        /// Set to true at construction only when the effect's activation is Immediate.
        /// IsEffectActive requires it.
        /// </summary>
        [JsonProperty]
        public bool activated;
        
        [JsonProperty]
        public int turnApplied;

        [JsonProperty]
        public bool appliedByPlayer1;

        /// <summary>
        /// Stays -1 until ConstructAppliedStatusEffect copies the board's iterationOfAllActions
        /// counter into it.
        /// </summary>
        [JsonProperty]
        public int orderEffectAppliedInGame = -1;

        /// <summary> Whether or not the status effect is enabled and calculation can occur. Primarily for Onces effects after they have been used once. Set to false to disable. </summary>
        [JsonProperty]
        public bool effectEnabled = true;
        
        #endregion
        
        /// <summary>
        /// Runs none of the construction logic. Ids, applicationID, turnApplied and the cached
        /// values keep their initializers unless something else assigns them.
        /// </summary>
        public AppliedStatusEffect() { }

        // This is the constructor that should be used by all effects.
        public AppliedStatusEffect(MatchEntity origin, MatchEntity target, StatusEffect statusEffect, PlayerDuration remainingDuration,
            StateInformation stateInformation, string effectId, string actionName, string actionSourceID, ActionType actionType,
            List<CardEntity.PassiveEffect> retainedList, CardEntity.PassiveEffect passiveEffect, int overrideTurnApplied = -1)
        {
            // Fields must be filled first, because the value calculation below reads
            // this.statusEffect and the StatusEffect assigned here.
            ConstructAppliedStatusEffect(origin, target, statusEffect, remainingDuration, stateInformation, effectId, actionName, actionSourceID, actionType, overrideTurnApplied);

            passiveEffect.appliedPassiveEffect = this; // Link PassiveEffect to created AppliedStatusEffect for easier art attachment
            // The caller's list now holds the passive effect, and the passive effect points back
            // to this instance.
            retainedList.Add(passiveEffect);

            // This runs last so that GetIntValue and GetStrValue see a fully constructed effect.
            CalculateAndCacheStatusEffectValues(origin, target, stateInformation);
        }

        public AppliedStatusEffect(MatchEntity origin, MatchEntity target, StatusEffect statusEffect, PlayerDuration remainingDuration,
            StateInformation stateInformation, string effectId, string actionName, string actionSourceID, ActionType actionType, int overrideTurnApplied = -1)
        {
            ConstructAppliedStatusEffect(origin, target, statusEffect, remainingDuration, stateInformation, effectId, actionName, actionSourceID, actionType, overrideTurnApplied);

            CalculateAndCacheStatusEffectValues(origin, target, stateInformation);
        }

        #region Construction and Caching House Keeping
        /// <summary>
        /// The int value is cached before the string value. Each one overwrites its field.
        /// </summary>
        private void CalculateAndCacheStatusEffectValues(MatchEntity origin, MatchEntity target, StateInformation stateInformation)
        {
            CalculateAndCacheStatusEffectIntValue(origin, target, stateInformation);
            CalculateAndCacheStatusEffectStringValue(origin, target, stateInformation);
        }

        private void ConstructAppliedStatusEffect(MatchEntity origin, MatchEntity target, StatusEffect statusEffect, PlayerDuration remainingDuration,
            StateInformation stateInformation, string effectId, string actionName, string actionSourceID, ActionType actionType, int overrideTurnApplied = -1)
        {            
            if (string.IsNullOrEmpty(effectId)) // Generate a unique id to track effect if one wasn't provided
            {
                this.effectID = Guid.NewGuid().ToString();
            }
            else // Otherwise, set the effect id to the passed in effect id.
            {
                this.effectID = effectId;
            }


            // applicationID starts as "", so on a fresh instance this always runs unless
            // actionName is null. In that case the key stays "", and it matches every other effect
            // whose key is also "".
            if (string.IsNullOrEmpty(applicationID) && actionName != null)
            {
                this.applicationID = actionName + "_" + statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect);
            }

            this.actionType = actionType;
            this.actionName = actionName;
            this.actionSourceID = actionSourceID;
            // appliedByEntityID can differ from the origin, while ownership below is still decided
            // from the origin entity.
            this.appliedByEntityID = statusEffect.overrideOriginWithTarget ? target.entityID : origin.entityID;
            this.appliedToEntityID = target.entityID;
            this.statusEffect = statusEffect;
            this.remainingDuration = remainingDuration;
            // -1 means no override was given, so the turn comes from the board's TotalTurnCount
            // metadata. An explicit override of -1 therefore cannot be expressed.
            this.turnApplied = overrideTurnApplied != -1 ? overrideTurnApplied : stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.TotalTurnCount);
            // Only Immediate effects start activated. Any other activation leaves activated false
            // until code elsewhere sets it.
            this.activated = statusEffect.activation == StatusEffectActivation.Immediate;

            // startDisabled overrides the default effectEnabled = true. The effect is still built
            // and its values are cached.
            if (statusEffect.startDisabled)
            {
                effectEnabled = false;
            }

            // static method override manually construct h effect but want (sometimes) to keep the player2 who triggered h as the owner
            // without this check local client values could differ from network client due to check inside EffectAppliesToOpponent 
            if (origin is BoardEntity || (origin is CardEntity {currentPos: BoardPos.BoardStadium} ))
                this.appliedByPlayer1 = stateInformation.matchOperation.workingBoard.boardEntity.GetMetaData<int>(MetaDataKey.GameCurrentPlayer) == 1;
            else
                this.appliedByPlayer1 = origin.isPlayer1;

            // Records the board-wide action counter at the moment of construction. This lets
            // effects be ordered by when they were applied.
            this.orderEffectAppliedInGame = stateInformation.matchOperation.workingBoard.iterationOfAllActions;
        }

        #endregion


        #region Public Functions

        /// <summary>
        /// Has no effect unless the StatusEffect sets disableAfterUse. Once disabled here, nothing
        /// in this class turns the effect back on.
        /// </summary>
        public void SetEffectUsed()
        {
            if (statusEffect.disableAfterUse)
            {
                effectEnabled = false;
            }
        }

        public bool IsEffectActive(bool includeDisabled = false)
        {
            // | binds tighter than &&, so this reads as statusEffect != null && activated &&
            // (effectEnabled | includeDisabled). includeDisabled therefore bypasses only the
            // enabled check and never the activated check.
            return statusEffect != null && activated && effectEnabled | includeDisabled;
        }

        /// <summary>
        /// Builds a multi-line description. The card name lines appear only when the referenced
        /// entity resolves to a CardEntity on the given board, and verbose adds the raw ids. The
        /// nested StatusEffect output is trimmed, and every line of it is indented with one tab.
        /// </summary>
        public string Print(MatchBoard board, bool verbose)
        {
            string appliedByCardNameStr = "";
            var appliedByCard = board.GetEntityByID(this.appliedByEntityID) as CardEntity;
            if (appliedByCard != null)
            {
                appliedByCardNameStr = "AppliedByCardName: " + appliedByCard.cardName + " (" + appliedByCard.cardSourceID + ")\n";
            }
            string appliedToCardNameStr = "";
            var appliedToCard = board.GetEntityByID(this.appliedToEntityID) as CardEntity;
            if (appliedToCard != null)
            {
                appliedToCardNameStr = "AppliedToCardName: " + appliedToCard.cardName + " (" + appliedToCard.cardSourceID + ")\n";
            }
            return (verbose ? "EffectID: " + this.effectID + "\n" : "") +
                                $"RemainingDuration: {this.remainingDuration}\n" +
                                appliedByCardNameStr +
                            (verbose ? "AppliedByEntityID: " + this.appliedByEntityID + "\n" : "") +
                            appliedToCardNameStr +
                            (verbose ? "AppliedToEntityID: " + this.appliedToEntityID + "\n" : "") +
                            $"IntVal: {this.intVal}\n" +
                            (!string.IsNullOrEmpty(this.strVal) ? "StrVal: " + this.strVal + "\n" : "") +
                "StatusEffect:\n" +
                ("\t" + this.statusEffect.Print(verbose).Trim().Replace("\n", "\n\t"));
        }

        /// <summary>
        /// Parameters are collected in a fixed order: the affected-target filter params under the
        /// "effectaffected" prefix, then the effect's own params. Each LocDynamicVariableOverride
        /// is then applied in list order to the collected list, so a later override sees changes
        /// made by an earlier one.
        /// </summary>
        public List<Tuple<string, string>> GetLocParams()
        {
            List<Tuple<string, string>> locParams = new List<Tuple<string, string>>();
            locParams.AddRange(statusEffect.affectedTargets.GetFilterLocParams("effectaffected"));

            // Dynamic cards
            locParams.AddRange(statusEffect.GetLocParams());

            if (statusEffect.locDynamicVariableOverrides != null)
            {
                foreach (LocDynamicVariableOverride overrideData in statusEffect.locDynamicVariableOverrides)
                {
                    overrideData.OverrideLocParams(locParams);
                }
            }

            return locParams;
        }

        /// <summary>
        /// Returns a Loc tag for a given status effect, can be altered with parameters
        /// </summary>
        /// <returns></returns>
        public string GetLocId()
        {
            // Use the base classes loc id if it's set.
            if (!string.IsNullOrEmpty(statusEffect.locID))
            {
                return statusEffect.locID;
            }

            // Apart from ModifyDamage and ModifyPrize, which delegate to the StatusEffect, every
            // key built below is the effect type and its tag joined by "_", lowercased, plus
            // case-specific suffixes.
            switch (statusEffect.statusEffectType)
            {
                // The key gets a suffix for the blocked sub-action kind. It then adds
                // "_actions_conditions" for Ability or Attack blocks, or "_conditions" when
                // incoming conditions exist; it never adds both. For example, OnlyDamage with
                // blockedActionType Attack gives
                // "blocksubactions_<tag>_damage_actions_conditions".
                case StatusEffectKey.BlockSubActions:
                    // subactions method targetting - new syntax
                    if (statusEffect is BlockSubActionEffects subActionEffect)
                    {
                        string blockedSubActions = "";
                        switch (subActionEffect.blockedSubActionType)
                        {
                            case SubAction.SubActionType.AllSubActions:
                                blockedSubActions = "_allsubactions";
                                break;
                            case SubAction.SubActionType.OnlyEffects:
                                blockedSubActions = "_onlyeffects";
                                break;
                            case SubAction.SubActionType.OnlyDamage:
                            // OnlyDamage and Damage share the same "_damage" suffix.
                            case SubAction.SubActionType.Damage:
                                blockedSubActions = "_damage";
                                break;
                            case SubAction.SubActionType.DamageCounters:
                                blockedSubActions = "_damagecounters";
                                break;
                            case SubAction.SubActionType.Heal:
                                blockedSubActions = "_heal";
                                break;
                            default:
                                blockedSubActions = "_default";
                                break;
                        }

                        string blockedActionType = "";
                        string condition = "";

                        if (subActionEffect.blockedActionType == ActionType.Ability || subActionEffect.blockedActionType == ActionType.Attack)
                        {
                            blockedActionType = "_actions_conditions";
                        }
                        else if ((subActionEffect.incomingConditions?.Count ?? 0) > 0)
                        {
                            condition = "_conditions";
                        }

                        return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + blockedSubActions + blockedActionType + condition).ToLower();
                    }
                    // The type key matched, but the object is not the expected subclass. Control
                    // breaks out of the switch, and the method returns "".
                    break;
                case StatusEffectKey.BlockStatusEffects:
                    if (statusEffect is BlockStatusEffects blockStatusEffects)
                    {
                        // "_any" is used only when no specific enum value is set (0) and the
                        // blocked class is SpecialCondition. Because the suffix is already
                        // lowercase, appending it after ToLower gives the same result as appending
                        // it before.
                        var any = blockStatusEffects.statusEffectEnumValue == 0 && blockStatusEffects.statusEffectClass == StatusEffectKey.SpecialCondition ? "_any" : "";
                        // support incoming conditions
                        if ((blockStatusEffects.incomingConditions?.Count ?? 0) > 0)
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + any + "_conditions").ToLower();
                        }
                        else
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower() + any;
                        }
                    }
                    break;
                case StatusEffectKey.ModifyAttackCost:
                    // An empty cached strVal selects the "_free" variant of the key.
                    if (statusEffect is ModifyAttackCost && strVal == "")
                    {
                        return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_free").ToLower();
                    }
                    return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower();
                case StatusEffectKey.ModifyHP:
                    if (statusEffect is ModifyHP modifyHp
                        && modifyHp.effectTag == ModifyHP.EffectTag.ModifyHP)
                    {
                        // A cached intVal of 0 counts as a decrease. Only values above 0 select
                        // "_increase".
                        if (intVal > 0)
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_increase").ToLower();
                        }
                        else
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_decrease").ToLower();
                        }
                    }
                    return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower();
                case StatusEffectKey.ModifyRetreat:
                    if (statusEffect is ModifyRetreat modifyRetreat
                        && modifyRetreat.effectTag == ModifyRetreat.EffectTag.ModifyRetreatCost)
                    {
                        if (intVal > 0)
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_increase").ToLower();
                        }
                        else
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_decrease").ToLower();
                        }
                    }
                    return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower();
                case StatusEffectKey.ModifyWeaknessResistance:
                    if (statusEffect is ModifyWeaknessResistance ModifyWeaknessResistance)
                    {
                        // Setting the resistance or weakness type to an empty energy list selects
                        // the "_none" variant. Any non-empty list uses the plain key.
                        if (ModifyWeaknessResistance.effectTag == ModifyWeaknessResistance.EffectTag.SetResistanceType && ModifyWeaknessResistance.energyTypes.Count == 0)
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_none").ToLower();
                        }
                        else if (ModifyWeaknessResistance.effectTag == ModifyWeaknessResistance.EffectTag.SetWeaknessType && ModifyWeaknessResistance.energyTypes.Count == 0)
                        {
                            return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect) + "_none").ToLower();
                        }
                        return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower();
                    }
                    break;
                case StatusEffectKey.ModifyDamage:
                case StatusEffectKey.ModifyPrize:
                    // These types build their own key from the cached intVal.
                    return statusEffect.GetLocId(intVal);
                case StatusEffectKey.SpecialCondition:
                    if (statusEffect is SpecialConditionEffect specialCondition)
                    {
                        string locID = (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower();

                        switch (specialCondition.effectTag)
                        {
                            case SpecialConditionEffect.EffectTag.Poison:
                            case SpecialConditionEffect.EffectTag.Sleep:
                                // For example, poison with a cached intVal of 2 gives
                                // "specialcondition_<tag>_multiple". A value of 1 or less keeps
                                // the plain key.
                                if (intVal > 1)
                                {
                                    locID += "_multiple";
                                }
                                break;
                        }

                        return locID;
                    }
                    break;
                default:
                    return (statusEffect.statusEffectType.ToString() + "_" + StatusEffect.GetEffectTagFromEffect(statusEffect)).ToLower();
            }

            // Reached only when a type key matched but the subclass check failed.
            return "";
        }

        /// <summary>
        /// Matches on applicationID alone, so two effects from the same action, type and tag count
        /// as duplicates whatever their values or targets. An empty list gives false. If this
        /// instance is already in the list, the result is true.
        /// </summary>
        public bool CheckForDuplicateStatusEffect(List<AppliedStatusEffect> activeStatusEffects)
        {
            // Check if the status effect already exists. This is primarily for "instead" type effects to prevent multiple status effects of the same type from stacking
            foreach (var possibleDuplicateEffect in activeStatusEffects)
            {
                if (possibleDuplicateEffect.applicationID == this.applicationID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Overwrites the cached intVal with a fresh calculation. GetLocId and Print use whatever
        /// value was cached last.
        /// </summary>
        public int CalculateAndCacheStatusEffectIntValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            intVal = statusEffect.GetIntValue(statusEffectOrigin, statusEffectOwner, state);
            return intVal;
        }

        /// <summary>
        /// Overwrites the cached strVal. This in turn changes whether GetLocId picks the "_free"
        /// key for ModifyAttackCost.
        /// </summary>
        public string CalculateAndCacheStatusEffectStringValue(MatchEntity statusEffectOrigin, MatchEntity statusEffectOwner, StateInformation state)
        {
            strVal = statusEffect.GetStrValue(statusEffectOrigin, statusEffectOwner, state);
            return strVal;
        }

        #endregion
    }
}
