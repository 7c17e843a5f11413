/*
 * Gathers status effects for a card entity. It can return all applied effects, the active passive
 * or triggered ones, or those that originate from the entity. The originating queries can be
 * narrowed by application type or by an effect Type. Every query takes StateInformation, and
 * several also take the match entity's applied-effect list. GetStatusEffectsBasedOnFilter works
 * from a list of passive effects and a filter. UpdateAndReturnCachedListOfPassiveStatusEffects
 * refreshes a retained list from passive actions and returns a list. Two getters return the
 * retained passive and triggered passive lists.
 */
using System;
using System.Collections.Generic;

namespace MatchLogic;

public interface ICardEntityGetStatusEffects
{
    public List<AppliedStatusEffect> GetAllAppliedStatusEffects(CardEntity cardEntity,
        List<AppliedStatusEffect> matchEntityAppliedStatusEffects, StateInformation stateInformation);
    public List<AppliedStatusEffect> GetActivePassiveStatusEffects(CardEntity cardEntity,
        StateInformation stateInformation, bool useVisualOverride = false);
    public List<AppliedStatusEffect> GetActiveTriggeredStatusEffects(CardEntity cardEntity,
        StateInformation stateInformation);
    /// <summary>
    /// The optional flags default to useVisualOverride false, checkIfOutOfPlay true and
    /// includeDisabled false. Callers that want out-of-play or disabled effects treated differently
    /// must pass the flags.
    /// </summary>
    public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntity(CardEntity cardEntity, List<AppliedStatusEffect> matchEntityAppliedStatusEffects,
        StateInformation stateInformation, bool useVisualOverride = false, bool checkIfOutOfPlay = true, bool includeDisabled = false);

    public List<AppliedStatusEffect>
        GetStatusEffectsOriginatingFromEntityByApplicationType(CardEntity cardEntity,
            List<AppliedStatusEffect> matchEntityAppliedStatusEffects, 
            StatusEffectApplicationType statusEffectApplicationType,
            StateInformation stateInformation, bool checkIfOutOfPlay = true);
    public List<AppliedStatusEffect> GetStatusEffectsOriginatingFromEntityByType(CardEntity cardEntity,
        List<AppliedStatusEffect> matchEntityAppliedStatusEffects, Type effectType, StateInformation stateInformation,
        bool checkIfOutOfPlay = true);

    /// <summary>
    /// applicationType defaults to NONE and effectType to null when a caller filters only by the
    /// filter object.
    /// </summary>
    public List<AppliedStatusEffect> GetStatusEffectsBasedOnFilter(CardEntity cardEntity,
        List<CardEntity.PassiveEffect>  passiveEffects, StateInformation stateInformation,
        DetermineStatusEffectsFilter filter, StatusEffectApplicationType statusEffectApplicationType = StatusEffectApplicationType.NONE, Type effectType = null);

    public List<CardEntity.PassiveEffect> UpdateAndReturnCachedListOfPassiveStatusEffects(CardEntity cardEntity,
        List<CardEntity.PassiveEffect> retainedList, List<IPassiveAction> actions, StateInformation stateInformation);

    List<CardEntity.PassiveEffect> GetRetainedListOfPassiveEffects();

    List<CardEntity.PassiveEffect> GetRetainedListOfTriggeredPassiveEffects();
}
