/*
 * Records damage dealt during an action as one delta per damaged card, holding base, dealt and
 * final amounts plus weakness, resistance and effect flags. AddDamagedCard appends a delta and
 * marks the card as updated; only when isFinal is set does it also update battle statistics for
 * the origin and the damaged card. Final modifications also add a CardTookDamage event for each
 * updated card that has a positive damage delta. Only final modifications report that a knockout
 * is possible, so a non-final one changes nothing beyond its delta list and updated entities.
 */
namespace MatchLogic
{
  using Newtonsoft.Json;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

[Serializable]
  public class ApplyDamageModification : ActionModification
  {
    /// <summary>
    /// Gates three behaviours: battle-flag updates, CardTookDamage events and the knockout report.
    /// </summary>
    [JsonProperty] public bool isFinal;
    [JsonProperty] public bool wasResolved;
    [JsonProperty] public List<AppliedDamageDelta> appliedDamageDeltas = new List<AppliedDamageDelta>();
    [JsonProperty] public bool dragUpdate;
    [JsonProperty] public ActionType actionType;

    [JsonConstructor]
    public ApplyDamageModification()
    {
    }

    /// <summary>
    /// Both modificationAction and modificationOrigin are dereferenced, so neither may be null;
    /// actionType is copied from the action.
    /// </summary>
    public ApplyDamageModification(
      bool isFinal,
      MatchAction modificationAction,
      MatchEntity modificationOrigin,
      string actionProcessID,
      string subActionProcessID)
      : base(modificationAction.actionGuid, modificationOrigin.entityID, actionProcessID, subActionProcessID, BoardPos.NONE)
    {
      this.isFinal = isFinal;
      this.actionType = modificationAction.actionType;
    }

    public void AddDamagedCard(
      CardEntity cardEntity,
      StateInformation stateInformation,
      ResolveAttack.Damage damage)
    {
        // The final amount is the card's GetTotalDamage() at the moment of this call rather than a
        // field of damage, so it reflects whatever damage the card already carries then.
        AddDamagedCard(cardEntity, stateInformation, damage.baseDamage, damage.value, cardEntity.GetTotalDamage(), damage.applyWeakness, damage.applyResistance, damage.applyEffectsOP, damage.hitWeakness, damage.amountDamageIncreasedDueToWeakness, damage.hitResistance, damage.amountDamageDecreasedDueToResistance,damage.overkill, damage.specialVisualEffect);
    }

    public void AddDamagedCard(
      CardEntity cardEntity,
      StateInformation stateInformation,
      int baseDamageAmount,
      int damageAmountBeingDealt,
      int finalDamageAmountEntityIsTaking,
      bool applyWeakness,
      bool applyResistance,
      bool applyEffects,
      bool hitWeakness,
      int damageIncreaseDueToWeakness,
      bool hitResistance,
      int damageReductionDueToResistance,
      bool isOverkill,
      ActionVFX specialVisualEffect = ActionVFX.NONE)
    {
      // A delta is appended even for zero damage, and the same card hit twice gets two deltas.
      appliedDamageDeltas.Add(new AppliedDamageDelta()
      {
          cardAddress = new CardAddress(cardEntity, stateInformation),
          baseDamageAmount = baseDamageAmount,
          damageAmount = damageAmountBeingDealt,
          finalDamageAmount = finalDamageAmountEntityIsTaking,
          applyWeakness = applyWeakness,
          amountDamageIncreasedDueToWeakness = damageIncreaseDueToWeakness,
          applyResistance = applyResistance,
          amountDamageDecreasedDueToResistance = damageReductionDueToResistance,
          hitWeakness = hitWeakness,
          hitResistance = hitResistance,
          applyEffects = applyEffects,
          specialVisualEffect = specialVisualEffect,
          overkill = isOverkill
      });
      this.AddUpdatedEntity(cardEntity);
      // A non-final modification stops here, so no battle statistics are touched.
      if (!this.isFinal)
        return;
        // The origin is looked up by ID on the working board and must exist, because
        // UpdateMatchBattleFlags dereferences it.
        MatchEntity originEntity = stateInformation.matchOperation.workingBoard.GetEntityByID(this.actionOriginEntityID);
        // The statistics use the amount being dealt, not the final amount.
        this.UpdateMatchBattleFlags(originEntity, cardEntity, stateInformation, damageAmountBeingDealt);
    }

    public override string PrintInheritor(MatchBoard board, bool verbose)
    {
      var stringBuilder = new StringBuilder();
      stringBuilder.AppendLine(string.Format("IsFinal: {0}", this.isFinal));
      if (this.appliedDamageDeltas.Count > 0)
      {
        stringBuilder.AppendLine("AppliedDamageDeltas:");
        for (int index = 0; index < this.appliedDamageDeltas.Count; ++index)
        {
          stringBuilder.AppendLine("-AppliedDamageDelta " + index.ToString() + "-");
          stringBuilder.AppendLine("\t" + this.appliedDamageDeltas[index].Print(board, verbose).Trim().Replace("\n", "\n\t"));
        }
      }
      return stringBuilder.ToString();
    }

