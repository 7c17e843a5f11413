/*
 * Collects per-entity records of status effects being activated during an action, each pairing a
 * card address with the effect. AddStatusEffectEntity adds a delta only for an active effect and
 * registers the entity as updated on the base. RemoveEntity undoes both steps. Privatize strips
 * deltas whose entity ID is on the hidden list, and PrintInheritor renders the remaining deltas as
 * indented text. The class never reports that it could cause a knockout.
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
  public class ActivateStatusEffectModification : ActionModification
  {
    /// <summary>
    /// Kept in insertion order; nothing prevents two deltas for the same entity ID.
    /// </summary>
    [JsonProperty] public List<ActivateStatusEffectModification.ActivateStatusEffectDelta> activateStatusEffectDeltas = new List<ActivateStatusEffectDelta>();

    [JsonConstructor]
    public ActivateStatusEffectModification()
    {
    }

    /// <summary>
    /// Both modificationAction and modificationEntity are dereferenced, so neither may be null; the
    /// origin position is always BoardPos.NONE.
    /// </summary>
    public ActivateStatusEffectModification(
      MatchAction modificationAction,
      MatchEntity modificationEntity,
      string actionProcessID,
      string subActionProcessID)
      : base(modificationAction.actionGuid, modificationEntity.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
    {
    }

    public void AddStatusEffectEntity(
      MatchEntity entity,
      AppliedStatusEffect activateStatusEffect,
      StateInformation stateInformation)
    {
      // An effect whose IsEffectActive(false) is false is dropped with no delta and no updated
      // entity recorded.
      if (!activateStatusEffect.IsEffectActive(false))
        return;

      this.activateStatusEffectDeltas.Add(new ActivateStatusEffectDelta(entity, activateStatusEffect, stateInformation));
      this.AddUpdatedEntity(entity);
    }

    public void RemoveEntity(string deltaID)
    {
      this.RemoveUpdatedEntity(deltaID);
      // Removes only the first delta for the ID; callers must pass an ID that has a delta, because
      // FindIndex yields -1 otherwise and RemoveAt rejects it.
      int index = this.activateStatusEffectDeltas.FindIndex(x => x.cardAddress.entityID == deltaID);
      this.activateStatusEffectDeltas.RemoveAt(index);
    }

    public override void Privatize(
      bool p1InSetup,
      bool p2InSetup,
      bool isPlayer1,
      List<MatchEntity> entitiesToUpdate,
      List<string> hiddenEffects)
    {
      // With an empty hidden list there is nothing to strip.
      if (hiddenEffects.Count <= 0)
        return;
      // IDs are gathered first and removed in a second pass, because removing from the list inside
      // its own foreach would invalidate the enumerator.
      List<string> stringList = new List<string>();
      foreach (ActivateStatusEffectModification.ActivateStatusEffectDelta activateStatusEffectDelta in this.activateStatusEffectDeltas)
      {
        if (hiddenEffects.Contains(activateStatusEffectDelta.cardAddress.entityID))
          stringList.Add(activateStatusEffectDelta.cardAddress.entityID);
      }
      foreach (string entityId in stringList)
        this.RemoveEntity(entityId);
    }

    public override string PrintInheritor(MatchBoard board, bool verbose)
    {
      var stringBuilder = new StringBuilder();
      if (this.activateStatusEffectDeltas.Count > 0)
      {
        stringBuilder.AppendLine("ActivateStatusEffectDeltas:");
        for (int index = 0; index < this.activateStatusEffectDeltas.Count; ++index)
        {
          stringBuilder.AppendLine("-ActivateStatusEffectDeltas " + index.ToString() + "-");
          // Each delta's multi-line text is trimmed and every line is tab-indented to nest under
          // its header; for example, "A\nB" becomes "\tA\n\tB".
          stringBuilder.AppendLine("\t" + this.activateStatusEffectDeltas[index].Print(board, verbose).Trim().Replace("\n", "\n\t"));
        }
      }
      return stringBuilder.ToString();
    }

    public override bool PossibleToCauseKnockoutWithModification()
    {
      return false;
    }

    [Serializable]
    public class ActivateStatusEffectDelta
    {
      [JsonProperty]
      public CardAddress cardAddress;
      [JsonProperty]
      public AppliedStatusEffect activateStatusEffect;

      [JsonConstructor]
      public ActivateStatusEffectDelta()
      {
      }

      public ActivateStatusEffectDelta(
        MatchEntity entity,
        AppliedStatusEffect activateStatusEffect,
        StateInformation stateInformation)
      {
        this.cardAddress = new CardAddress(entity, stateInformation);
        this.activateStatusEffect = activateStatusEffect;
      }

      public string Print(MatchBoard board, bool verbose)
      {
        string str = "";
        // The name line appears only if the entity is still on the board as a CardEntity;
        // otherwise the text starts at EntityID or at the effect.
        if (board.GetEntityByID(this.cardAddress.entityID) is CardEntity cardEntity)
          str = "CardName: " + cardEntity.cardName + " (" + cardEntity.cardSourceID + ")\n";
        return str + (verbose ? "EntityID: " + this.cardAddress.entityID + "\n" : string.Empty) + "ActivateStatusEffect:\n\t" + this.activateStatusEffect.Print(board,verbose).Trim().Replace("\n", "\n\t");
      }
    }
  }
}
