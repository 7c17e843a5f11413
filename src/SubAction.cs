/*
 * Abstract base for one step of an action: subclasses implement RunSubAction, GetLocParams and
 * GetSubActionType. ValidateConditions evaluates the step's conditions in order against the match
 * operation and stores each passing value as data for the current sub-action. The name, notes,
 * editor settings and condition list are serialized with the step.
 */
namespace MatchLogic
{
  using System.Collections.Generic;
  using Newtonsoft.Json;
  using System;

[Serializable]
  public abstract class SubAction
  {
    [JsonProperty]
    public bool doesNotInterruptSelection;
    [JsonProperty]
    public string subActionName = string.Empty;
    [JsonProperty]
    public string notes = string.Empty;
    [JsonProperty]
    public string editorSettings = string.Empty;
    [JsonProperty]
    public List<ConditionalVariable> conditions = new List<ConditionalVariable>();

    /// <summary>
    /// Implemented by each concrete step; it receives the parent action, the acting entity and the
    /// shared state.
    /// </summary>
    public abstract bool RunSubAction(
      MatchAction parentAction,
      MatchEntity selfEntity,
      StateInformation stateInformation);

    internal abstract List<System.Tuple<string, string>> GetLocParams();

    public abstract SubActionType GetSubActionType();

    public bool ValidateConditions(MatchEntity selfEntity, StateInformation stateInformation)
    {
      PelnetorServiceLogger.Log("\tValidate conditions for sub action: " + this.subActionName, PelnetorServiceLogger.LogLevel.LOG);
      MatchOperation matchOperation = stateInformation.matchOperation;

      // Cleared first so values from an earlier sub-action do not carry over; after a failure the
      // list holds only the values of conditions that passed before it.
      matchOperation.ConditionalVariableDataDefinedInCurrentSubAction.Clear();
      for (int index = 0; index < this.conditions.Count; ++index)
      {
        ConditionalVariableValue conditionalVariableValue = this.conditions[index].EvaluateConditionalVariable(selfEntity, stateInformation);
        // Stops at the first false condition, so later conditions are not evaluated; with no
        // conditions the method returns true and leaves an empty list.
        if (!conditionalVariableValue.isTrue)
        {
          PelnetorServiceLogger.Log(string.Format("\tFailed conditions[{0}] for SubAction: {1} notes:{2} ", index, this.subActionName, this.conditions[index].notes), PelnetorServiceLogger.LogLevel.LOG);
          return false;
        }
        // Stored in the same order as the conditions list.
        matchOperation.ConditionalVariableDataDefinedInCurrentSubAction.Add(conditionalVariableValue);
      }
      return true;
    }

    /// <summary>
    /// Plain holder of a sub-action type and two entity IDs, with no logic.
    /// </summary>
    public class SubActionDataObject
    {
      public SubAction.SubActionType SubActionType;
      public string FromEntityId;
      public string ToEntityId;
    }

    public enum SubActionType
    {
      /// <summary>
      /// The numbers are explicit, include negative members below NONE and skip 12 and 23, so any
      /// stored numeric value depends on each number staying fixed.
      /// </summary>
      AllSubActions = -3, // 0xFFFFFFFD
      OnlyEffects = -2, // 0xFFFFFFFE
      OnlyDamage = -1, // 0xFFFFFFFF
      NONE = 0,
      Damage = 1,
      AttachCards = 2,
      CreateTrigger = 3,
      EvolveCard = 4,
      MoveCards = 5,
      RevealCards = 6,
      SetMetaData = 7,
      ShuffleCards = 8,
      SwapCards = 9,
      UpdateDuration = 10, // 0x0000000A
      EndAction = 11, // 0x0000000B
      GoToSwitch = 13, // 0x0000000D
      ApplyStatusEffect = 14, // 0x0000000E
      EndGame = 15, // 0x0000000F
      ResolveDamage = 16, // 0x00000010
      RemoveStatusEffect = 17, // 0x00000011
      CoinFlip = 18, // 0x00000012
      DamageCounters = 19, // 0x00000013
      Heal = 20, // 0x00000014
      Knockout = 21, // 0x00000015
      PickEntities = 22, // 0x00000016
      ClientUITrigger = 24, // 0x00000018
      SaveVariable = 25, // 0x00000019
      ResolveKnockOut = 26, // 0x0000001A
      AddAction = 27, // 0x0000001B
      EndTurn = 28, // 0x0000001C
      RockPaperScissors = 29, // 0x0000001D
      SetPlayerData = 30,
      ForEachEntity = 31, // 0x0000001F
      ResetGame = 32, // 0x00000020
      SetActionData = 33, // 0x00000021
      PlayEffect = 34, // 0x00000022
      UpdateStatusEffectActivation = 35, // 0x00000023
      FlipCoinsAndDealDamage = 36, // 0x00000024
    }
  }
}
