/*
 * Records status effects applied to entities during an action. Each delta holds the card address,
 * the effect, a duration and a computed condition value. AddStatusEffectEntity derives that value
 * from a board modifier, stores the delta and marks the entity as updated. RemoveEntity and
 * Privatize take deltas back out by entity ID, and PrintInheritor renders them. A knockout is
 * reported as possible unless any delta blocks card actions or is an evolve cooldown.
 */
namespace MatchLogic
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using Newtonsoft.Json;
  using Utils;

[Serializable]
  public class ApplyStatusEffectModification : ActionModification
  {
    [JsonProperty] public List<ApplyStatusEffectDelta> applyStatusEffectDeltas = new List<ApplyStatusEffectDelta>();

    [JsonConstructor]
    public ApplyStatusEffectModification()
    {
    }

    public ApplyStatusEffectModification(
      MatchAction modificationAction,
      MatchEntity modificationEntity,
      string actionProcessID,
      string subActionProcessID)
      : base(modificationAction.actionGuid, modificationEntity.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
    {
    }

    public void AddStatusEffectEntity(
      MatchEntity entity,
      AppliedStatusEffect appliedStatusEffect,
      PlayerDuration duration,
      StateInformation stateInformation)
    {
      // For a non-card entity this yields null, which is passed on unchanged to the board's
      // modifier lookup.
      CardEntity entityToBeAfflicted = entity as CardEntity;
      int conditionValue = this.DetermineStatusEffectValue(stateInformation, entityToBeAfflicted, appliedStatusEffect);
      this.applyStatusEffectDeltas.Add(new ApplyStatusEffectDelta(entity, appliedStatusEffect, duration, conditionValue, stateInformation));
      this.AddUpdatedEntity(entity);
    }

    private int DetermineStatusEffectValue(StateInformation stateInformation, CardEntity entityToBeAfflicted, AppliedStatusEffect effect)
    {
        // The working board computes a modifier value for this effect and target, starting from
        // the effect's own intVal.
        int possibleConditionValue = stateInformation.matchOperation.workingBoard.GetModifierValueForAppliedSpecialCondition(stateInformation, entityToBeAfflicted, effect, effect.intVal);

        // Takes the larger of the two values: with intVal 2, a board value of 3 gives 3 and a
        // board value of 1 gives 2, so the result never drops below intVal.
        return effect.intVal < possibleConditionValue
        ? possibleConditionValue
        : effect.intVal;
      }

    public void RemoveEntity(string deltaID)
    {
      this.RemoveUpdatedEntity(deltaID);
      // Removes only the first delta with the ID; the ID must have a delta, since a -1 index from
      // FindIndex is rejected by RemoveAt.
      int index = this.applyStatusEffectDeltas.FindIndex(x => x.cardAddress.entityID == deltaID);
      this.applyStatusEffectDeltas.RemoveAt(index);
    }

    public override void Privatize(
      bool p1InSetup,
      bool p2InSetup,
      bool isPlayer1,
      List<MatchEntity> entitiesToUpdate,
      List<string> hiddenEffects)
    {
      if (hiddenEffects.Count <= 0)
        return;
      // Removal is done in a second pass so the list is not changed while foreach walks it.
      List<string> stringList = new List<string>();
      foreach (ApplyStatusEffectDelta applyStatusEffectDelta in this.applyStatusEffectDeltas)
      {
        if (hiddenEffects.Contains(applyStatusEffectDelta.cardAddress.entityID))
          stringList.Add(applyStatusEffectDelta.cardAddress.entityID);
      }
      foreach (string entityId in stringList)
        this.RemoveEntity(entityId);
    }

    public override string PrintInheritor(MatchBoard board, bool verbose)
    {
      var stringBuilder = new StringBuilder();
      if (this.applyStatusEffectDeltas.Count > 0)
      {
        stringBuilder.AppendLine("ApplyStatusEffectDeltas:");
        for (int index = 0; index < this.applyStatusEffectDeltas.Count; ++index)
        {
          stringBuilder.AppendLine("-ApplyStatusEffectDelta " + index.ToString() + "-");
          stringBuilder.AppendLine("\t" + this.applyStatusEffectDeltas[index].Print(board, verbose).Trim().Replace("\n", "\n\t"));
        }
      }
      return stringBuilder.ToString();
    }

    public override bool PossibleToCauseKnockoutWithModification()
    {
      // One BlockCardActions delta or one EvolveEffects delta tagged EvolveCoolDown is enough to
      // return false; an empty list returns true.
      if (this.applyStatusEffectDeltas.Any<ApplyStatusEffectDelta>(delta => delta.appliedStatusEffect.statusEffect is BlockCardActions) || this.applyStatusEffectDeltas.Any<ApplyStatusEffectDelta>(delta =>
      {
        if (!(delta.appliedStatusEffect.statusEffect is EvolveEffects statusEffect))
          return false;
        return statusEffect.effectTag == EvolveEffects.EffectTag.EvolveCoolDown;
        }))
        return false;
      return true;
    }

    [Serializable]
    public class ApplyStatusEffectDelta
    {
      [JsonProperty]
      public CardAddress cardAddress;
      [JsonProperty]
      public AppliedStatusEffect appliedStatusEffect;
      [JsonProperty]
      public PlayerDuration duration;
      /// <summary>
      /// Holds the result of DetermineStatusEffectValue, which may exceed the effect's intVal.
      /// </summary>
      [JsonProperty]
      public int specialConditionValue;

      [JsonConstructor]
      public ApplyStatusEffectDelta()
      {
      }

      public ApplyStatusEffectDelta(
        MatchEntity entity,
        AppliedStatusEffect appliedStatusEffect,
        PlayerDuration duration,
        int specialConditionValue,
        StateInformation stateInformation)
      {
        this.cardAddress = new CardAddress(entity, stateInformation);
        this.appliedStatusEffect = appliedStatusEffect;
        this.duration = duration;
        this.specialConditionValue = specialConditionValue;
      }

      public string Print(MatchBoard board, bool verbose)
      {
        string str = "";
        if (board.GetEntityByID(this.cardAddress.entityID) is CardEntity cardEntity)
          str = "CardName: " + cardEntity.cardName + " (" + cardEntity.cardSourceID + ")\n";
        // Duration and SpecialConditionValue always print; the effect's own text is tab-indented
        // beneath them.
        return str + (verbose ? "EntityID: " + this.cardAddress.entityID + "\n" : string.Empty) + string.Format("Duration: {0}\n", this.duration) + string.Format("SpecialConditionValue: {0}\n", this.specialConditionValue) + "AppliedStatusEffect:\n\t" + this.appliedStatusEffect.Print(board, verbose).Trim().Replace("\n", "\n\t");
      }
    }
  }
}