    private void UpdateMatchBattleFlags(MatchEntity originEntity, MatchEntity damagedEntity, StateInformation stateInformation, int damage)
    {
        // Damage between entities on the same side is not counted; for example, if both have
        // isPlayer1 true, nothing is recorded.
        if (originEntity.isPlayer1 == damagedEntity.isPlayer1)
            return;

        // Per-card totals are kept only for CardEntity instances, while the match-level flags
        // below are updated for any entity.
        if (originEntity is CardEntity cardOrigin)
            cardOrigin.IncrementMatchData(MatchBattleFlag.CardEntityTotalDamageDone, damage);

        if (damagedEntity is CardEntity cardDamaged)
            cardDamaged.IncrementMatchData(MatchBattleFlag.CardEntityTotalDamageReceived, damage);

        MatchUtils.UpdateMatchBattleFlag(originEntity, stateInformation, MatchBattleFlag.DamageDealt, damage);
        MatchUtils.UpdateMatchBattleFlag(damagedEntity, stateInformation, MatchBattleFlag.DamageReceived, damage);
        // TotalDamage is credited to the origin's side, alongside DamageDealt.
        MatchUtils.UpdateMatchBattleFlag(originEntity, stateInformation, MatchBattleFlag.TotalDamage, damage);
    }

    public override List<MatchEvent> GetEventsTriggeredByModification(MatchBoard board)
    {
        // Starts from the base class's events and appends to them.
        var triggeredEvents = base.GetEventsTriggeredByModification(board);

        foreach (ActionModification.UpdatedEntity updatedEntity in this.updatedEntities)
        {
          MatchEntity entityById = board.GetEntityByID(updatedEntity.entityID);
          // An event needs a final modification and a delta for this same entity with damageAmount
          // above zero, so a 0-damage hit raises no CardTookDamage.
          if (entityById is CardEntity modifiedCard && this.isFinal && this.appliedDamageDeltas.Any<AppliedDamageDelta>(damageDelta => damageDelta.cardAddress.entityID == modifiedCard.entityID && damageDelta.damageAmount > 0))
          {
            MatchEvent matchEvent = new MatchEvent(MatchEventType.CardTookDamage, modifiedCard, null, null, BoardPos.NONE, this.actionGUID, this);
            triggeredEvents.Add(matchEvent);
          }
        }
        return triggeredEvents;
    }

    /// <summary>
    /// Equivalent to returning isFinal.
    /// </summary>
    public override bool PossibleToCauseKnockoutWithModification()
    {
      if (!this.isFinal)
        return false;
      return true;
    }

    [Serializable]
    public class AppliedDamageDelta
    {
      [JsonProperty]
      public CardAddress cardAddress;
      [JsonProperty]
      public int baseDamageAmount;
      [JsonProperty]
      public int damageAmount;
      [JsonProperty]
      public int finalDamageAmount;
      [JsonProperty]
      public int amountDamageIncreasedDueToWeakness;
      [JsonProperty]
      public int amountDamageDecreasedDueToResistance;
      /// <summary>
      /// These internal fields are still serialized because they carry JsonProperty.
      /// </summary>
      [JsonProperty]
      internal bool applyWeakness;
      [JsonProperty]
      internal bool applyResistance;
      [JsonProperty]
      public bool hitWeakness;
      [JsonProperty]
      public bool hitResistance;
      [JsonProperty]
      public bool applyEffects;
      [JsonProperty]
      public bool overkill;
      [JsonProperty]
      public ActionVFX specialVisualEffect;

      public string Print(MatchBoard board, bool verbose)
      {
        string str = "";
        if (board.GetEntityByID(this.cardAddress.entityID) is CardEntity cardEntity)
          str = "CardName: " + cardEntity.cardName + " (" + cardEntity.cardSourceID + ")\n";
        // DamageAmount and FinalDamageAmount always print; each flag line prints only when verbose
        // or the flag is true. For example, a non-verbose print with only hitWeakness set gives
        // DamageAmount, HitWeakness: True and FinalDamageAmount.
        return str + (verbose ? "EntityID: " + this.cardAddress.entityID + "\n" : string.Empty) + string.Format("DamageAmount: {0}\n", this.damageAmount) + ((verbose || this.applyWeakness) ? string.Format("ApplyWeakness: {0}\n", this.applyWeakness) : string.Empty) + ((verbose || this.applyResistance) ? string.Format("ApplyResistance: {0}\n", this.applyResistance) : string.Empty) + ((verbose || this.hitWeakness) ? string.Format("HitWeakness: {0}\n", this.hitWeakness) : string.Empty) + ((verbose || this.hitResistance) ? string.Format("HitResistance: {0}\n", this.hitResistance) : string.Empty) + ((verbose || this.applyEffects) ? string.Format("ApplyEffects: {0}\n", this.applyEffects) : string.Empty) + string.Format("FinalDamageAmount: {0}", this.finalDamageAmount);
      }
    }
  }
}
